// ReSharper disable CheckNamespace


namespace GalriTia.Web.Messages
{
    /// <summary>
    /// The logout reply has no payload beyond the common response fields.
    /// </summary>
    public class LogoutResponse : WebResponse
    {
    }
}
