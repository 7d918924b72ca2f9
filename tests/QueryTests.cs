/*
 * Checks the run queries against five runs that one shared fixture records inside its own date
 * window, under unique tester, script and barcode names. RunNumbers turns returned Ids into run
 * numbers 1 to 5, so each assertion reads as the set of fixture runs it expects. The tests cover
 * filters by dates, result, script, barcode and tester. They also cover tester sharing in
 * TestRunQueryResponse, the history of one barcode with its steps, the latest passed or failed
 * run, and a DataContractSerializer round trip.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using IDEA.CommonModels;
using IDEA.CommonModels.TestRuns.Transport;
using IDEA.TestRuns.DB;
using IDEA.TestRuns.Services;
using Xunit;
using static BackEnd.Tests.TestData;

namespace BackEnd.Tests
{
    /// <summary>
    /// Runs recorded once, in June 2030, where no other test records any.
    /// </summary>
    public class QueryData
    {
        /// <summary>
        /// Every query window starts here, and each fixture run starts a given number of days after
        /// it.
        /// </summary>
        public static readonly DateTime June = new DateTime(2030, 6, 1);
        public readonly string TesterA = Unique("TesterA"), TesterB = Unique("TesterB");
        public readonly string ScriptX = Unique("ScriptX"), ScriptY = Unique("ScriptY");
        public readonly string Barcode1 = Unique("BC1"), Barcode2 = Unique("BC2");
        /// <summary>
        /// Ids in recording order: index i holds run number i + 1.
        /// </summary>
        public readonly int[] RunIds;

        public QueryData()
        {
            // xUnit builds the fixture before any test in the class, so the database must be
            // migrated here first.
            EnsureMigrated();
            using var db = new TestRunDatabaseService();
            // Runs 1 to 3 use Barcode1. Run 1 passes on day 7 and run 2 fails on day 8, both on
            // TesterA with ScriptX and one root step, which fails in run 2. Run 3 passes on day 9
            // on TesterB with ScriptY and has no steps. Run 4 fails on Barcode2 at 20:00 on day
            // 10, and run 5 passes on day 11 with no barcode.
            RunIds = new[]
            {
                Record(db, TesterA, ScriptX, Run(Barcode1, true, June.AddDays(7), Step("Root", 0))),
                Record(db, TesterA, ScriptX, Run(Barcode1, false, June.AddDays(8), Step("Root", 0, passed: false))),
                Record(db, TesterB, ScriptY, Run(Barcode1, true, June.AddDays(9))),
                Record(db, TesterB, ScriptY, Run(Barcode2, false, June.AddDays(10).AddHours(20))),
                Record(db, TesterA, ScriptY, Run(null, true, June.AddDays(11)))
            }.Select(r => r.Id).ToArray();
        }
    }

    public class QueryTests : IClassFixture<QueryData>
    {
        private readonly QueryData data;

        /// <summary>
        /// xUnit passes the same fixture instance to every test of the class.
        /// </summary>
        public QueryTests(QueryData data) => this.data = data;

        private int[] RunNumbers(TestRunQueryRequest request)
        {
            using var db = new TestRunDatabaseService();
            // Maps each Id to its index in RunIds plus one, so a run the fixture did not record
            // would show as 0. Sorting makes the comparison independent of the order the query
            // returns.
            return db.GetTestRuns(request).Select(r => Array.IndexOf(data.RunIds, r.Id) + 1).OrderBy(n => n).ToArray();
        }

        /// <summary>
        /// Days 0 to 29 after June hold all five runs.
        /// </summary>
        private int[] RunNumbers(TestRunFilterConditions conditions) =>
            RunNumbers(new TestRunQueryRequest(QueryData.June, QueryData.June.AddDays(29), conditions));

        [Fact]
        public void GetTestRuns_FiltersByDatesResultScriptBarcodeAndTester()
        {
            // Days 8 to 10 give runs 2, 3 and 4. Run 4 starts 20 hours into day 10 and still
            // matches, so the upper date covers that whole day.
            Assert.Equal(new[] { 2, 3, 4 }, RunNumbers(new TestRunQueryRequest(QueryData.June.AddDays(8), QueryData.June.AddDays(10))));
            Assert.Equal(new[] { 1, 2, 3, 4, 5 }, RunNumbers(new TestRunFilterConditions()));
            Assert.Equal(new[] { 2, 4 }, RunNumbers(new TestRunFilterConditions(resultType: TestResultType.Fail)));
            Assert.Equal(new[] { 1, 2 }, RunNumbers(new TestRunFilterConditions(modelName: data.ScriptX)));
            Assert.Equal(new[] { 1, 2, 3 }, RunNumbers(new TestRunFilterConditions(barcode: data.Barcode1)));
            Assert.Equal(new[] { 3, 4 }, RunNumbers(new TestRunFilterConditions(new TransportTesterDefinition(data.TesterB, null, null))));
            // A tester name that matches no tester must not narrow the result: all five runs come
            // back.
            Assert.Equal(new[] { 1, 2, 3, 4, 5 }, RunNumbers(new TestRunFilterConditions(new TransportTesterDefinition(Unique("Nobody"), null, null))));
            Assert.Equal(new[] { 1, 2, 3, 4, 5 }, RunNumbers(new TestRunQueryRequest { DateFrom = QueryData.June, DateTo = QueryData.June.AddDays(29) }));

            using var db = new TestRunDatabaseService();
            // Assert.Throws checks the exact type, so a null request must give
            // ArgumentNullException itself.
            Assert.Throws<ArgumentNullException>(() => db.GetTestRuns(null));
        }

        [Fact]
        public void TestRunQueryResponse_SharesOneTesterObjectPerTester()
        {
            using var db = new TestRunDatabaseService();
            var runs = db.GetTestRuns(new TestRunQueryRequest(QueryData.June, QueryData.June.AddDays(29)));
            // Sorted by TestStart, positions 0 to 4 are runs 1 to 5.
            var results = new TestRunQueryResponse(runs).MatchedTestRuns.OrderBy(r => r.TestStart).ToList();

            Assert.Equal(new[] { data.ScriptX, data.ScriptX, data.ScriptY, data.ScriptY, data.ScriptY }, results.Select(r => r.Script));
            Assert.Equal(data.TesterA, results[0].Tester.Name);
            // Runs 1, 2 and 5 must share one tester object, and runs 3 and 4 another.
            Assert.Same(results[0].Tester, results[1].Tester);
            Assert.Same(results[0].Tester, results[4].Tester);
            Assert.Same(results[2].Tester, results[3].Tester);
            Assert.NotSame(results[0].Tester, results[2].Tester);
        }

        [Fact]
        public void GetUnitTestRuns_GivesEachRunOfTheBarcodeWithItsSteps()
        {
            using var db = new TestRunDatabaseService();
            // The surrounding spaces must be ignored, and the sort puts runs 1, 2 and 3 in order.
            var results = db.GetUnitTestRuns(" " + data.Barcode1 + " ").Results.OrderBy(r => r.TestRun.TestStart).ToList();

            Assert.Equal(data.RunIds.Take(3), results.Select(r => r.TestRun.Id));
            // Runs 1 and 2 have one root step each; run 3 has none.
            Assert.Equal(new[] { 1, 1, 0 }, results.Select(r => r.StepResults.StepResults.Count));
            Assert.False(results[1].StepResults.StepResults[0].Result);
            Assert.Equal(data.TesterB, results[2].TestRun.Tester.Name);
            Assert.Empty(db.GetUnitTestRuns(Unique("Unknown")).Results);
            // A blank barcode throws ArgumentException, while an unknown one gives an empty list.
            Assert.Throws<ArgumentException>(() => db.GetUnitTestRuns(" "));
        }

        [Fact]
        public void GetLastPassedAndFailedTestRun_GiveTheLatestRunWithThatResult()
        {
            using var db = new TestRunDatabaseService();
            // Barcode1 passed in runs 1 and 3, so the latest is run 3; its only failure is run 2.
            // Barcode2 never passed, so the query gives null.
            Assert.Equal(data.RunIds[2], db.GetLastPassedTestRun(data.Barcode1).Id);
            Assert.Equal(data.RunIds[1], db.GetLastFailedTestRun(data.Barcode1).Id);
            Assert.Null(db.GetLastPassedTestRun(data.Barcode2));
            Assert.Null(db.GetLastFailedTestRun(Unique("Unknown")));
            Assert.Throws<ArgumentException>(() => db.GetLastPassedTestRun(""));
        }

        [Fact]
        public void FullTestRunQueryResponse_RoundTripsThroughDataContractSerializer()
        {
            using var db = new TestRunDatabaseService();
            var response = db.GetUnitTestRuns(data.Barcode1);
            var serializer = new DataContractSerializer(typeof(FullTestRunQueryResponse));
            using var stream = new MemoryStream();
            serializer.WriteObject(stream, response);
            // The stream is rewound so ReadObject starts at the first byte written.
            stream.Position = 0;
            var copy = (FullTestRunQueryResponse)serializer.ReadObject(stream);

            Assert.Equal(response.Results.Count, copy.Results.Count);
            for (var i = 0; i < response.Results.Count; i++)
            {
                var (sent, received) = (response.Results[i], copy.Results[i]);
                Assert.Equal((sent.TestRun.Id, sent.TestRun.Barcode, sent.TestRun.Script, sent.TestRun.Result, sent.TestRun.TestStart),
                    (received.TestRun.Id, received.TestRun.Barcode, received.TestRun.Script, received.TestRun.Result, received.TestRun.TestStart));
                Assert.Equal((sent.TestRun.Tester.Name, sent.TestRun.Tester.SerialNumber), (received.TestRun.Tester.Name, received.TestRun.Tester.SerialNumber));
                Assert.Equal(sent.StepResults.StepResults.Select(s => (s.Id, s.Step, s.Result)), received.StepResults.StepResults.Select(s => (s.Id, s.Step, s.Result)));
            }
        }
    }
}
