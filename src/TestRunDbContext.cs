/*
 * Entity Framework Core context for the test-results database, built on CustomDbContextBase with
 * MySQL as the server type. Both constructors run InitializeDbContext, which registers the entity
 * types that take part in index handling and then creates the configuration manager over this
 * context. OnModelCreating sets keys, non-Unicode string columns, renamed columns and unique
 * names. It also sets up cascading relationships from tester and script to test runs, from test
 * runs to step results, and from parent steps to child steps. The DbSet properties are the entry
 * points for queries on each table.
 */
using System;
using System.Collections.Generic;
using IDEA.CommonModels.Interfaces;
using IDEA.Databases.Interfaces;
using IDEA.Databases.Models;
using IDEA.TestRuns.Interfaces;
using Microsoft.EntityFrameworkCore;

namespace IDEA.TestRuns.DB
{
    public class TestRunDbContext :CustomDbContextBase,  ITestRunDbContext
    {   
        /// <summary>
        /// Public schema name, not referenced within this class.
        /// </summary>
        public static readonly string SchemaName = "test-exec-results";
      
        /// <summary>
        /// Name of the connection setting, exposed to the base class through the ConnSettingName
        /// override.
        /// </summary>
        protected const string ConnSettingNameStr = "TestRunDatabaseService";

        protected override string ConnSettingName => ConnSettingNameStr;

        /// <summary>
        /// Takes externally supplied options; the server type is still fixed to MySQL.
        /// </summary>
        public TestRunDbContext(DbContextOptions options)
            : base(options, DatabaseServerType.MySql) 
        {
            this.InitializeDbContext();
        }

        /// <summary>
        /// Passes this class's namespace to the base instead of options.
        /// </summary>
        public TestRunDbContext()
            : base(DatabaseServerType.MySql, typeof(TestRunDbContext).Namespace) 
        {
            this.InitializeDbContext();
        }

        /// <summary>
        /// Registers the listed types first, then builds the configuration manager over this
        /// context. ServerScript is not among the registered types.
        /// </summary>
        private void InitializeDbContext()
        {
            var typesWithIndex = new List<Type>
            {
                typeof(ServerUser),
                typeof(Tester),
                typeof(ServerTestRun),
                typeof(ServerStepResult),
                typeof(Scrap)
            };

            this.RegisterIndexTypes(typesWithIndex);
            this.Configuration = new DbConfigurationManager(this);
        }

        /// <summary>
        /// Explicit interface implementation that forwards to the base class's LoadCollection, so
        /// callers holding IDbContextBase reach the same loading code.
        /// </summary>
        void IDbContextBase.LoadCollection<TEntity, TProperty>(TEntity entity,
            System.Linq.Expressions.Expression<Func<TEntity, IEnumerable<TProperty>>> propertyExpression)
        {
            base.LoadCollection(entity, propertyExpression);
        }

        public virtual DbSet<Tester> Testers { get; set; }

        public virtual DbSet<ServerScript> Scripts { get; set; }

        public virtual DbSet<ServerTestRun> TestRuns { get; set; }

        public virtual DbSet<ServerStepResult> StepResults { get; set; }

        public virtual DbSet<Scrap> ScrapUnits { get; set; }

        public virtual DbSet<ServerUser> Users { get; set; }
        /// <summary>
        /// Assigned in InitializeDbContext on every construction.
        /// </summary>
        public IDbConfigurationManager Configuration { get; set; }

        /// <summary>
        /// Each entity gets Id as its primary key explicitly.
        /// </summary>
        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            modelBuilder.Entity<Tester>()
                .HasKey(e => e.Id);

            modelBuilder.Entity<ServerScript>()
                .HasKey(e => e.Id);

            modelBuilder.Entity<ServerTestRun>()
                .HasKey(e => e.Id);

            modelBuilder.Entity<ServerStepResult>()
                .HasKey(e => e.Id);

            modelBuilder.Entity<Scrap>()
                .HasKey(e => e.Id);

            modelBuilder.Entity<ServerUser>()
                .HasKey(e => e.Id);

            // IsUnicode(false) here and below maps these strings to non-Unicode column types.
            modelBuilder.Entity<Tester>()
                .Property(e => e.Name)
                .IsUnicode(false);

            // Each test run needs a tester; deleting a tester deletes its test runs, and through
            // the test-run rule below their step results as well.
            modelBuilder.Entity<Tester>()
                .HasMany(e => e.TestRuns)
                .WithOne(e => e.Tester)
                .IsRequired()
                .HasForeignKey(e => e.TesterId)
                .OnDelete(DeleteBehavior.Cascade);

            // The property names differ from the column names, so the columns are named here.
            modelBuilder.Entity<Tester>()
                .Property(e => e.ProductionLine)
                .HasColumnName("Prod_line");

            modelBuilder.Entity<Tester>()
                .Property(e => e.SerialNumber)
                .HasColumnName("Serial_no");


            // Each test run needs a script; deleting a script deletes all its test runs and, in
            // turn, their steps.
            modelBuilder.Entity<ServerScript>()
                .HasMany(e => e.TestRuns)
                .WithOne(e => e.Script)
                .IsRequired()
                .HasForeignKey(e => e.ScriptId)
                .OnDelete(DeleteBehavior.Cascade);

            modelBuilder.Entity<ServerScript>()
                .Property(e => e.Name)
                .IsUnicode(false);

            // Script names are unique, so a second script with the same Name is rejected by the
            // database.
            modelBuilder.Entity<ServerScript>()
                .HasIndex(e => e.Name)
                .IsUnique();


            // Parent is optional because ParentId is nullable, so top-level steps have no parent;
            // deleting a step deletes its whole subtree.
            modelBuilder.Entity<ServerStepResult>()
                .HasMany(e => e.Children)
                .WithOne(e => e.Parent)
                .IsRequired(false)
                .HasForeignKey(e => e.ParentId)
                .OnDelete(DeleteBehavior.Cascade);

            modelBuilder.Entity<ServerStepResult>()
                .Property(e => e.StepName)
                .IsUnicode(false);

            modelBuilder.Entity<ServerStepResult>()
                .Property(e => e.MethodName)
                .IsUnicode(false);

            modelBuilder.Entity<ServerStepResult>()
                .Property(e => e.Details)
                .IsUnicode(false);

            modelBuilder.Entity<ServerStepResult>()
                .Property(e => e.StateName)
                .IsUnicode(false);


            modelBuilder.Entity<ServerTestRun>()
                .Property(e => e.Barcode)
                .IsUnicode(false);

            modelBuilder.Entity<ServerTestRun>()
                .Property(e => e.ErrorDetails)
                .IsUnicode(false);

            // Every step needs a test run; deleting a run deletes its steps.
            modelBuilder.Entity<ServerTestRun>()
                .HasMany(e => e.StepResults)
                .WithOne(e => e.TestRun)
                .IsRequired()
                .HasForeignKey(e => e.TestRunId)
                .OnDelete(DeleteBehavior.Cascade);


            modelBuilder.Entity<ServerUser>()
                .Property(e => e.Name)
                .IsUnicode(false);

            // User names are unique, so a duplicate Name is rejected by the database.
            modelBuilder.Entity<ServerUser>()
                .HasIndex(e => e.Name)
                .IsUnique();

            modelBuilder.Entity<ServerUser>()
                .Property(e => e.Password)
                .IsUnicode(false);

            // Makes the scrap barcode non-nullable, matching the blank check in the Scrap
            // constructor.
            modelBuilder.Entity<Scrap>()
                .Property(e => e.Barcode)
                .IsRequired();

        }

    }
}
