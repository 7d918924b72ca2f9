#nullable disable

using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace IDEA.TestRuns.DB.Migrations
{
    /// <summary>
    /// Brings the tables to the model that the snapshot of MovingScriptDataToASeparateTable already
    /// describes, so this migration carries no snapshot of its own: the scrap table, the fail type
    /// and condition columns of step_result, and the user columns as ServerUser maps them.
    /// </summary>
    [DbContext(typeof(TestRunDbContext))]
    [Migration("20220519090000_AddedScrapTableStepConditionsAndUserColumns")]
    public class AddedScrapTableStepConditionsAndUserColumns : Migration
    {
        /// <summary>
        /// Fail_type stays NULL for steps that did not fail; the two conditions default to 0 for
        /// the steps stored before them. The user table loses the email column that nothing maps,
        /// and its name becomes unique.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.Sql(@"CREATE TABLE IF NOT EXISTS `scrap` (
                                     `Id` INT(11) NOT NULL AUTO_INCREMENT,
                                     `Start_time` DATETIME NOT NULL,
                                     `Barcode` TEXT NOT NULL,
                                     PRIMARY KEY (`Id`))
                                   ENGINE = InnoDB
                                   DEFAULT CHARACTER SET = latin1
                                   COLLATE = latin1_general_ci;

                                   ALTER TABLE `step_result`
                                   ADD COLUMN `Fail_type` TINYINT UNSIGNED NULL DEFAULT NULL AFTER `Result`,
                                   ADD COLUMN `Timeout_condition` TINYINT UNSIGNED NOT NULL DEFAULT 0 AFTER `State`,
                                   ADD COLUMN `Max_attempts_condition` TINYINT UNSIGNED NOT NULL DEFAULT 0 AFTER `Timeout_condition`;

                                   ALTER TABLE `user`
                                   DROP COLUMN `email`,
                                   CHANGE COLUMN `access_level` `AccessLevel` INT(11) NOT NULL,
                                   MODIFY COLUMN `name` VARCHAR(64) NOT NULL,
                                   MODIFY COLUMN `password` TEXT NOT NULL,
                                   ADD UNIQUE INDEX `IX_user_Name` (`name` ASC);");
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
        }
    }
}
