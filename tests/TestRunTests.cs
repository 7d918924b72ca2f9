/*
 * Checks how test runs are stored, deleted and loaded. A recorded run must come back from a fresh
 * context with its whole step tree and step states. The step list must have exactly one root,
 * though it may be empty. Deleting a run takes its steps with it. Contexts from
 * GetLazyLoadedDatabase have change detection off, and load navigations on access only with
 * proxies; without proxies LoadCollection fills a collection on demand.
 */
using System;
using System.Linq;
using IDEA.CommonModels.Tests;
using IDEA.CommonModels.TestRuns.Transport;
using IDEA.Databases.Interfaces;
using IDEA.TestRuns.Interfaces;
using IDEA.TestRuns.Services;
using Xunit;
using static BackEnd.Tests.TestData;

namespace BackEnd.Tests
{
    public class TestRunTests
    {
        /// <summary>
        /// Each test first makes sure the shared database is migrated.
        /// </summary>
        public TestRunTests() => EnsureMigrated();

        [Fact]
        public void CreateTestRun_StoresTheRunWithItsWholeStepTree()
        {
            var barcode = Unique("BC");
            int runId;
            using (var db = new TestRunDatabaseService())
            {
                var root = Step("Root", 0, passed: false);
                var failed = Step("Failed", 1, root, passed: false);
                failed.FailType = StepFailType.Error;
                failed.TimeoutCondition = StepTimeoutState.Reached;
                failed.MaxAttemptsCondition = StepMaxAttemptsState.NotReached;
                var inner = Step("Inner", 0, failed);
                var passed = Step("Passed", 2, root);
                // Root holds Failed at 1 and Passed at 2, and Failed holds Inner, four steps in
                // all.
                var run = Run(barcode, false, Day, root, failed, inner, passed);
                run.Nest = 3;
                runId = Record(db, Unique("Tester"), Unique("Script"), run).Id;
            }

            using (var db = new TestRunDatabaseService())
            {
                // Read in a new context, so the asserted tree is what the database returns.
                var stored = db.TestRuns.Single(r => r.Id == runId);
                Assert.Equal((3, barcode, false, Day), (stored.Nest, stored.Barcode, stored.Passed, stored.StartTime));
                Assert.Equal(4, stored.StepResults.Count);
                // Exactly one stored step has no parent.
                var root = Assert.Single(stored.StepResults, s => s.Parent == null);
                Assert.Equal(new[] { "Failed", "Passed" }, root.Children.OrderBy(c => c.Position).Select(c => c.StepName));
                var failed = stored.StepResults.Single(s => s.StepName == "Failed");
                Assert.Equal((StepFailType.Error, StepTimeoutState.Reached, StepMaxAttemptsState.NotReached),
                    (failed.FailType.Value, failed.TimeoutCondition, failed.MaxAttemptsCondition));
                // Both lookups must resolve to the same tracked object, so Inner's Parent is
                // Failed itself.
                Assert.Same(failed, stored.StepResults.Single(s => s.StepName == "Inner").Parent);
                // FailType stays null on steps where it was never set.
                Assert.Null(root.FailType);
            }
        }

        [Fact]
        public void CreateTestRun_TakesARunWithoutSteps_ButNotMoreOrFewerThanOneRoot()
        {
            using var db = new TestRunDatabaseService();
            var tester = db.CreateTester(Unique("Tester"), "SN-1", "Line-1");
            var script = db.GetOrCreateScript(Unique("Script"));

            // A barcode of spaces is stored as null, and a run with no steps is accepted.
            var withoutSteps = db.CreateTestRun(tester, script, Run("  ", true, Day));
            Assert.Empty(withoutSteps.StepResults);
            Assert.Null(withoutSteps.Barcode);

            // Two steps without a parent give two roots, so InvalidOperationException.
            Assert.Throws<InvalidOperationException>(() => db.CreateTestRun(tester, script, Run(null, true, Day, Step("A", 0), Step("B", 1))));
            var first = Step("A", 0);
            var second = Step("B", 0, first);
            // Each step now has the other as Parent, so there is no root at all and the run is
            // rejected as well.
            first.Parent = second;
            Assert.Throws<InvalidOperationException>(() => db.CreateTestRun(tester, script, Run(null, true, Day, first, second)));
        }

        [Fact]
        public void DeleteTestRun_RemovesTheRunAndItsStepResults()
        {
            int runId;
            using (var db = new TestRunDatabaseService())
            {
                runId = RecordWithSteps(db, Unique("Tester"), Unique("BC"), false, Day).Id;
            }

            using (var db = new TestRunDatabaseService())
            {
                // DeleteTestRun removes the step rows too, as the check below requires.
                db.DeleteTestRun(db.TestRuns.Single(r => r.Id == runId));
                db.SaveContextChanges();
            }

            using (var db = new TestRunDatabaseService())
            {
                Assert.False(db.TestRuns.Any(r => r.Id == runId));
                Assert.False(db.StepResults.Any(s => s.TestRunId == runId));
            }
        }

        [Fact]
        public void GetLazyLoadedDatabase_TurnsOffChangeDetection_AndLoadsLazilyOnlyWithProxies()
        {
            int runId;
            using (var db = new TestRunDatabaseService())
            {
                runId = RecordWithSteps(db, Unique("Tester"), Unique("BC"), true, Day).Id;
            }

            // Without proxies nothing is loaded on access: Tester stays null and StepResults
            // empty.
            using (var withoutProxies = TestRunDatabaseService.GetLazyLoadedDatabase())
            {
                Assert.False(withoutProxies.ChangeTracker.AutoDetectChangesEnabled);
                var run = withoutProxies.TestRuns.Single(r => r.Id == runId);
                Assert.Null(run.Tester);
                Assert.Empty(run.StepResults);
            }

            // With proxies, Tester and the three steps load when first read.
            using (var withProxies = TestRunDatabaseService.GetLazyLoadedDatabase(true))
            {
                Assert.False(withProxies.ChangeTracker.AutoDetectChangesEnabled);
                var run = withProxies.TestRuns.Single(r => r.Id == runId);
                Assert.NotNull(run.Tester);
                Assert.Equal(3, run.StepResults.Count);
            }
        }

        [Fact]
        public void LoadCollection_LoadsATestersRuns_OnAContextThatDoesNotLoadLazily()
        {
            var name = Unique("Tester");
            int runId;
            using (var db = new TestRunDatabaseService())
            {
                runId = RecordWithSteps(db, name, Unique("BC"), true, Day).Id;
            }

            using var context = TestRunDatabaseService.GetLazyLoadedDatabase();
            var tester = context.GetTester(new TransportTesterDefinition(name, "SN-1", "Line-1"));
            // This context does not load lazily, so the tester's runs start empty.
            Assert.Empty(tester.TestRuns);

            // LoadCollection is a member of IDbContextBase, reached here through
            // ITestRunDbContext.
            IDbContextBase loader = (ITestRunDbContext)context;
            loader.LoadCollection(tester, t => t.TestRuns);
            Assert.Equal(runId, Assert.Single(tester.TestRuns).Id);
        }
    }
}
