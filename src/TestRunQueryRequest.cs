/*
 * Data contracts for querying test runs by a date range plus optional filters on tester, barcode,
 * model and result type. The value constructor fills in default filter conditions, so a request
 * built in code always has ComplexConditions set, while the parameterless constructor leaves all
 * three properties null.
 */
using IDEA.CommonModels;
using IDEA.CommonModels.TestRuns.Transport;
using System;
using System.Runtime.Serialization;

namespace IDEA.TestRuns.DB
{
    [DataContract]
    public class TestRunQueryRequest
    {
        [DataMember]
        public DateTime? DateTo { get; set; }

        [DataMember]
        public DateTime? DateFrom { get; set; }

        [DataMember]
        public TestRunFilterConditions ComplexConditions { get; set; }

        public TestRunQueryRequest()
        {
        }

        /// <summary>
        /// A null complexConditions becomes a fresh default instance with no tester, empty barcode
        /// and model name, and result type Any.
        /// </summary>
        public TestRunQueryRequest(DateTime dateFrom, DateTime dateTo, TestRunFilterConditions complexConditions = null)
        {
            this.DateTo = dateTo;
            this.DateFrom = dateFrom;

            if (complexConditions == null)
            {
                complexConditions = TestRunFilterConditions.DefaultTestRunConditions;
            }

            this.ComplexConditions = complexConditions;
        }

    }

    [DataContract]
    public class TestRunFilterConditions
    {
        [DataMember]
        public TransportTesterDefinition Tester { get; set; }

        [DataMember]
        public string Barcode { get; set; }

        [DataMember]
        public string ModelName { get; set; }

        [DataMember]
        public TestResultType ResultType { get; set; }

        /// <summary>
        /// Null barcode and model name are normalized to empty strings; Tester is left null when
        /// not given.
        /// </summary>
        public TestRunFilterConditions(TransportTesterDefinition definition = null, string barcode = null,
            string modelName = null, TestResultType resultType = TestResultType.Any)
        {
            this.Tester = definition;
            this.ResultType = resultType;
            this.Barcode = barcode ?? string.Empty;
            this.ModelName = modelName ?? string.Empty;
        }

        /// <summary>
        /// Builds a new object on every call, so changing the returned conditions never alters
        /// later defaults.
        /// </summary>
        public static TestRunFilterConditions DefaultTestRunConditions
        {
            get 
            {
                return new TestRunFilterConditions();
            }
        }
    }

}
