/*
 * Request and response types for fetching the steps of one test run. StepResultQueryResponse takes
 * step entities and maps each to a flat StepQueryResult, renaming fields for transport: StepName
 * becomes Step, Passed becomes Result and DurationInSeconds becomes Duration. The flat form leaves
 * out parent links, position and failure information, so the response is a plain list rather than
 * a hierarchy.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.Serialization;
using IDEA.CommonModels;
using IDEA.CommonModels.Extensions;
using IDEA.CommonModels.Interfaces;
using IDEA.TestRuns.DB;

namespace IDEA.TestRuns.DB
{
    /// <summary>
    /// Identifies by Id the run whose steps are wanted.
    /// </summary>
    [DataContract]
    public class StepResultQueryRequest
    {
        [DataMember]
        public int TestRunId { get; set; }

    }

    public class StepQueryResult
    {
        [DataMember]
        public int Id { get; set; }

        [DataMember]
        public int TestRunId { get; set; }

        [DataMember]
        public string Step { get; set; }

        [DataMember]
        public string Method { get; set; }

        [DataMember]
        public string Details { get; set; }

        [DataMember]
        public string State { get; set; }

        [DataMember]
        public DateTime StartTime { get; set; }

        /// <summary>
        /// In seconds, copied unchanged from DurationInSeconds.
        /// </summary>
        [DataMember]
        public double Duration { get; set; }

        [DataMember]
        public int Attempts { get; set; }

        [DataMember]
        public bool Result { get; set; }

        public StepQueryResult() { }

        /// <summary>
        /// A null entity throws; every other field is copied without conversion.
        /// </summary>
        public StepQueryResult(ServerStepResult dbStepResult)
        {
            if (dbStepResult == null)
            {
                throw new ArgumentNullException(nameof(dbStepResult));
            }

            this.Id = dbStepResult.Id;
            this.TestRunId = dbStepResult.TestRunId;
            this.Step = dbStepResult.StepName;
            this.Method = dbStepResult.MethodName;
            this.Details = dbStepResult.Details;
            this.State = dbStepResult.StateName;
            this.StartTime = dbStepResult.StartTime;
            this.Duration = dbStepResult.DurationInSeconds;
            this.Attempts = dbStepResult.Attempts;
            this.Result = dbStepResult.Passed;
        }
    }

    [DataContract]
    public class StepResultQueryResponse
    {
        [DataMember]
        public List<StepQueryResult> StepResults { get; set; }

        public StepResultQueryResponse()
        {
        }

        /// <summary>
        /// A null list throws; an empty list gives an empty StepResults.
        /// </summary>
        public StepResultQueryResponse(List<ServerStepResult> dbStepResults)
        {
            if (dbStepResults == null)
            {
                throw new ArgumentNullException(nameof(dbStepResults));
            }
            this.StepResults = GetStepResults(dbStepResults);
        }

        /// <summary>
        /// Maps one-to-one in input order; a null element throws from the StepQueryResult
        /// constructor.
        /// </summary>
        private static List<StepQueryResult> GetStepResults(List<ServerStepResult> dbStepResults)
        {
            List<StepQueryResult> output = new List<StepQueryResult>();
            foreach (var item in dbStepResults)
            {
                output.Add(new StepQueryResult(item));
            }
            return output;
        }
    }
}
