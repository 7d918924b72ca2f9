/*
 * Removes the scrap flag from test runs. Up first deletes every test_run row marked as scrap, then
 * drops the Is_scrap column, again through raw MySQL SQL. The delete must come first, because its
 * WHERE clause reads the column that the next statement removes. Because step_result's foreign key
 * cascades, deleting a run also deletes its step results. BuildTargetModel is the model snapshot
 * after this change and matches the preceding snapshot except that ServerTestRun has no IsScrap
 * property.
 */
using System;
using IDEA.TestRuns.DB;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace IDEA.TestRuns.DB.Migrations
{
    /// <summary>
    /// The id string sorts after the cascade migration's id, so EF Core applies that migration
    /// first. The cascading foreign keys are therefore in place before this delete runs.
    /// </summary>
    [DbContext(typeof(TestRunDbContext))]
    [Migration("20220412194209_RemovedScrapFromTestRunTable")]
    public class RemovedScrapFromTestRunTable : Migration
    {
        /// <summary>
        /// Both statements go in one Sql call, and no session settings are changed. Foreign key
        /// checks stay on, so the cascade to step_result fires during the delete.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // This uses MySQL's multi-table DELETE form with a single table. A row with Is_scrap 1
            // is deleted and a row with 0 is kept. A NULL would also be kept, because NULL <> 0 is
            // not true. The statements only delete; they do not copy the deleted runs anywhere, so
            // that data is gone once Up succeeds.
            migrationBuilder.Sql(@"DELETE `test_run` FROM `test_run`
                                   WHERE `test_run`.Is_scrap <> 0;
                                   
                                   ALTER TABLE `test_run` 
                                   DROP COLUMN `Is_scrap`;");
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
        }

        /// <summary>
        /// This snapshot records the model after the column drop. The next generated migration is
        /// compared against this state, not against the database.
        /// </summary>
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
            modelBuilder
                .HasAnnotation("Relational:MaxIdentifierLength", 64)
                .HasAnnotation("ProductVersion", "5.0.11");

            // Scrap is unchanged. It remains a separate table with its own barcode and start time,
            // linked to test_run by no key.
            modelBuilder.Entity("IDEA.TestRun.DB.Scrap", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int");

                    b.Property<string>("Barcode")
                        .IsRequired()
                        .HasColumnType("text");

                    b.Property<DateTime>("StartTime")
                        .HasColumnType("datetime")
                        .HasColumnName("Start_time");

                    b.HasKey("Id");

                    b.ToTable("test-exec-results.scrap");
                });

            modelBuilder.Entity("IDEA.TestRun.DB.ServerStepResult", b =>
                {
                    // Generated integer keys are assigned by the database on insert here as in
                    // every entity of this snapshot.
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int");

                    b.Property<int>("Attempts")
                        .HasColumnType("int");

                    b.Property<string>("Details")
                        .HasColumnType("varchar(1000)")
                        .HasMaxLength(1000)
                        .IsUnicode(false);

                    b.Property<double>("DurationInSeconds")
                        .HasColumnType("double")
                        .HasColumnName("Duration");

                    b.Property<string>("MethodName")
                        .IsRequired()
                        .HasColumnType("varchar(300)")
                        .HasMaxLength(300)
                        .IsUnicode(false)
                        .HasColumnName("Method");

                    b.Property<bool>("Passed")
                        .HasColumnType("tinyint(1)")
                        .HasColumnName("Result");

                    b.Property<int>("Position")
                        .HasColumnType("int");

                    b.Property<DateTime>("StartTime")
                        .HasColumnType("datetime")
                        .HasColumnName("Start_time");

                    b.Property<string>("StateName")
                        .HasColumnType("varchar(45)")
                        .HasMaxLength(45)
                        .IsUnicode(false)
                        .HasColumnName("State");

                    b.Property<string>("StepName")
                        .IsRequired()
                        .HasColumnType("varchar(200)")
                        .HasMaxLength(200)
                        .IsUnicode(false)
                        .HasColumnName("Step");

                    // TestRunId stays required. Together with the cascade relationship declared
                    // below, this keeps the model consistent with the step rows that the scrap
                    // delete removes.
                    b.Property<int>("TestRunId")
                        .HasColumnType("int")
                        .HasColumnName("Test_run_id");

                    b.HasKey("Id");

                    b.HasIndex("TestRunId");

                    b.ToTable("test-exec-results.step_result");
                });

            // ServerTestRun no longer maps an Is_scrap column. Code that still sets such a
            // property would have nothing to save it to.
            modelBuilder.Entity("IDEA.TestRun.DB.ServerTestRun", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int");

                    b.Property<string>("Barcode")
                        .HasColumnType("varchar(300)")
                        .HasMaxLength(300)
                        .IsUnicode(false);

                    b.Property<double>("Duration")
                        .HasColumnType("double");

                    b.Property<DateTime?>("EndTime")
                        .HasColumnType("datetime")
                        .HasColumnName("Test_end");

                    b.Property<string>("ErrorText")
                        .HasColumnType("varchar(1000)")
                        .HasMaxLength(1000)
                        .IsUnicode(false)
                        .HasColumnName("Error_text");

                    // Nest keeps its tinyint unsigned mapping, so values range from 0 to 255 or
                    // are null.
                    b.Property<byte?>("Nest")
                        .HasColumnType("tinyint unsigned");

                    b.Property<bool>("Passed")
                        .HasColumnType("tinyint(1)")
                        .HasColumnName("Result");

                    b.Property<string>("ScriptName")
                        .IsRequired()
                        .HasColumnType("varchar(300)")
                        .HasMaxLength(300)
                        .IsUnicode(false)
                        .HasColumnName("Script");

                    b.Property<DateTime>("StartTime")
                        .HasColumnType("datetime")
                        .HasColumnName("Test_start");

                    // TesterId remains nullable, so a run can exist without a tester.
                    b.Property<int?>("TesterId")
                        .HasColumnType("int")
                        .HasColumnName("Tester_Id");

                    b.HasKey("Id");

                    b.HasIndex("TesterId");

                    b.ToTable("test-exec-results.test_run");
                });

            // ServerUser has no relationships. AccessLevel is a plain int, and the model places no
            // range on it.
            modelBuilder.Entity("IDEA.TestRun.DB.ServerUser", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int");

                    b.Property<int>("AccessLevel")
                        .HasColumnType("int");

                    b.Property<string>("Email")
                        .IsRequired()
                        .HasColumnType("varchar(300)")
                        .HasMaxLength(300)
                        .IsUnicode(false);

                    b.Property<string>("Name")
                        .IsRequired()
                        .HasColumnType("varchar(300)")
                        .HasMaxLength(300)
                        .IsUnicode(false);

                    // Password is required and non-unicode, mapped to unbounded text.
                    b.Property<string>("Password")
                        .IsRequired()
                        .IsUnicode(false)
                        .HasColumnType("text");

                    b.HasKey("Id");

                    b.ToTable("test-exec-results.user");
                });

            modelBuilder.Entity("IDEA.TestRun.DB.Tester", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int");

                    b.Property<string>("Name")
                        .IsRequired()
                        .HasMaxLength(100)
                        .IsUnicode(false)
                        .HasColumnType("varchar(100)");

                    // Column names for Tester differ from property names, for example SerialNumber
                    // maps to Serial_no with a limit of 50 characters.
                    b.Property<string>("ProductionLine")
                        .IsRequired()
                        .HasMaxLength(20)
                        .HasColumnType("varchar(20)")
                        .HasColumnName("Prod_line");

                    b.Property<string>("SerialNumber")
                        .IsRequired()
                        .HasMaxLength(50)
                        .HasColumnType("varchar(50)")
                        .HasColumnName("Serial_no");

                    b.HasKey("Id");

                    b.ToTable("test-exec-results.tester");
                });

            modelBuilder.Entity("IDEA.TestRun.DB.ServerStepResult", b =>
                {
                    // The required cascade from test run to step result is unchanged. It is the
                    // model-side match for the behaviour the delete in Up relies on.
                    b.HasOne("IDEA.TestRun.DB.ServerTestRun", "TestRun")
                        .WithMany("StepResults")
                        .HasForeignKey("TestRunId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("TestRun");
                });

            modelBuilder.Entity("IDEA.TestRun.DB.ServerTestRun", b =>
                {
                    // The optional cascading link from tester to runs is unchanged from the
                    // previous snapshot.
                    b.HasOne("IDEA.TestRun.DB.Tester", "Tester")
                        .WithMany("TestRuns")
                        .HasForeignKey("TesterId")
                        .OnDelete(DeleteBehavior.Cascade);

                    b.Navigation("Tester");
                });

            // These are the collection navigations for the two relationships, kept so that the
            // snapshot model stays complete.
            modelBuilder.Entity("IDEA.TestRun.DB.ServerTestRun", b =>
                {
                    b.Navigation("StepResults");
                });

            modelBuilder.Entity("IDEA.TestRun.DB.Tester", b =>
                {
                    b.Navigation("TestRuns");
                });
#pragma warning restore 612, 618
        }
    }
}
