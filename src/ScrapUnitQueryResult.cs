/*
 * Serializable snapshot of one scrap entity's id, barcode and start time, detached from the
 * database type.
 */
using System;
using System.Runtime.Serialization;

namespace IDEA.TestRuns.DB
{
    [DataContract]
    public class ScrapUnitQueryResult
    {
        [DataMember]
        public int Id { get; set; }

        [DataMember]
        public string Barcode { get; set; }

        [DataMember]
        public DateTime StartTime { get; set; }

        public ScrapUnitQueryResult() { }

        /// <summary>
        /// Copies the three fields by value; a null scrap throws.
        /// </summary>
        public ScrapUnitQueryResult(Scrap scrapUnit)
        {
            if (scrapUnit == null)
            {
                throw new ArgumentNullException(nameof(scrapUnit));
            }
            this.Id = scrapUnit.Id;
            this.Barcode = scrapUnit.Barcode;
            this.StartTime = scrapUnit.StartTime;
        }
    }
}
