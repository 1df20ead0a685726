/*
 * Holds the key AuthenticateService copies from a successful token reply.
 */
namespace GalriTia.Model
{
    public class AuthenticateData
    {
        public string Key { get; set; }
    }
}
