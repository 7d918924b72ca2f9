/*
 * Rewrites two foreign keys of a MySQL database so that deletes cascade down the chain tester →
 * test_run → step_result, and records the EF Core model as it stands after that change. Up does
 * the schema work as one raw SQL batch rather than through builder operations, and saves and
 * restores session settings around the drops and re-adds. EF Core does not run BuildTargetModel
 * against the database. It reads it as the model snapshot for this migration and compares against
 * it when the next migration is generated. Entities and relationships are named by strings, so the
 * snapshot does not depend on the current entity classes.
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
    /// EF Core finds this migration through the context attribute and orders it among the others by
    /// the id string. Lower ids are applied first, and the id is recorded in the migrations history
    /// table once Up succeeds.
    /// </summary>
    [DbContext(typeof(TestRunDbContext))]
    [Migration("20220412180123_AlteredAllDeleteBehaviorsToCascade")]
    public class AlteredAllDeleteBehaviorsToCascade : Migration
    {
        /// <summary>
        /// Everything goes through migrationBuilder.Sql, so EF Core neither translates nor checks
        /// the statements. They use MySQL syntax (backticks, @@ session variables) and would fail
        /// on another database provider.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The current unique-check, foreign-key-check and SQL mode values are copied into user
            // variables first and put back last, so the connection ends with its settings
            // unchanged. Each constraint is dropped before it is re-added under the same name,
            // because MySQL rejects a duplicate constraint name. With foreign key checks off,
            // re-adding a constraint does not validate existing rows. Afterwards, deleting a
            // tester that has 2 runs of 5 steps each also removes those 2 runs and 10 step rows.
            migrationBuilder.Sql(@"SET @OLD_UNIQUE_CHECKS=@@UNIQUE_CHECKS, UNIQUE_CHECKS=0;
                                   SET @OLD_FOREIGN_KEY_CHECKS=@@FOREIGN_KEY_CHECKS, FOREIGN_KEY_CHECKS=0;
                                   SET @OLD_SQL_MODE=@@SQL_MODE, SQL_MODE='ONLY_FULL_GROUP_BY,STRICT_TRANS_TABLES,NO_ZERO_IN_DATE,NO_ZERO_DATE,ERROR_FOR_DIVISION_BY_ZERO,NO_ENGINE_SUBSTITUTION';
                                   
                                   ALTER TABLE `step_result` 
                                   DROP FOREIGN KEY `fk_step_result_test_run1`;
                                   
                                   ALTER TABLE `test_run` 
                                   DROP FOREIGN KEY `fk_test_run_machine2`;
                                   
                                   ALTER TABLE `step_result` 
                                   ADD CONSTRAINT `fk_step_result_test_run1`
                                     FOREIGN KEY (`Test_run_id`)
                                     REFERENCES `test_run` (`Id`)
                                     ON DELETE CASCADE
                                     ON UPDATE NO ACTION;
                                   
                                   ALTER TABLE `test_run` 
                                   ADD CONSTRAINT `fk_test_run_machine2`
                                     FOREIGN KEY (`Tester_Id`)
                                     REFERENCES `tester` (`Id`)
                                     ON DELETE CASCADE
                                     ON UPDATE NO ACTION;
                                   
                                   SET SQL_MODE=@OLD_SQL_MODE;
                                   SET FOREIGN_KEY_CHECKS=@OLD_FOREIGN_KEY_CHECKS;
                                   SET UNIQUE_CHECKS=@OLD_UNIQUE_CHECKS;");
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
        }

        /// <summary>
        /// This snapshot describes the full model after this migration, including the cascade
        /// delete behaviour that Up puts into the database. If the two disagree, the next generated
        /// migration will try to reconcile them.
        /// </summary>
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
            // 64 is the MySQL identifier length limit. EF Core shortens the key and index names it
            // generates so they fit within it.
            modelBuilder
                .HasAnnotation("Relational:MaxIdentifierLength", 64)
                .HasAnnotation("ProductVersion", "5.0.11");

            // Scrap has no relationships. Its required Barcode is unbounded text, and StartTime
            // maps to the Start_time column.
            modelBuilder.Entity("IDEA.TestRun.DB.Scrap", b =>
                {
                    // ValueGeneratedOnAdd makes the database assign Id on insert. EF Core
                    // therefore leaves the default 0 out of the INSERT and reads the generated key
                    // back.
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
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int");

                    b.Property<int>("Attempts")
                        .HasColumnType("int");

                    // Without IsRequired, Details may be null. When set, it holds at most 1000
                    // characters.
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

                    // The bool is stored as tinyint(1) in the Result column: 1 means passed and 0
                    // means failed.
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

                    // The column is non-nullable, so every step result must point at an existing
                    // run. The index declared below speeds up the foreign key lookups that cascade
                    // deletes perform.
                    b.Property<int>("TestRunId")
                        .HasColumnType("int")
                        .HasColumnName("Test_run_id");

                    b.HasKey("Id");

                    b.HasIndex("TestRunId");

                    b.ToTable("test-exec-results.step_result");
                });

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

                    // Is_scrap is still part of the test_run model at this point.
                    b.Property<bool>("IsScrap")
                        .HasColumnType("tinyint(1)")
                        .HasColumnName("Is_scrap");

                    // A nullable byte maps to tinyint unsigned, which holds 0 to 255. The value is
                    // null when no nest is recorded.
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

                    // The int? makes the tester link optional. A run whose Tester_Id is null is
                    // never reached by a tester cascade.
                    b.Property<int?>("TesterId")
                        .HasColumnType("int")
                        .HasColumnName("Tester_Id");

                    b.HasKey("Id");

                    b.HasIndex("TesterId");

                    b.ToTable("test-exec-results.test_run");
                });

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

                    // Password is required and mapped to unbounded text rather than a
                    // length-limited varchar.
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

                    // Property names differ from column names here, and HasColumnName carries the
                    // mapping. For example, ProductionLine is read from Prod_line, which is
                    // limited to 20 characters.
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

            // This relationship matches fk_step_result_test_run1 as Up creates it. It is required
            // and cascades, so removing a ServerTestRun through the context also removes its
            // tracked step results.
            modelBuilder.Entity("IDEA.TestRun.DB.ServerStepResult", b =>
                {
                    b.HasOne("IDEA.TestRun.DB.ServerTestRun", "TestRun")
                        .WithMany("StepResults")
                        .HasForeignKey("TestRunId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("TestRun");
                });

            modelBuilder.Entity("IDEA.TestRun.DB.ServerTestRun", b =>
                {
                    // There is no IsRequired, so the relationship is optional. It still cascades,
                    // so deleting a tester deletes its runs, and through the step_result
                    // relationship, their steps as well.
                    b.HasOne("IDEA.TestRun.DB.Tester", "Tester")
                        .WithMany("TestRuns")
                        .HasForeignKey("TesterId")
                        .OnDelete(DeleteBehavior.Cascade);

                    b.Navigation("Tester");
                });

            // The collection sides, StepResults and TestRuns, are configured in their own blocks
            // after both ends of each relationship exist.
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
