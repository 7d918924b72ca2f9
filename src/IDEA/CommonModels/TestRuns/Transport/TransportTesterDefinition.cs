/*
 * Carries a tester's name, serial number and production line in a form DataContractSerializer can
 * write, with each property marked as a DataMember. It is built either from the three strings,
 * kept as given with nulls included, or by copying any ITesterDefinition. The copy constructor
 * throws ArgumentNullException when there is nothing to copy.
 */
using System;
using System.Runtime.Serialization;
using IDEA.CommonModels.Interfaces;

namespace IDEA.CommonModels.TestRuns.Transport
{
    /// <summary>
    /// Serializable tester description, handed between the service and its callers.
    /// </summary>
    [DataContract]
    public class TransportTesterDefinition : ITesterDefinition
    {
        /// <summary>
        /// DataContractSerializer creates received copies without calling either constructor, so
        /// the null check below never runs for them.
        /// </summary>
        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string SerialNumber { get; set; }

        [DataMember]
        public string ProductionLine { get; set; }

        public TransportTesterDefinition(string name, string serialNumber, string productionLine)
        {
            this.Name = name;
            this.SerialNumber = serialNumber;
            this.ProductionLine = productionLine;
        }

        public TransportTesterDefinition(ITesterDefinition basedOn)
        {
            if (basedOn == null)
            {
                throw new ArgumentNullException(nameof(basedOn));
            }

            this.Name = basedOn.Name;
            this.SerialNumber = basedOn.SerialNumber;
            this.ProductionLine = basedOn.ProductionLine;
        }
    }
}
