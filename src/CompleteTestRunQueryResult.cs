/*
 * Serializable pairing of one test run's query result with the response holding its step results,
 * so the run and its steps travel together as one data contract.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.Serialization;
using IDEA.CommonModels.Interfaces;
using IDEA.TestRuns.DB;

namespace IDEA.TestRuns.DB
{
    [DataContract]
    public class CompleteTestRunQueryResult
    {
        [DataMember]
        public TestRunQueryResult TestRun { get; set; }

        [DataMember]
        public StepResultQueryResponse StepResults { get; set; }
    }
}
