// ReSharper disable CheckNamespace


namespace GalriTia.Web.Messages
{
    public class GetTokenResponse : WebResponse
    {
        /// <summary>
        /// The token arrives as data.key; the other services send it back as key.
        /// </summary>
        public AuthenticateData data { get; set; }
    }
}
