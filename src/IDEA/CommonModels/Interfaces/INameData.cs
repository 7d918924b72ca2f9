/*
 * Exposes a settable Name for types that carry a name.
 */
namespace IDEA.CommonModels.Interfaces
{
    public interface INameData
    {
        string Name { get; set; }
    }
}
