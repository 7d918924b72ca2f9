/*
 * Covers scrap units and users through the service, with each step in a fresh context so that
 * reads come from the database. A scrap unit is stored with a trimmed barcode, found by a part of
 * it, and gone after deletion; a blank barcode or an empty query throws ArgumentException. Users
 * sharing a name are kept apart by a numbered suffix, updated by Id and removed.
 */
using System;
using System.Linq;
using IDEA.CommonModels;
using IDEA.CommonModels.Interfaces;
using IDEA.TestRuns.DB;
using IDEA.TestRuns.Services;
using Xunit;
using static BackEnd.Tests.TestData;

namespace BackEnd.Tests
{
    public class ScrapAndUserTests
    {
        /// <summary>
        /// Each test first makes sure the shared database is migrated.
        /// </summary>
        public ScrapAndUserTests() => EnsureMigrated();

        [Fact]
        public void ScrapUnits_AreStored_FoundByAPartOfTheirBarcode_AndDeleted()
        {
            var barcode = Unique("SCRAP");
            using (var db = new TestRunDatabaseService())
            {
                // The padded barcode comes back trimmed.
                Assert.Equal(barcode, db.CreateScrapUnit(Day, "  " + barcode + " ").Barcode);
                db.SaveContextChanges();
            }

            using (var db = new TestRunDatabaseService())
            {
                // Substring(3) drops the first three characters of the barcode, so a match on the
                // rest, after a trimmed leading space, counts as a scrap unit.
                Assert.True(db.IsScrapUnit(" " + barcode.Substring(3)));
                Assert.False(db.IsScrapUnit(Unique("SCRAP")));
                // The same partial barcode finds exactly this unit, with its barcode and start
                // time intact.
                var unit = Assert.Single(db.GetScrapUnits(new ScrapUnitQueryRequest(barcode.Substring(3))).MatchedScrapUnits);
                Assert.Equal((barcode, Day), (unit.Barcode, unit.StartTime));

                db.DeleteScrapUnit(db.ScrapUnits.Single(s => s.Id == unit.Id));
                db.SaveContextChanges();
            }

            using (var db = new TestRunDatabaseService())
            {
                Assert.False(db.IsScrapUnit(barcode));
                Assert.Throws<ArgumentException>(() => db.GetScrapUnits(new ScrapUnitQueryRequest()));
                Assert.Throws<ArgumentException>(() => db.CreateScrapUnit(Day, " "));
            }
        }

        [Fact]
        public void Users_AreCreatedWithUniqueNames_Listed_Updated_AndRemoved()
        {
            var name = Unique("user");
            using (var db = new TestRunDatabaseService())
            {
                ITEUserManager manager = db;
                // The user methods are reached through the ITEUserManager interface the service
                // implements.
                manager.CreateIUser(new ServerUser(name, "secret-1", WorkerUserLevel.Operator));
                manager.CreateIUser(new ServerUser(name, "secret-2", WorkerUserLevel.Supervisor));
                manager.SaveContextChanges();
            }

            using (var db = new TestRunDatabaseService())
            {
                ITEUserManager manager = db;
                var users = manager.GetUsers().Where(u => u.Name.StartsWith(name)).OrderBy(u => u.Name).ToList();
                // The second user of the same name is stored as name plus " (2)", keeping its own
                // password and level.
                Assert.Equal(new[] { name, name + " (2)" }, users.Select(u => u.Name));
                Assert.Equal(("secret-2", WorkerUserLevel.Supervisor), (users[1].Password, users[1].AccessLevel));

                manager.UpdateUserData(new ServerUser(name, "secret-3", WorkerUserLevel.Administrator, users[0].Id));
                manager.RemoveIUser(users[1].Id);
                // No user has Id -5, so the update throws InvalidOperationException.
                Assert.Throws<InvalidOperationException>(() => manager.UpdateUserData(new ServerUser(name, "x", WorkerUserLevel.Operator, -5)));
                manager.SaveContextChanges();
            }

            using (var db = new TestRunDatabaseService())
            {
                var user = Assert.Single(((ITEUserManager)db).GetUsers(), u => u.Name.StartsWith(name));
                // The update replaced the password and level of the first user, and the second is
                // gone.
                Assert.Equal((name, "secret-3", WorkerUserLevel.Administrator), (user.Name, user.Password, user.AccessLevel));
            }
        }
    }
}
