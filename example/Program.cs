/*
 * Shows a caller's full round trip. It sends Serilog events to the console and applies pending
 * migrations. In one service context it registers a tester, gets a script and records a passed
 * run: a root step with two children, under a barcode built from the start time. A second context
 * reads back every run of that barcode with its steps, and the latest passed run, and prints them.
 * The logger is flushed at the end.
 */
using System;
using IDEA.CommonModels.TestRuns.Transport;
using IDEA.TestRuns.DB;
using IDEA.TestRuns.Services;
using Serilog;

// A caller of the library: it brings the database of the shipped settings up to date, records one
// test run of a unit and reads the unit's history back.
Log.Logger = new LoggerConfiguration().WriteTo.Console().CreateLogger();
TestRunDatabaseService.ApplyPendingMigrations();

var start = DateTime.Now;
// The timestamp has a resolution of one second, so two runs started within the same second would
// share a barcode.
var barcode = "UNIT-" + start.ToString("yyyyMMddHHmmss");

using (var db = new TestRunDatabaseService())
{
    var tester = db.GetOrRegisterTester(new TransportTesterDefinition("Example tester", "SN-0001", "Line 1"));
    var script = db.GetOrCreateScript("Example script");

    var root = new ServerStepResult { StepName = "Board test", Position = 0, Passed = true, Attempts = 1, StartTime = start, DurationInSeconds = 2.5 };
    var power = new ServerStepResult { StepName = "Power on", Position = 1, Passed = true, Attempts = 1, StartTime = start, DurationInSeconds = 1, Parent = root };
    var voltage = new ServerStepResult { StepName = "Measure voltage", Position = 2, Passed = true, Attempts = 2, StartTime = start.AddSeconds(1), DurationInSeconds = 1.5, Parent = root };
    root.Children.Add(power);
    root.Children.Add(voltage);

    var run = new ServerTestRun { Barcode = barcode, Passed = true, StartTime = start, EndTime = start.AddSeconds(2.5), DurationInSeconds = 2.5 };
    // StepResults takes every step of the tree as a flat list, while Parent and Children give its
    // shape. CreateTestRun rejects a list that has no parentless step or more than one.
    run.StepResults.AddRange(new[] { root, power, voltage });

    db.CreateTestRun(tester, script, run);
    db.SaveContextChanges();
}

using (var db = new TestRunDatabaseService())
{
    foreach (var result in db.GetUnitTestRuns(barcode).Results)
    {
        var testRun = result.TestRun;
        Console.WriteLine($"Run {testRun.Id} of {testRun.Barcode}: script '{testRun.Script}' on tester '{testRun.Tester.Name}', {(testRun.Result ? "passed" : "failed")}");
        foreach (var step in result.StepResults.StepResults)
        {
            Console.WriteLine($"  step {step.Id} '{step.Step}': {(step.Result ? "passed" : "failed")} in {step.Duration} s, {step.Attempts} attempt(s)");
        }
    }

    // GetLastPassedTestRun returns null for a barcode with no passed run; the run recorded above
    // passed, so Id can be read here.
    var lastPassed = db.GetLastPassedTestRun(barcode);
    Console.WriteLine($"Last passed run of {barcode}: {lastPassed.Id}, started {lastPassed.TestStart:yyyy-MM-dd HH:mm:ss}");
}

Log.CloseAndFlush();
