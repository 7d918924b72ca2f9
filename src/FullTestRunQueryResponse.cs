/*
 * Data contract wrapping a list of combined test-run-and-steps results, returned as one response
 * for a query that matches many runs.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.Serialization;
using IDEA.CommonModels.Interfaces;
using IDEA.TestRuns.DB;
using IDEA.CommonModels;

namespace IDEA.TestRuns.DB
{
    [DataContract]
    public class FullTestRunQueryResponse
    {
        [DataMember]
        public List<CompleteTestRunQueryResult> Results { get; set; }
        
        /// <summary>
        /// Leaves Results null; this form serves deserializers and object initializers.
        /// </summary>
        public FullTestRunQueryResponse()
        {
        }

        /// <summary>
        /// Rejects a null list, so a response built here always has Results set; an empty list is
        /// accepted as is.
        /// </summary>
        public FullTestRunQueryResponse(List<CompleteTestRunQueryResult> results)
        {
            this.Results = results ?? throw new ArgumentNullException(nameof(results));
        }
    }
}
