/*
 * Entity for the tester table: a named test station with a serial number and production line,
 * owning the test runs recorded on it. Both value constructors go through Initialize, which
 * rejects blank input and trims what it stores. Equals matches testers by name and production line
 * only.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using IDEA.CommonModels.Interfaces;
using IDEA.TestRuns.DB;

namespace IDEA.TestRuns.DB
{
    [Table("tester")]
    public class Tester : ITesterDefinition, IKeyData, INameData
    {
        public int Id { get; set; }

        [Required]
        [StringLength(100)]
        public string Name { get; set; }

        [Required]
        [StringLength(50)]
        public string SerialNumber { get; set; }

        [Required]
        [StringLength(20)]
        public string ProductionLine { get; set; }

        public virtual ICollection<ServerTestRun> TestRuns { get; set; }

        public Tester()
        {
            // Starts with an empty set, so TestRuns is not null after construction.
            this.TestRuns = new HashSet<ServerTestRun>();
        }

        public Tester(string name, string serialNumber, string productionLine, int index = -1) : this()
        {
            Id = index;
            Initialize(name, serialNumber, productionLine);
        }

        /// <summary>
        /// Builds from any ITesterDefinition; the source's values are validated and trimmed as in
        /// the direct form, and Id is -1 when no index is passed.
        /// </summary>
        public Tester(ITesterDefinition basedOn, int index = -1) : this()
        {
            if (basedOn == null)
            {
                throw new ArgumentNullException(nameof(basedOn));
            }

            Id = index;

            Initialize(basedOn.Name, basedOn.SerialNumber, basedOn.ProductionLine);
        }

        /// <summary>
        /// Checks name, then serial number, then production line, and throws for the first blank
        /// one; with name and line both blank, only name is reported.
        /// </summary>
        private void Initialize(string name, string serialNumber, string productionLine)
        {
            if (string.IsNullOrWhiteSpace(name))
            {
                throw new ArgumentException("'name' cannot be null or empty", nameof(name));
            }
            else if (string.IsNullOrWhiteSpace(serialNumber))
            {
                throw new ArgumentException("'serialNumber' cannot be null or empty", nameof(serialNumber));
            }
            else if (string.IsNullOrWhiteSpace(productionLine))
            {
                throw new ArgumentException("'productionLine' cannot be null or empty", nameof(productionLine));
            }
            
            Name = name.Trim();
            SerialNumber = serialNumber.Trim();
            ProductionLine = productionLine.Trim();
        }

        /// <summary>
        /// Ignores SerialNumber and Id and compares trimmed, case-sensitive values, so "T1" on line
        /// " L2" equals "T1" on "L2" whatever their serial numbers. A null argument throws, and a
        /// null Name or ProductionLine on either side throws on Trim.
        /// </summary>
        public bool Equals(ITesterDefinition other)
        {
            if (other == null)
            {
                throw new ArgumentNullException(nameof(other));
            }

            return string.Equals(other.Name.Trim(), this.Name.Trim()) && 
                string.Equals(other.ProductionLine.Trim(), this.ProductionLine.Trim());
        }
    }
}
