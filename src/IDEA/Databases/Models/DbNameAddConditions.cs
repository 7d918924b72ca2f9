namespace IDEA.Databases.Models
{
    /// <summary>
    /// Conditions for a new named entry: by default its name is also made unique.
    /// </summary>
    public class DbNameAddConditions : DbAddConditions
    {
        public bool ValidateName { get; set; } = true;

        public static new DbNameAddConditions DefaultConditions => new DbNameAddConditions();
    }
}
