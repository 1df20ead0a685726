// ReSharper disable CheckNamespace


namespace GalriTia.Web.Messages
{
    /// <summary>
    /// Holds the session key returned by getToken. It is passed as the key parameter on later
    /// calls.
    /// </summary>
    public class AuthenticateData
    {
        public string key { get; set; }
    }
}
