/*
 * Describes a user by settable Id, name, access level and password.
 */
namespace IDEA.CommonModels.Interfaces
{
    public interface ITEUser
    {
        int Id { get; set; }

        string Name { get; }

        WorkerUserLevel AccessLevel { get; }

        string Password { get; }
    }
}
