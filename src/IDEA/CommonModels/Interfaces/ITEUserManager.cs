using System.Collections.Generic;

namespace IDEA.CommonModels.Interfaces
{
    /// <summary>
    /// Keeps the users of the test executor. Changes are stored by SaveContextChanges.
    /// </summary>
    public interface ITEUserManager
    {
        void CreateIUser(ITEUser newUser);

        void RemoveIUser(int userId);

        List<ITEUser> GetUsers();

        void UpdateUserData(ITEUser newData);

        void SaveContextChanges();
    }
}
