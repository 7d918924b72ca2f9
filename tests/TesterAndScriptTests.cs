/*
 * Checks testers and scripts. Testers are stored with trimmed fields, and a repeated name gets a
 * numbered suffix unless ValidateName is false; AddToDbContext false builds a tester that is never
 * saved. Testers are found by name, serial number and line, and deleting one removes its runs.
 * Scripts are created once per name, found by trimmed name, and deleted; blank or null names throw
 * ArgumentException.
 */
using System;
using System.Linq;
using IDEA.CommonModels.TestRuns.Transport;
using IDEA.Databases.Models;
using IDEA.TestRuns.Services;
using Xunit;
using static BackEnd.Tests.TestData;

namespace BackEnd.Tests
{
    public class TesterAndScriptTests
    {
        public TesterAndScriptTests() => EnsureMigrated();

        [Fact]
        public void Testers_AreStoredTrimmed_NamedUniquely_AndFoundByNameAndLine()
        {
            var name = Unique("Tester");
            var line = Unique("Line");
            using (var db = new TestRunDatabaseService())
            {
                // All three fields come back trimmed.
                var first = db.CreateTester("  " + name + " ", " SN-7 ", " " + line + " ");
                // The name is taken, so the second tester becomes name plus " (2)".
                var second = db.CreateTester(new TransportTesterDefinition(name, "SN-8", "Line-B"));
                // With ValidateName false the duplicate name is kept as given.
                var kept = db.CreateTester(name, "SN-9", "Line-B", new DbNameAddConditions { ValidateName = false });
                // Name and name (2) are taken, so this one gets " (3)"; it is never added, so it
                // is not saved.
                var notAdded = db.CreateTester(name, "SN-0", "Line-C", new DbNameAddConditions { AddToDbContext = false });

                Assert.Equal((name, "SN-7", line), (first.Name, first.SerialNumber, first.ProductionLine));
                Assert.Equal(name + " (2)", second.Name);
                Assert.Empty(second.TestRuns);
                Assert.Equal(name, kept.Name);
                Assert.Equal(name + " (3)", notAdded.Name);
                db.SaveContextChanges();
            }

            using (var db = new TestRunDatabaseService())
            {
                var definition = new TransportTesterDefinition(name, "SN-7", line);
                var found = db.GetTester(definition);
                Assert.Equal("SN-7", found.SerialNumber);
                Assert.True(db.ContainsTester(definition));
                // An existing match is returned as the same object, not registered again.
                Assert.Same(found, db.GetOrRegisterTester(definition));
                // The production line is part of the match: a different line finds nothing.
                Assert.False(db.ContainsTester(new TransportTesterDefinition(name, "SN-7", "Line-C")));

                var registered = db.GetOrRegisterTester(new TransportTesterDefinition(name, "SN-0", "Line-C"));
                // The unsaved tester was never stored, so registering its definition again gives
                // name (3) once more.
                Assert.Equal(name + " (3)", registered.Name);

                // Only the exact name matches: SN-7 and the ValidateName-false SN-9, not name (2).
                Assert.Equal(new[] { "SN-7", "SN-9" }, db.GetTesters(name).Select(t => t.SerialNumber).OrderBy(s => s));
                Assert.Equal("SN-9", Assert.Single(db.GetTesters(name, "Line-B")).SerialNumber);
                // The name filter keeps only this test's tester among any others on Line-B with
                // SN-8.
                Assert.Equal(name + " (2)", Assert.Single(db.GetTesters(productionLine: "Line-B", serialNumber: "SN-8"), t => t.Name.StartsWith(name)).Name);
            }
        }

        [Fact]
        public void DeleteTester_RemovesTheTesterAndItsRuns()
        {
            var name = Unique("Tester");
            var barcode = Unique("BC");
            using (var db = new TestRunDatabaseService())
            {
                RecordWithSteps(db, name, barcode, true, Day);
            }

            var definition = new TransportTesterDefinition(name, "SN-1", "Line-1");
            using (var db = new TestRunDatabaseService())
            {
                db.DeleteTester(db.GetTester(definition));
                db.SaveContextChanges();
            }

            using (var db = new TestRunDatabaseService())
            {
                Assert.False(db.ContainsTester(definition));
                // Deleting the tester also removed its run with this barcode.
                Assert.False(db.TestRuns.Any(r => r.Barcode == barcode));
                Assert.Throws<ArgumentNullException>(() => db.DeleteTester(null));
            }
        }

        [Fact]
        public void Scripts_AreCreatedOnce_FoundByTrimmedName_AndDeleted()
        {
            var name = Unique("Script");
            using (var db = new TestRunDatabaseService())
            {
                var script = db.GetOrCreateScript(name);
                // Before saving, a second call still finds the script just created in the context.
                Assert.Same(script, db.GetOrCreateScript(name));
                db.SaveContextChanges();
                // The script gets its Id when the changes are saved.
                Assert.True(script.Id > 0);
            }

            using (var db = new TestRunDatabaseService())
            {
                var script = db.GetScript("  " + name + " ");
                Assert.Same(script, db.GetOrCreateScript(name));
                db.DeleteScript(script);
                db.SaveContextChanges();
            }

            using (var db = new TestRunDatabaseService())
            {
                Assert.Null(db.GetScript(name));
                Assert.Throws<ArgumentException>(() => db.GetOrCreateScript(" "));
                // Assert.Throws checks the exact type, so a null name gives ArgumentException, not
                // ArgumentNullException.
                Assert.Throws<ArgumentException>(() => db.GetScript(null));
            }
        }
    }
}
