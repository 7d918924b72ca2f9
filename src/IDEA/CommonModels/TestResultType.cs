/*
 * Names three result choices; Fail restricts run queries to failed runs.
 */
namespace IDEA.CommonModels
{
    public enum TestResultType
    {
        Any,
        Pass,
        Fail
    }
}
