using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Design;
using MySql.Data.MySqlClient;
using System;


namespace IDEA.TestRuns.DB.Services
{
    /// <summary>
    ///  NOTE: This adapted version of the factory class is used ONLY during Design Time, e.g. while running 'dotnet ef migrations' on the command prompt.
    ///  At the Execution Server Startup, this is not required (indeed, will cause a failure), and connstr IS (and MUST be) read from the app support config file.
    /// </summary>
    class DesignTimeTestExecServerDbContext : IDesignTimeDbContextFactory<TestRunDbContext>
    {
        /// <summary>
        /// The connection string comes only from the first command-line argument. Any further
        /// arguments are ignored, and with none at all the method throws before a context is built.
        /// </summary>
        public TestRunDbContext CreateDbContext(string[] args)
        {
            Console.WriteLine(@"Creating Design Time DB Context, connection string must be passed using Args, e.g. -Args ""{@Conn}"".");

            if (args == null || args.Length == 0)
            {
                throw new ArgumentNullException(nameof(args));
            }

            string connectionString = args[0];

            // The connection string is written to the console without its password.
            Console.WriteLine("Connection string is " + new MySqlConnectionStringBuilder(connectionString) { Password = null }.ConnectionString);

            DbContextOptionsBuilder<TestRunDbContext> optionsBuilder = new DbContextOptionsBuilder<TestRunDbContext>();

            // Uses the MySQL provider, so the migration SQL below runs against MySQL.
            optionsBuilder.UseMySQL(connectionString);

            return new TestRunDbContext(optionsBuilder.Options);  // THIS Constructor initializes the DB Context Layer with the DbContextOptions again.
        }
    }
}
