/*
 * Plain holder for one Message string, with no behavior.
 */
namespace GalriTia.Model
{
    public class LogoutData
    {
        public string Message { get; set; }
    }
}
