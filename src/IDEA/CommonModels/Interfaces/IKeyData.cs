/*
 * Exposes a read-only integer Id for types that carry a key.
 */
namespace IDEA.CommonModels.Interfaces
{
    public interface IKeyData
    {
        int Id { get; }
    }
}
