/*
 * Entity mapped to the scrap table that records a barcode and a start time, with constructors for
 * creating, copying and cloning a record.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using IDEA.CommonModels.Interfaces;
using IDEA.TestRuns.DB;

namespace IDEA.TestRuns.DB
{
    [Table("scrap")]
    public class Scrap : IKeyData, ICloneable
    {
        public int Id { get; set; }

        [Column("Start_time")]
        public DateTime StartTime { get; set; }

        public string Barcode { get; set; }

        public Scrap() 
        {
        }

        /// <summary>
        /// Requires a non-blank barcode, which is stored as given without trimming; Id is -1 when
        /// no index is passed.
        /// </summary>
        public Scrap(DateTime dateTime, string barcode, int newScrapIdx = -1)
        {
            if (string.IsNullOrWhiteSpace(barcode))
            {
                throw new ArgumentException("'" + nameof(barcode) + "' cannot be null or whitespace.", nameof(barcode));
            }

            StartTime = dateTime;
            Barcode = barcode;
            Id = newScrapIdx;
        }

        /// <summary>
        /// Copies all three fields, and Clone depends on this constructor, so any field added to
        /// the class must also be copied here or clones will lose it.
        /// </summary>
        public Scrap(Scrap basedOn)
        {
            if (basedOn == null)
            {
                throw new ArgumentNullException(nameof(basedOn));
            }

            this.Id = basedOn.Id;
            this.Barcode = basedOn.Barcode;
            this.StartTime = basedOn.StartTime;
        }

        public object Clone()
        {
            return new Scrap(this);
        }
    }
}
