namespace IDEA.Databases.Models
{
    /// <summary>
    /// How a new entry is created: by default it is added to the database context.
    /// </summary>
    public class DbAddConditions
    {
        public bool AddToDbContext { get; set; } = true;

        public static DbAddConditions DefaultConditions => new DbAddConditions();
    }
}
