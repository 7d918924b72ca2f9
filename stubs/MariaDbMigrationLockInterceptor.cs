// Stand-in glue for MariaDB, which here takes the place of a MySQL server; it is not part of the
// project's own code. MySql.EntityFrameworkCore takes its migration lock with
// GET_LOCK('__EFMigrationsLock',-1) and reads the answer as a BIGINT. MySQL waits forever on a
// negative timeout; MariaDB answers NULL at once, and with a positive timeout it answers an INT.
// This interceptor rewrites that one statement so MariaDB answers as MySQL would.
using System.Data.Common;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore.Diagnostics;

namespace Stubs
{
    public class MariaDbMigrationLockInterceptor : DbCommandInterceptor
    {
        private const string MySqlLockStatement = "SELECT GET_LOCK('__EFMigrationsLock',-1);";

        // A year in seconds: as long as MySQL's endless wait for any migration run. LEAST with the
        // BIGINT maximum keeps the answer as it is and makes MariaDB send it as a BIGINT, which a
        // CAST to SIGNED does not do for so short a value.
        private const string MariaDbLockStatement = "SELECT LEAST(GET_LOCK('__EFMigrationsLock', 31536000), 9223372036854775807);";

        public static readonly MariaDbMigrationLockInterceptor Instance = new MariaDbMigrationLockInterceptor();

        public override InterceptionResult<object> ScalarExecuting(DbCommand command, CommandEventData eventData, InterceptionResult<object> result)
        {
            RewriteLockStatement(command);
            return result;
        }

        public override ValueTask<InterceptionResult<object>> ScalarExecutingAsync(DbCommand command, CommandEventData eventData,
            InterceptionResult<object> result, CancellationToken cancellationToken = default)
        {
            RewriteLockStatement(command);
            return ValueTask.FromResult(result);
        }

        private static void RewriteLockStatement(DbCommand command)
        {
            if (command.CommandText.Trim() == MySqlLockStatement)
            {
                command.CommandText = MariaDbLockStatement;
            }
        }
    }
}
