/*
 * Entity for the step_result table: one executed step of a test run, copied from an ITEStepResult
 * and arranged as a tree through ParentId. Parent and children are exposed as entity types for the
 * database mapping and, through explicit interface members, as ITEStepResult, so shared code can
 * walk the tree without knowing the database type. Durations are rounded when copied in.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using IDEA.CommonModels;
using IDEA.CommonModels.Interfaces;
using IDEA.CommonModels.Tests;
using IDEA.TestRuns.DB;

namespace IDEA.TestRuns.DB
{
    [Table("step_result")]
    public class ServerStepResult : ITEStepResult, IKeyData
    {
        /// <summary>
        /// Decimal places kept when copying a duration in, e.g. 1.234567 s is stored as 1.2346.
        /// </summary>
        private const int _durationDigitsToRound = 4;

        public int Id { get; set; }

        [Column("Test_run_id")]
        public int TestRunId { get; set; }

        [Column("Result")]
        public bool Passed { get; set; }

        [Column("Fail_type")]
        public StepFailType? FailType { get; set; }

        [Required]
        [StringLength(200)]
        [Column("Step")]
        public string StepName { get; set; }

        [Required]
        public int Position { get; set; }

        /// <summary>
        /// Null for a top-level step; otherwise the Id of the parent step in the same table.
        /// </summary>
        [Column("Parent_Id")]
        public int? ParentId { get; set; }

        [StringLength(300)]
        [Column("Method")]
        public string MethodName { get; set; }

        [StringLength(45)]
        [Column("State")]
        public string StateName { get; set; }

        [Required]
        public int Attempts { get; set; }

        [Column("Start_time")]
        public DateTime StartTime { get; set; }

        [Column("Duration")]
        public double DurationInSeconds { get; set; }

        [StringLength(1000)]
        public string Details { get; set; }

        [Column("Timeout_condition")]
        public StepTimeoutState TimeoutCondition { get; set; }

        [Column("Max_attempts_condition")]
        public StepMaxAttemptsState MaxAttemptsCondition { get; set; }

        public virtual ServerTestRun TestRun { get; set; }

        public virtual ServerStepResult Parent { get; set; }
        public virtual ICollection<ServerStepResult> Children { get; set; }

        /// <summary>
        /// Derived from the stored seconds and not persisted, e.g. 1.2346 s gives 1234.6 ms.
        /// </summary>
        [NotMapped]
        public double DurationInMillis => this.DurationInSeconds * 1000;


        /// <summary>
        /// These explicit interface members return the entity navigation properties typed as the
        /// interface; NotMapped keeps them out of the model.
        /// </summary>
        [NotMapped]
        ITEStepResult ITEStepResult.Parent => Parent;

        [NotMapped]
        IEnumerable<ITEStepResult> ITEStepResult.Children => Children;

        public ServerStepResult()
        {
            this.Children = new HashSet<ServerStepResult>();
        }

        /// <summary>
        /// Copies the step's own fields but not its links to other steps: ParentId stays null and
        /// Children stays empty. A null source throws.
        /// </summary>
        public ServerStepResult(ITEStepResult basedOn, int testRunId, int newIdx = -1) : this()
        {
            if (basedOn == null)
            {
                throw new ArgumentNullException(nameof(basedOn));
            }
            Id = newIdx;
            TestRunId = testRunId;
            StepName = basedOn.StepName;
            StateName = basedOn.StateName;
            MethodName = basedOn.MethodName;

            Position = basedOn.Position;
            FailType = basedOn.FailType;
            Passed = basedOn.Passed;
            Details = basedOn.Details;
            Attempts = basedOn.Attempts;

            // Rounds to four decimals using Math.Round's default midpoint rule, which rounds
            // halfway values to the even digit.
            this.DurationInSeconds = Math.Round(basedOn.DurationInSeconds, _durationDigitsToRound);
            StartTime = basedOn.StartTime;
            TimeoutCondition = basedOn.TimeoutCondition;
            MaxAttemptsCondition = basedOn.MaxAttemptsCondition;
        }

    }
}
