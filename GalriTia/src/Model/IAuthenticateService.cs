using System;

namespace GalriTia.Model
{
    /// <summary>
    /// Signs the user in and out of the hosted-data service.
    /// </summary>
    public interface IAuthenticateService
    {
        /// <summary>
        /// The callback gets the session data, or null when the sign-in failed, with the error
        /// code and the message for the user.
        /// </summary>
        void GetAuthenticateData(string userName, string password, Action<AuthenticateData, string, string> callback);

        /// <summary>
        /// Ends the session of the given key and returns when the service has answered.
        /// </summary>
        void Logout(string key);
    }
}
