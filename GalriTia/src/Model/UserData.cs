/*
 * Holds a user name, password and two flags named for suppressing the welcome and EULA screens.
 */
namespace GalriTia.Model
{
    public class UserData
    {
        public string UserName { get; set; }

        public string Password { get; set; }

        public bool SuppressWelcomeScreen { get; set; }

        public bool SuppressEulaScreen { get; set; }
    }
}
