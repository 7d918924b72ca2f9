/*
 * Checks that the database of the shipped settings can be built from nothing. One test drops it
 * and runs ApplyPendingMigrations twice, catching Serilog events in memory. It expects one event
 * per migration on the first call, none on the second, no errors, and a live column for every
 * mapped property. The other test checks that the design-time factory needs a connection string
 * argument, and that migrating through it writes no password to the console.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using IDEA.TestRuns.DB;
using IDEA.TestRuns.DB.Services;
using IDEA.TestRuns.Services;
using Microsoft.EntityFrameworkCore;
using Serilog;
using Serilog.Core;
using Serilog.Events;
using Xunit;

namespace BackEnd.Tests
{
    public class DatabaseSetUpTests
    {
        /// <summary>
        /// Serilog sink that keeps every event in a list, so the test can count and inspect them.
        /// </summary>
        private class LogCollector : ILogEventSink
        {
            public List<LogEvent> Events { get; } = new List<LogEvent>();

            public void Emit(LogEvent logEvent) => Events.Add(logEvent);
        }

        /// <summary>Reads the shipped connection string the way the library does.</summary>
        private class Settings : TestRunDbContext
        {
            /// <summary>
            /// Only this static property is used; deriving from TestRunDbContext gives it access to
            /// GetConnectionString and ConnSettingNameStr.
            /// </summary>
            public static string ConnectionString => GetConnectionString(ConnSettingNameStr);
        }

        [Fact]
        public void ApplyPendingMigrations_BringsAnEmptyDatabaseToTheModel_AndThenAppliesNone()
        {
            TestData.DropDatabase();
            var log = new LogCollector();
            Log.Logger = new LoggerConfiguration().WriteTo.Sink(log).CreateLogger();

            TestRunDatabaseService.ApplyPendingMigrations();
            // ToList takes a snapshot, so the events of the second call can be told apart by
            // count.
            var firstCallEvents = log.Events.ToList();
            TestRunDatabaseService.ApplyPendingMigrations();

            using var db = new TestRunDbContext();
            Assert.DoesNotContain(log.Events, e => e.Level == LogEventLevel.Error);
            // Each first-call event must carry a DbMigration property, and their values in order
            // must equal the full migration list: an empty database gets every migration, each
            // logged once.
            Assert.Equal(db.Database.GetMigrations(), firstCallEvents.Select(e => ((ScalarValue)e.Properties["DbMigration"]).Value));
            // Equal counts mean the second call, with nothing pending, logged nothing at all.
            Assert.Equal(firstCallEvents.Count, log.Events.Count);
            Assert.Empty(db.Database.GetPendingMigrations());

            foreach (var entityType in db.Model.GetEntityTypes())
            {
                var table = entityType.GetTableName();
                // EF Core's SqlQuery<string> reads the single column named Value, hence the alias;
                // the interpolated table name is sent as a parameter.
                var columns = db.Database
                    .SqlQuery<string>($"SELECT COLUMN_NAME AS `Value` FROM information_schema.COLUMNS WHERE TABLE_SCHEMA = DATABASE() AND TABLE_NAME = {table}")
                    .ToList();
                foreach (var property in entityType.GetProperties())
                {
                    // Column names are compared ignoring case.
                    Assert.Contains(property.GetColumnName(), columns, StringComparer.OrdinalIgnoreCase);
                }
            }
        }

        [Fact]
        public void DesignTimeFactory_MigratesTheDatabaseOfItsArgument_AndThrowsWithoutOne()
        {
            var factory = new DesignTimeTestExecServerDbContext();
            // With an empty args array there is no connection string, and the factory must throw
            // ArgumentNullException.
            Assert.Throws<ArgumentNullException>(() => factory.CreateDbContext(Array.Empty<string>()));

            TestData.DropDatabase();
            var output = Console.Out;
            var console = new StringWriter();
            // Console output is captured during migration so the test can search it for a printed
            // password.
            Console.SetOut(console);
            using (var db = factory.CreateDbContext(new[] { Settings.ConnectionString }))
            {
                db.Database.Migrate();
            }
            Console.SetOut(output);
            Assert.DoesNotContain("password", console.ToString(), StringComparison.OrdinalIgnoreCase);

            using var context = new TestRunDbContext();
            // Every known migration must be applied after migrating through the factory.
            Assert.Equal(context.Database.GetMigrations(), context.Database.GetAppliedMigrations());
        }
    }
}
