/*
 * Describes a tester by name, serial number and production line.
 */
namespace IDEA.CommonModels.Interfaces
{
    public interface ITesterDefinition
    {
        string Name { get; }

        string SerialNumber { get; }

        string ProductionLine { get; }
    }
}
