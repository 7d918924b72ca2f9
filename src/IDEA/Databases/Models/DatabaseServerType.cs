/*
 * Names the database server kinds; MySql is the only member.
 */
namespace IDEA.Databases.Models
{
    public enum DatabaseServerType
    {
        MySql
    }
}
