/*
 * Three access levels a user can hold, stored on ITEUser.AccessLevel.
 */
namespace IDEA.CommonModels
{
    public enum WorkerUserLevel
    {
        Operator,
        Supervisor,
        Administrator
    }
}
