/*
 * Moves the script name stored on each test_run row into its own script table and links the two
 * through a Script_Id foreign key. Up runs one MySQL batch. It relaxes unique and foreign key
 * checks, adds the new column, table and constraint, and fills script with the distinct names. It
 * then points each run at its script by matching names, drops the old text column and restores the
 * saved session settings. BuildTargetModel describes the entities, columns, indexes and cascade
 * relationships as they stand after that batch.
 */
#nullable disable

using System;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore;

namespace IDEA.TestRuns.DB.Migrations
{
    [DbContext(typeof(TestRunDbContext))]
    [Migration("20220518223128_MovingScriptDataToASeparateTable")]
    public partial class MovingScriptDataToASeparateTable : Migration
    {
        /// <summary>
        /// Order matters: the Script_Id column and its foreign key must exist before rows are
        /// rewritten, and the old Script column is dropped only after the UPDATE has read it to
        /// match runs to scripts by name. Foreign key checks go off first because the new NOT NULL
        /// column starts at 0 on existing rows, which match no script Id until the UPDATE runs.
        /// Each session setting changed at the top is saved in a user variable and restored at the
        /// end.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Inserting 0 into the AUTO_INCREMENT Id makes MySQL assign the next Id, because the
            // chosen SQL_MODE lacks NO_AUTO_VALUE_ON_ZERO. For runs whose Script values are A, B,
            // A, SELECT DISTINCT yields two script rows, say Ids 1 and 2. The UPDATE then joins
            // test_run to script on Script = Name and gives the runs Script_Id 1, 2, 1. Passing
            // false as the second argument leaves suppressTransaction off, so EF Core may run the
            // batch inside its migration transaction.
            migrationBuilder.Sql($@"SET @OLD_UNIQUE_CHECKS=@@UNIQUE_CHECKS, UNIQUE_CHECKS=0;
                                   SET @OLD_FOREIGN_KEY_CHECKS=@@FOREIGN_KEY_CHECKS, FOREIGN_KEY_CHECKS=0;
                                   SET @OLD_SQL_MODE=@@SQL_MODE, SQL_MODE='ONLY_FULL_GROUP_BY,STRICT_TRANS_TABLES,NO_ZERO_IN_DATE,NO_ZERO_DATE,ERROR_FOR_DIVISION_BY_ZERO,NO_ENGINE_SUBSTITUTION';
                                   
                                   SET @OLD_AUTOCOMMIT=@@AUTOCOMMIT, AUTOCOMMIT = 0;
                                   
                                   START TRANSACTION;

                                   ALTER TABLE `test_run`
                                   ADD COLUMN `Script_Id` INT(11) NOT NULL AFTER `Tester_Id`,
                                   ADD INDEX `fk_test_run_script1_idx` (`Script_Id` ASC);
                                   
                                   CREATE TABLE IF NOT EXISTS `script` (
                                     `Id` INT(11) NOT NULL AUTO_INCREMENT,
                                     `Name` VARCHAR(300) NOT NULL,
                                     PRIMARY KEY (`Id`),
                                     UNIQUE INDEX `Name_UNIQUE` (`Name` ASC))
                                   ENGINE = InnoDB
                                   DEFAULT CHARACTER SET = latin1
                                   COLLATE = latin1_general_ci;

                                   ALTER TABLE `test_run` 
                                   ADD CONSTRAINT `fk_test_run_script1`
                                     FOREIGN KEY (`Script_Id`)
                                     REFERENCES `script` (`Id`)
                                     ON DELETE CASCADE
                                     ON UPDATE NO ACTION;

                                   INSERT INTO `script` (`Id`, `Name`)
                                   SELECT DISTINCT 0 , `Script` FROM `test_run`;

                                   UPDATE `test_run` to_update
                                   JOIN
                                       (SELECT Id, sc.Script_Id, Script FROM `test_run` tr
                                            JOIN (SELECT Id as Script_Id, Name FROM `script`) sc
                                            ON tr.Script = sc.Name) res
                                   ON to_update.Id = res.Id
                                   SET to_update.Script_Id = res.Script_Id;

                                   ALTER TABLE `test_run`
                                   DROP COLUMN `Script`;

                                   COMMIT;
                                   
                                   SET SQL_MODE=@OLD_SQL_MODE;
                                   SET FOREIGN_KEY_CHECKS=@OLD_FOREIGN_KEY_CHECKS;
                                   SET UNIQUE_CHECKS=@OLD_UNIQUE_CHECKS;
                                   SET AUTOCOMMIT=@OLD_AUTOCOMMIT;", false);
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
        }

        /// <summary>
        /// Describes the model as it stands once Up has run, so its entries mirror the schema Up
        /// leaves behind, such as the script table and the Script_Id column on test_run.
        /// </summary>
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
#pragma warning disable 612, 618
            // A MaxIdentifierLength of 64 matches MySQL's limit on the length of table, column and
            // index names.
            modelBuilder
                .HasAnnotation("Relational:MaxIdentifierLength", 64)
                .HasAnnotation("ProductVersion", "5.0.11");

            // Where HasColumnName is given, the property is stored under a different column, as
            // StartTime is in Start_time; properties without it use their own name as the column
            // name.
            modelBuilder.Entity("IDEA.TestRuns.DB.Scrap", b =>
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

                    b.ToTable("scrap");
                });

            // ServerScript maps to the script table Up creates. Its varchar(300) non-Unicode Name
            // and unique index mirror Name VARCHAR(300) and Name_UNIQUE, so two script rows can
            // never hold the same name.
            modelBuilder.Entity("IDEA.TestRuns.DB.ServerScript", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int");

                    b.Property<string>("Name")
                        .IsRequired()
                        .HasMaxLength(300)
                        .IsUnicode(false)
                        .HasColumnType("varchar(300)");

                    b.HasKey("Id");

                    b.HasIndex("Name")
                        .IsUnique();

                    b.ToTable("script");
                });

            // Each step result points to one test run through TestRunId in Test_run_id, which is
            // indexed for lookups by run. FailType is the one optional numeric column (byte?),
            // while Details, MethodName and StateName lack IsRequired and so may be null.
            modelBuilder.Entity("IDEA.TestRuns.DB.ServerStepResult", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int");

                    b.Property<int>("Attempts")
                        .HasColumnType("int");

                    b.Property<string>("Details")
                        .HasMaxLength(1000)
                        .IsUnicode(false)
                        .HasColumnType("varchar(1000)");

                    b.Property<double>("DurationInSeconds")
                        .HasColumnType("double")
                        .HasColumnName("Duration");

                    b.Property<byte?>("FailType")
                        .HasColumnType("tinyint unsigned")
                        .HasColumnName("Fail_type");

                    b.Property<byte>("MaxAttemptsCondition")
                        .HasColumnType("tinyint unsigned")
                        .HasColumnName("Max_attempts_condition");

                    b.Property<string>("MethodName")
                        .HasMaxLength(300)
                        .IsUnicode(false)
                        .HasColumnType("varchar(300)")
                        .HasColumnName("Method");

                    // Passed is a bool stored as tinyint(1) in the Result column, the usual MySQL
                    // form for a boolean.
                    b.Property<bool>("Passed")
                        .HasColumnType("tinyint(1)")
                        .HasColumnName("Result");

                    b.Property<int>("Position")
                        .HasColumnType("int");

                    b.Property<DateTime>("StartTime")
                        .HasColumnType("datetime")
                        .HasColumnName("Start_time");

                    b.Property<string>("StateName")
                        .HasMaxLength(45)
                        .IsUnicode(false)
                        .HasColumnType("varchar(45)")
                        .HasColumnName("State");

                    b.Property<string>("StepName")
                        .IsRequired()
                        .HasMaxLength(200)
                        .IsUnicode(false)
                        .HasColumnType("varchar(200)")
                        .HasColumnName("Step");

                    b.Property<int>("TestRunId")
                        .HasColumnType("int")
                        .HasColumnName("Test_run_id");

                    b.Property<byte>("TimeoutCondition")
                        .HasColumnType("tinyint unsigned")
                        .HasColumnName("Timeout_condition");

                    b.HasKey("Id");

                    b.HasIndex("TestRunId");

                    b.ToTable("step_result");
                });

            // ServerTestRun carries ScriptId in the Script_Id column that Up adds and fills, with
            // an index matching fk_test_run_script1_idx. Barcode and ErrorDetails have no
            // IsRequired and so may be null.
            modelBuilder.Entity("IDEA.TestRuns.DB.ServerTestRun", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int");

                    b.Property<string>("Barcode")
                        .HasMaxLength(300)
                        .IsUnicode(false)
                        .HasColumnType("varchar(300)");

                    b.Property<double>("DurationInSeconds")
                        .HasColumnType("double")
                        .HasColumnName("Duration");

                    b.Property<DateTime>("EndTime")
                        .HasColumnType("datetime")
                        .HasColumnName("Test_end");

                    b.Property<string>("ErrorDetails")
                        .HasMaxLength(1000)
                        .IsUnicode(false)
                        .HasColumnType("varchar(1000)")
                        .HasColumnName("Error_text");

                    b.Property<int>("Nest")
                        .HasColumnType("int");

                    b.Property<bool>("Passed")
                        .HasColumnType("tinyint(1)")
                        .HasColumnName("Result");

                    b.Property<int>("ScriptId")
                        .HasColumnType("int")
                        .HasColumnName("Script_Id");

                    b.Property<DateTime>("StartTime")
                        .HasColumnType("datetime")
                        .HasColumnName("Test_start");

                    b.Property<int>("TesterId")
                        .HasColumnType("int")
                        .HasColumnName("Tester_Id");

                    b.HasKey("Id");

                    b.HasIndex("ScriptId");

                    b.HasIndex("TesterId");

                    b.ToTable("test_run");
                });

            // Name is unique and at most 64 characters, and Password is a required text column
            // with no length limit set.
            modelBuilder.Entity("IDEA.TestRuns.DB.ServerUser", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int");

                    b.Property<int>("AccessLevel")
                        .HasColumnType("int");

                    b.Property<string>("Name")
                        .IsRequired()
                        .HasMaxLength(64)
                        .IsUnicode(false)
                        .HasColumnType("varchar(64)");

                    b.Property<string>("Password")
                        .IsRequired()
                        .IsUnicode(false)
                        .HasColumnType("text");

                    b.HasKey("Id");

                    b.HasIndex("Name")
                        .IsUnique();

                    b.ToTable("user");
                });

            // Name, ProductionLine and SerialNumber are all required, with maximum lengths of 100,
            // 20 and 50.
            modelBuilder.Entity("IDEA.TestRuns.DB.Tester", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int");

                    b.Property<string>("Name")
                        .IsRequired()
                        .HasMaxLength(100)
                        .IsUnicode(false)
                        .HasColumnType("varchar(100)");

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

                    b.ToTable("tester");
                });

            // Deleting a test run cascades to its step results, and IsRequired makes TestRunId
            // mandatory on every step result.
            modelBuilder.Entity("IDEA.TestRuns.DB.ServerStepResult", b =>
                {
                    b.HasOne("IDEA.TestRuns.DB.ServerTestRun", "TestRun")
                        .WithMany("StepResults")
                        .HasForeignKey("TestRunId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("TestRun");
                });

            // Both links on a test run cascade on delete. Removing a script or a tester removes
            // its runs, and through the rule above their step results too. The script link matches
            // the ON DELETE CASCADE on the foreign key that Up adds.
            modelBuilder.Entity("IDEA.TestRuns.DB.ServerTestRun", b =>
                {
                    b.HasOne("IDEA.TestRuns.DB.ServerScript", "Script")
                        .WithMany("TestRuns")
                        .HasForeignKey("ScriptId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.HasOne("IDEA.TestRuns.DB.Tester", "Tester")
                        .WithMany("TestRuns")
                        .HasForeignKey("TesterId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Script");

                    b.Navigation("Tester");
                });

            // These Navigation calls name the collection side of each relationship. They give
            // ServerScript and Tester a TestRuns list and ServerTestRun a StepResults list.
            modelBuilder.Entity("IDEA.TestRuns.DB.ServerScript", b =>
                {
                    b.Navigation("TestRuns");
                });

            modelBuilder.Entity("IDEA.TestRuns.DB.ServerTestRun", b =>
                {
                    b.Navigation("StepResults");
                });

            modelBuilder.Entity("IDEA.TestRuns.DB.Tester", b =>
                {
                    b.Navigation("TestRuns");
                });
#pragma warning restore 612, 618
        }
    }
}
