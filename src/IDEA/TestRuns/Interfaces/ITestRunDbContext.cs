/*
 * Marks the test-run context as an IDbContextBase without adding members.
 */
using IDEA.Databases.Interfaces;

namespace IDEA.TestRuns.Interfaces
{
    public interface ITestRunDbContext : IDbContextBase
    {
    }
}
