/*
 * Turns a list of ServerTestRun records into data-contract objects that can be serialized as a
 * query response. The response constructor walks the list in order and builds one
 * TestRunQueryResult per run. It converts each distinct tester only once and passes that shared
 * definition into every result for that tester. Parameterless constructors let a serializer create
 * empty instances and fill their DataMember properties.
 */
using IDEA.CommonModels.TestRuns.Transport;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace IDEA.TestRuns.DB
{
    [DataContract]
    public class TestRunQueryResponse
    {
        [DataMember]
        public List<TestRunQueryResult> MatchedTestRuns { get; set; }

        public TestRunQueryResponse()
        {
        }

        public TestRunQueryResponse(List<ServerTestRun> dbTestRuns)
        {
            // A null list is rejected, while an empty list gives an empty MatchedTestRuns.
            if (dbTestRuns == null)
                throw new ArgumentNullException(nameof(dbTestRuns));

            MatchedTestRuns = GetMatchedTestRuns(dbTestRuns);
        }


        private static List<TestRunQueryResult> GetMatchedTestRuns(List<ServerTestRun> dbTestRuns)
        {
            var matchedTestRuns = new List<TestRunQueryResult>();

            // Loading the Transport Testers in memory once so that we don't have to re-transform them again and again.
            var dictTestIdWisePreloadedTransportTesters = new Dictionary<int, TransportTesterDefinition>();
            foreach (var dbTestRun in dbTestRuns)
            {
                // The cache is keyed by TesterId. For runs with tester ids 5, 5 and 7, only two
                // definitions are built, and both runs for tester 5 get the same instance. The
                // first run seen for an id decides which Tester object is converted.
                if (!dictTestIdWisePreloadedTransportTesters.ContainsKey(dbTestRun.TesterId))
                    dictTestIdWisePreloadedTransportTesters.Add(dbTestRun.TesterId, new TransportTesterDefinition(dbTestRun.Tester));

                var transportTester = dictTestIdWisePreloadedTransportTesters[dbTestRun.TesterId];
                matchedTestRuns.Add(new TestRunQueryResult(dbTestRun, transportTester));
            }

            return matchedTestRuns;
        }
    }


    [DataContract]
    public class TestRunQueryResult
    {
        [DataMember]
        public int Id { get; set; }
        [DataMember]
        public int TesterId { get; set; }
        [DataMember]
        public TransportTesterDefinition Tester { get; set; }
        [DataMember]
        public int Nest { get; set; }
        [DataMember]
        public bool Result { get; set; }
        [DataMember]
        public DateTime TestStart { get; set; }
        [DataMember]
        public double Duration { get; set; }
        [DataMember]
        public DateTime TestEnd { get; set; }
        [DataMember]
        public string Script { get; set; }
        [DataMember]
        public string Barcode { get; set; }
        [DataMember]
        public string ErrorText { get; set; }

        public TestRunQueryResult()
        {
        }

        public TestRunQueryResult(ServerTestRun dbTestRun, TransportTesterDefinition tester = null)
        {
            if (dbTestRun == null)
                throw new ArgumentNullException(nameof(dbTestRun));

            // A supplied tester is used as it is. Only when none is given must the run carry its
            // own Tester; otherwise construction fails before any property is set.
            if (tester == null)
            {
                if (dbTestRun?.Tester == null)
                    throw new InvalidOperationException("Could not find any tester to the given test run.");
            }

            Id = dbTestRun.Id;
            TesterId = dbTestRun.TesterId;
            Nest = dbTestRun.Nest;
            Result = dbTestRun.Passed;
            TestStart = dbTestRun.StartTime;
            Duration = dbTestRun.DurationInSeconds;
            TestEnd = dbTestRun.EndTime;
            Script = dbTestRun.ScriptName;
            Barcode = dbTestRun.Barcode;
            ErrorText = dbTestRun.ErrorDetails;
            // A new definition is built from the run's own Tester only when no shared one was
            // passed in.
            Tester = tester != null ? tester : new TransportTesterDefinition(dbTestRun.Tester);
        }
    }
}
