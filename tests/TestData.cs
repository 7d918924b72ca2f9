/*
 * Shared test helpers. All tests use one database, so parallel runs are turned off for the
 * assembly. A Lazy drops and migrates that database once per process, whichever test class asks
 * first through EnsureMigrated. Unique keeps each test's names apart. Step, Run and Record build
 * steps and runs in memory and store them with a save. RecordWithSteps stores a three-level tree
 * under a new script.
 */
using System;
using System.Linq;
using IDEA.CommonModels.Tests;
using IDEA.CommonModels.TestRuns.Transport;
using IDEA.TestRuns.DB;
using IDEA.TestRuns.Services;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BackEnd.Tests
{
    /// <summary>
    /// All tests share the database of the shipped settings: it is made anew once per test run,
    /// and each test records data under names of its own.
    /// </summary>
    internal static class TestData
    {
        /// <summary>
        /// Lazy runs the factory once even if several threads ask, so the drop happens only at the
        /// start.
        /// </summary>
        private static readonly Lazy<bool> Migrated = new Lazy<bool>(() =>
        {
            DropDatabase();
            TestRunDatabaseService.ApplyPendingMigrations();
            return true;
        });

        /// <summary>
        /// Start time given to every step and to runs that need no particular date.
        /// </summary>
        public static readonly DateTime Day = new DateTime(2024, 3, 10, 8, 0, 0);

        public static void EnsureMigrated() => _ = Migrated.Value;

        public static void DropDatabase()
        {
            using var db = new TestRunDatabaseService();
            // EnsureDeleted removes the whole database, not just its tables.
            db.Database.EnsureDeleted();
        }

        /// <summary>
        /// Example: Unique("BC") gives "BC-" plus the first 8 of the Guid's 32 hex digits, 11
        /// characters in all.
        /// </summary>
        public static string Unique(string prefix) => prefix + "-" + Guid.NewGuid().ToString("N").Substring(0, 8);

        public static ServerStepResult Step(string name, int position, ServerStepResult parent = null, bool passed = true)
        {
            var step = new ServerStepResult
            {
                StepName = name,
                Position = position,
                Passed = passed,
                Attempts = 1,
                MethodName = name + "Method",
                StartTime = Day,
                DurationInSeconds = 0.5,
                Parent = parent
            };
            // The link is made both ways: Parent in the initializer and Children here. A root
            // passes a null parent and is linked to nothing.
            parent?.Children.Add(step);
            return step;
        }

        public static ServerTestRun Run(string barcode, bool passed, DateTime start, params ServerStepResult[] steps)
        {
            var run = new ServerTestRun
            {
                Barcode = barcode,
                Passed = passed,
                StartTime = start,
                EndTime = start.AddMinutes(5),
                DurationInSeconds = 300
            };
            // The caller must pass every step of the tree, not only the root.
            run.StepResults.AddRange(steps);
            return run;
        }

        public static ServerTestRun Record(TestRunDatabaseService db, string testerName, string scriptName, ServerTestRun run)
        {
            var tester = db.GetOrRegisterTester(new TransportTesterDefinition(testerName, "SN-1", "Line-1"));
            var script = db.GetOrCreateScript(scriptName);
            var stored = db.CreateTestRun(tester, script, run);
            // Saving at once gives the returned run its Id for later lookups.
            db.SaveContextChanges();
            return stored;
        }

        public static ServerTestRun RecordWithSteps(TestRunDatabaseService db, string testerName, string barcode, bool passed, DateTime start)
        {
            // Root at position 0 holds Check at 1, which holds Leaf at 0. A failed run marks Check
            // as a Timeout failure with the timeout reached, and Leaf always passes.
            var root = Step("Root", 0, passed: passed);
            var check = Step("Check", 1, root, passed);
            check.FailType = passed ? null : StepFailType.Timeout;
            check.TimeoutCondition = passed ? StepTimeoutState.NotReached : StepTimeoutState.Reached;
            check.MaxAttemptsCondition = StepMaxAttemptsState.NotReached;
            var leaf = Step("Leaf", 0, check);
            return Record(db, testerName, Unique("Script"), Run(barcode, passed, start, root, check, leaf));
        }
    }
}
