using GalriTia.Model;

namespace GalriTia.Design
{
    /// <summary>
    /// Design-time user data: a remembered user name, and nothing is stored.
    /// </summary>
    public class DesignUserDataService : IUserDataService
    {
        public UserData Read()
        {
            return new UserData { UserName = "designer@example.com" };
        }

        public void Write(UserData userData)
        {
        }
    }
}
