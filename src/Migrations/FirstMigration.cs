/*
 * Creates the test-results database tables by running one raw MySQL script, and records for Entity
 * Framework the model of four entities as it stands after this migration. Up hands the script in
 * SqlEnsureDbScript to the migration builder. BuildTargetModel only describes entities, columns,
 * keys and relationships, and runs no SQL itself. Down does nothing, so reverting this migration
 * leaves the tables and their data in place. Every statement in the script uses IF NOT EXISTS, so
 * applying it to a database that already holds these tables adds nothing and keeps the existing
 * rows.
 */
using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;

namespace IDEA.TestRuns.DB.Migrations
{
    /// <summary>
    /// DbContext ties this migration to TestRunDbContext, so EF applies it only for that context.
    /// The Migration id string sets the order in which EF runs migrations, and it is the value
    /// written to the migrations history table once this migration has been applied. Changing the
    /// id makes EF treat this as a different migration that has not been applied yet.
    /// </summary>
    [DbContext(typeof(TestRunDbContext))]
    [Migration("20220329183854_FirstMigration")]
    public class FirstMigration : Migration
    {
        /// <summary>
        /// The script saves the session's unique checks, foreign key checks, SQL mode and autocommit, then
        /// restores them at the end, so the settings used while creating the tables don't linger on
        /// the connection. Each CREATE uses IF NOT EXISTS, so tables already present are left as
        /// they are. Table names carry no schema prefix, so they go into whichever database the
        /// connection currently uses, not necessarily the schema created here. The AUTO_INCREMENT
        /// values set the first id each table hands out. In step_result, deleting a test run
        /// cascades to its steps, and deleting a step cascades to its child steps through
        /// Parent_Id.
        /// </summary>
        public static readonly string SqlEnsureDbScript = @"-- MySQL Workbench Forward Engineering
                                    SET @OLD_UNIQUE_CHECKS=@@UNIQUE_CHECKS, UNIQUE_CHECKS=0;
                                    SET @OLD_FOREIGN_KEY_CHECKS=@@FOREIGN_KEY_CHECKS, FOREIGN_KEY_CHECKS=0;
                                    SET @OLD_SQL_MODE=@@SQL_MODE, SQL_MODE='ONLY_FULL_GROUP_BY,STRICT_TRANS_TABLES,NO_ZERO_IN_DATE,NO_ZERO_DATE,ERROR_FOR_DIVISION_BY_ZERO,NO_ENGINE_SUBSTITUTION';
                                    SET @OLD_AUTOCOMMIT=@@AUTOCOMMIT, AUTOCOMMIT = 0;

                                    START TRANSACTION;

                                    -- -----------------------------------------------------
                                    -- Schema test-exec-results (not test-exec-server anymore)
                                    -- -----------------------------------------------------
                                    CREATE SCHEMA IF NOT EXISTS `test-exec-results` DEFAULT CHARACTER SET latin1 COLLATE latin1_general_ci;
                                    -- -----------------------------------------------------
                                    -- Table .`tester`
                                    -- -----------------------------------------------------
                                    CREATE TABLE IF NOT EXISTS `tester` (
                                      `Id` INT(11) NOT NULL AUTO_INCREMENT,
                                      `Name` VARCHAR(100) NOT NULL,
                                      `Serial_no` VARCHAR(50) NOT NULL,
                                      `Prod_line` VARCHAR(20) NOT NULL,
                                      PRIMARY KEY (`Id`))
                                    ENGINE = InnoDB
                                    AUTO_INCREMENT = 11
                                    DEFAULT CHARACTER SET = latin1
                                    COLLATE = latin1_general_ci;


                                    -- -----------------------------------------------------
                                    -- Table `test_run`
                                    -- -----------------------------------------------------
                                    CREATE TABLE IF NOT EXISTS `test_run` (
                                      `Id` INT(11) NOT NULL AUTO_INCREMENT,
                                      `Tester_Id` INT(11) NULL DEFAULT NULL,
                                      `Script` VARCHAR(300) NOT NULL,
                                      `Test_start` DATETIME NOT NULL,
                                      `Result` TINYINT(1) NOT NULL COMMENT 'Result where True is Passed and False is Failed',
                                      `Is_scrap` TINYINT(1) NOT NULL DEFAULT '0',
                                      `Nest` TINYINT(1) NULL DEFAULT '0',
                                      `Test_end` DATETIME NULL DEFAULT NULL,
                                      `Duration` DOUBLE NULL DEFAULT NULL,
                                      `Barcode` VARCHAR(300) NULL DEFAULT NULL,
                                      `Error_text` VARCHAR(1000) NULL DEFAULT NULL,
                                      PRIMARY KEY (`Id`),
                                      INDEX `fk_test_run_machine2_idx` (`Tester_Id` ASC),
                                      CONSTRAINT `fk_test_run_machine2`
                                        FOREIGN KEY (`Tester_Id`)
                                        REFERENCES `tester` (`Id`)
                                        ON DELETE NO ACTION
                                        ON UPDATE NO ACTION)
                                    ENGINE = InnoDB
                                    AUTO_INCREMENT = 838
                                    DEFAULT CHARACTER SET = latin1
                                    COLLATE = latin1_general_ci;


                                    -- -----------------------------------------------------
                                    -- Table `step_result`
                                    -- -----------------------------------------------------
                                    CREATE TABLE IF NOT EXISTS `step_result` (
                                        `Id` INT(11) NOT NULL AUTO_INCREMENT,
                                        `Test_run_id` INT(11) NOT NULL COMMENT 'Parent test run',
                                        `Parent_Id` INT(11) NULL DEFAULT NULL,
                                        `Position` INT(11) NOT NULL,
                                        `Step` VARCHAR(200) NOT NULL,
                                        `Method` VARCHAR(300) NULL DEFAULT NULL,
                                        `Start_time` DATETIME NOT NULL,
                                        `Duration` DOUBLE NOT NULL COMMENT 'Duration in seconds',
                                        `Attempts` INT(11) NOT NULL DEFAULT '1' COMMENT 'Number of attempts used for step execution',
                                        `Result` TINYINT(1) NOT NULL COMMENT 'Step result where True is Passed and False is Failed',
                                        `Details` VARCHAR(1000) NULL DEFAULT NULL COMMENT 'Any additional details to be logged for the step run',
                                        `State` VARCHAR(45) NULL DEFAULT NULL,
                                        PRIMARY KEY (`Id`),
                                        INDEX `fk_step_result_test_run1_idx` (`Test_run_id` ASC),
                                        INDEX `fk_step_result_step_result1_idx` (`Parent_Id` ASC),
                                        CONSTRAINT `fk_step_result_test_run1`
                                        FOREIGN KEY (`Test_run_id`)
                                        REFERENCES `test_run` (`Id`)
                                        ON DELETE CASCADE
                                        ON UPDATE NO ACTION,
                                        CONSTRAINT `fk_step_result_step_result1`
                                        FOREIGN KEY (`Parent_Id`)
                                        REFERENCES `step_result` (`Id`)
                                        ON DELETE CASCADE
                                        ON UPDATE NO ACTION)
                                    ENGINE = InnoDB
                                    AUTO_INCREMENT = 74796
                                    DEFAULT CHARACTER SET = latin1
                                    COLLATE = latin1_general_ci;

                                    -- -----------------------------------------------------
                                    -- Table `user`
                                    -- -----------------------------------------------------
                                    CREATE TABLE IF NOT EXISTS `user` (
                                      `id` INT(11) NOT NULL AUTO_INCREMENT,
                                      `name` VARCHAR(300) NOT NULL,
                                      `email` VARCHAR(300) NOT NULL,
                                      `access_level` INT(1) NOT NULL,
                                      `password` VARCHAR(300) NOT NULL,
                                      PRIMARY KEY (`id`))
                                    ENGINE = InnoDB
                                    AUTO_INCREMENT = 24
                                    DEFAULT CHARACTER SET = latin1
                                    COLLATE = latin1_general_ci;

                                    COMMIT; 

                                    SET SQL_MODE=@OLD_SQL_MODE;
                                    SET FOREIGN_KEY_CHECKS=@OLD_FOREIGN_KEY_CHECKS;
                                    SET UNIQUE_CHECKS=@OLD_UNIQUE_CHECKS;
                                    SET AUTOCOMMIT=@OLD_AUTOCOMMIT;";

        /// <summary>
        /// Runs the whole script as a single SQL operation. With suppressTransaction false, EF may
        /// run it inside the transaction it opens for the migration, on top of the START
        /// TRANSACTION and COMMIT inside the script itself.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.Sql(SqlEnsureDbScript, suppressTransaction: false);
        }

        /// <summary>
        /// Left empty, so stepping back past this migration runs no SQL. The tables, their rows and
        /// their AUTO_INCREMENT counters stay as they were.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder) { }

        /// <summary>
        /// Describes the EF model as it stands after this migration, and EF uses it as this
        /// migration's target model. Nothing in this method creates or alters tables, and its
        /// settings are read by EF only, apart from the DDL in SqlEnsureDbScript.
        /// </summary>
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
            // These annotations apply to the whole model. Identifiers may be up to 128 characters,
            // the product version tag records which EF build produced the model, and
            // IdentityColumn makes database-generated identity the default way key values are
            // produced.
            modelBuilder
                .HasAnnotation("Relational:MaxIdentifierLength", 128)
                .HasAnnotation("ProductVersion", "5.0.11")
                .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

            // Entity types are named by string rather than by CLR type, so this model does not
            // depend on the entity classes and stays fixed even if those classes change.
            modelBuilder.Entity("IDEA.TestRun.DB.SStep_result", b =>
                {
                    // ValueGeneratedOnAdd means EF sends no Id on insert and reads back the value
                    // the database assigns. The Id of each of the four entities follows the same
                    // pattern.
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int")
                        .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

                    // A non-nullable int needs no IsRequired call, because it cannot hold null and
                    // so is always required.
                    b.Property<int>("Attempts")
                        .HasColumnType("int");

                    // Without IsRequired, Details may be null. IsUnicode(false) together with
                    // HasMaxLength(1000) gives a non-Unicode column whose type is spelled out as
                    // varchar(1000).
                    b.Property<string>("Details")
                        .HasMaxLength(1000)
                        .IsUnicode(false)
                        .HasColumnType("varchar(1000)");

                    // A CLR double maps to the float column type here, and the same holds for
                    // Duration on the test run.
                    b.Property<double>("Duration")
                        .HasColumnType("float");

                    // IsRequired makes Method non-nullable in the model, even though string is a
                    // reference type.
                    b.Property<string>("Method")
                        .IsRequired()
                        .HasMaxLength(300)
                        .IsUnicode(false)
                        .HasColumnType("varchar(300)");

                    // A bool property maps to a bit column; Is_scrap and Result on the test run do
                    // the same.
                    b.Property<bool>("Result")
                        .HasColumnType("bit");

                    // A DateTime with no nullable marker is required. Test_end on the test run
                    // uses DateTime? instead, so it may be null.
                    b.Property<DateTime>("Start_time")
                        .HasColumnType("datetime2");

                    b.Property<string>("State")
                        .HasMaxLength(45)
                        .IsUnicode(false)
                        .HasColumnType("varchar(45)");

                    b.Property<string>("Step")
                        .IsRequired()
                        .HasMaxLength(200)
                        .IsUnicode(false)
                        .HasColumnType("varchar(200)");

                    // This is the foreign key to the test run; the relationship itself is declared
                    // further down, in a separate Entity block.
                    b.Property<int>("Test_run_id")
                        .HasColumnType("int");

                    b.HasKey("Id");

                    // The index on the foreign key column lets the steps of one test run be looked
                    // up without scanning the whole table.
                    b.HasIndex("Test_run_id");

                    // The full string, dot included, is passed as the table name, and no schema
                    // argument is given.
                    b.ToTable("test-exec-results.step_result");
                });

            modelBuilder.Entity("IDEA.TestRun.DB.STest_run", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int")
                        .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

                    b.Property<string>("Barcode")
                        .HasMaxLength(300)
                        .IsUnicode(false)
                        .HasColumnType("varchar(300)");

                    b.Property<double>("Duration")
                        .HasColumnType("float");

                    b.Property<string>("Error_text")
                        .HasMaxLength(1000)
                        .IsUnicode(false)
                        .HasColumnType("varchar(1000)");

                    b.Property<bool>("Is_scrap")
                        .HasColumnType("bit");

                    // byte? makes Nest optional and maps it to a tinyint column.
                    b.Property<byte?>("Nest")
                        .HasColumnType("tinyint");

                    b.Property<bool>("Result")
                        .HasColumnType("bit");

                    b.Property<string>("Script")
                        .IsRequired()
                        .HasMaxLength(300)
                        .IsUnicode(false)
                        .HasColumnType("varchar(300)");

                    b.Property<DateTime?>("Test_end")
                        .HasColumnType("datetime2");

                    b.Property<DateTime>("Test_start")
                        .HasColumnType("datetime2");

                    // int? makes the tester reference nullable at the property level.
                    b.Property<int?>("Tester_Id")
                        .HasColumnType("int");

                    b.HasKey("Id");

                    b.HasIndex("Tester_Id");

                    b.ToTable("test-exec-results.test_run");
                });

            modelBuilder.Entity("IDEA.TestRun.DB.SUser", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int")
                        .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

                    // AccessLevel is a plain int, and the model sets no range on it.
                    b.Property<int>("AccessLevel")
                        .HasColumnType("int");

                    b.Property<string>("Email")
                        .IsRequired()
                        .HasMaxLength(300)
                        .IsUnicode(false)
                        .HasColumnType("varchar(300)");

                    b.Property<string>("Name")
                        .IsRequired()
                        .HasMaxLength(300)
                        .IsUnicode(false)
                        .HasColumnType("varchar(300)");

                    // Password has no HasMaxLength, which is why its column type is varchar(max)
                    // rather than a sized varchar.
                    b.Property<string>("Password")
                        .IsRequired()
                        .IsUnicode(false)
                        .HasColumnType("varchar(max)");

                    b.HasKey("Id");

                    b.ToTable("test-exec-results.user");
                });

            modelBuilder.Entity("IDEA.TestRun.DB.Tester", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int")
                        .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

                    b.Property<string>("Name")
                        .IsRequired()
                        .HasMaxLength(100)
                        .IsUnicode(false)
                        .HasColumnType("varchar(100)");

                    // HasColumnName maps the ProductionLine property to the Prod_line column, so
                    // code uses the longer name while the table keeps the short one. There is no
                    // IsUnicode(false) here, so the column type is nvarchar.
                    b.Property<string>("ProductionLine")
                        .IsRequired()
                        .HasMaxLength(20)
                        .HasColumnType("nvarchar(20)")
                        .HasColumnName("Prod_line");

                    // This follows the same pattern as ProductionLine: the SerialNumber property
                    // is stored in the Serial_no column.
                    b.Property<string>("SerialNumber")
                        .IsRequired()
                        .HasMaxLength(50)
                        .HasColumnType("nvarchar(50)")
                        .HasColumnName("Serial_no");

                    b.HasKey("Id");

                    b.ToTable("test-exec-results.tester");
                });

            // Relationships are configured only after all four entity types, so both ends of each
            // relationship already exist in the model when it is declared.
            modelBuilder.Entity("IDEA.TestRun.DB.SStep_result", b =>
                {
                    // Each step result belongs to exactly one test run through Test_run_id, and a
                    // test run lists its steps in SStepResults. DeleteBehavior.NoAction means EF
                    // does not itself delete tracked steps or set them to null when their test run
                    // is deleted. IsRequired makes a test run mandatory for every step.
                    b.HasOne("IDEA.TestRun.DB.STest_run", "TestRun")
                        .WithMany("SStepResults")
                        .HasForeignKey("Test_run_id")
                        .OnDelete(DeleteBehavior.NoAction)
                        .IsRequired();

                    // Names TestRun as the navigation on the step side, so EF can load the parent
                    // run through it.
                    b.Navigation("TestRun");
                });

            modelBuilder.Entity("IDEA.TestRun.DB.STest_run", b =>
                {
                    // Each test run refers to one tester through Tester_Id, and a tester lists its
                    // runs in STestRuns. The delete behaviour is the same NoAction used for step
                    // results.
                    b.HasOne("IDEA.TestRun.DB.Tester", "Tester")
                        .WithMany("STestRuns")
                        .HasForeignKey("Tester_Id")
                        .OnDelete(DeleteBehavior.NoAction)
                        .IsRequired();

                    b.Navigation("Tester");
                });

            // The inverse navigations sit in their own blocks, so each principal's collection of
            // dependents is registered on its side.
            modelBuilder.Entity("IDEA.TestRun.DB.STest_run", b =>
                {
                    b.Navigation("SStepResults");
                });

            modelBuilder.Entity("IDEA.TestRun.DB.Tester", b =>
                {
                    b.Navigation("STestRuns");
                });
        }
    }
}
