/*
 * Entity for the test_run table: one run of a script on a tester, together with its step results.
 * It is built from a shared ITETestRun plus the ids of an existing tester and script, and
 * TestRunDbContext ties it to Tester, ServerScript and ServerStepResult through TesterId, ScriptId
 * and TestRunId.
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
    [Table("test_run")]
    public class ServerTestRun : ITETestRun, IKeyData
    {
        /// <summary>
        /// Same four-decimal rounding as ServerStepResult applies to durations.
        /// </summary>
        private const int _durationDigitsToRound = 4;

        public int Id { get; set; }

        [Column("Tester_Id")]
        public int TesterId { get; set; }

        [Column("Script_Id")]
        public int ScriptId { get; set; }

        public int Nest { get; set; }

        [Column("Result")]
        public bool Passed { get; set; }

        [Column("Test_start")]
        public DateTime StartTime { get; set; }

        [Column("Duration")]
        public double DurationInSeconds { get; set; }

        [Column("Test_end")]
        public DateTime EndTime { get; set; }

        [StringLength(300)]
        public string Barcode { get; set; }

        [StringLength(1000)]
        [Column("Error_text")]
        public string ErrorDetails { get; set; }

        public virtual Tester Tester { get; set; }

        public virtual ServerScript Script { get; set; }

        public virtual List<ServerStepResult> StepResults { get; set; }

        /// <summary>
        /// Returns the entity list itself, typed as ITEStepResult; excluded from the mapping.
        /// </summary>
        [NotMapped]
        IEnumerable<ITEStepResult> ITETestRun.StepResults => this.StepResults;

        /// <summary>
        /// Null when Script is not loaded or set, because only the navigation property is read and
        /// ScriptId is not.
        /// </summary>
        [NotMapped]
        public string ScriptName => this.Script?.Name;

        public ServerTestRun() : base()
        {
            this.StepResults = new List<ServerStepResult>();
        }

        /// <summary>
        /// Step results, error details and navigation properties are not taken from the source.
        /// This constructor does not chain to the parameterless one, so StepResults is assigned
        /// explicitly below.
        /// </summary>
        public ServerTestRun(ITETestRun basedOn, int testerId, int scriptId, int newIdx = -1)
        {
            if (basedOn == null)
            {
                throw new ArgumentNullException(nameof(basedOn));
            }

            this.Id = newIdx;
            this.TesterId = testerId;
            this.ScriptId = scriptId;

            this.Nest = basedOn.Nest;

            this.Barcode = basedOn.Barcode;
            this.StartTime = basedOn.StartTime;
            this.EndTime = basedOn.EndTime;
            this.DurationInSeconds = Math.Round(basedOn.DurationInSeconds, _durationDigitsToRound);

            this.Passed = basedOn.Passed;

            this.StepResults = new List<ServerStepResult>();
            // A blank barcode is stored as null, so the column never receives an empty or
            // whitespace-only value from this constructor.
            if (string.IsNullOrWhiteSpace(this.Barcode))
            {
                this.Barcode = null;
            }
        }

    }
}
