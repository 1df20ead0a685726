namespace GalriTia.Model
{
    /// <summary>
    /// Keeps the user's sign-in details and screen choices between sessions.
    /// </summary>
    public interface IUserDataService
    {
        UserData Read();

        void Write(UserData userData);
    }
}
