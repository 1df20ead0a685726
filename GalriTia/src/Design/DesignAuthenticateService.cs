using System;
using GalriTia.Model;

namespace GalriTia.Design
{
    /// <summary>
    /// Design-time sign-in: every user gets the same session key.
    /// </summary>
    public class DesignAuthenticateService : IAuthenticateService
    {
        public void GetAuthenticateData(string userName, string password, Action<AuthenticateData, string, string> callback)
        {
            callback(new AuthenticateData { Key = "design-key" }, string.Empty, string.Empty);
        }

        public void Logout(string key)
        {
        }
    }
}
