/*
 * Reports the running program's install folder and informational version, both read from the
 * executing assembly, and a fixed subfolder of the roaming application-data folder, which it
 * creates when absent.
 */
using System.IO;
using System.Linq;
using System.Reflection;
namespace Utilities
{
    public class ApplicationInfo : IApplicationInfo
    {
        public string GetInstallationPath()
        {
            return Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
        }

        public string GetJallenexAppDataPath()
        {
            var appDataPath = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData), "Jallenex");

            if (!Directory.Exists(appDataPath))
            {
                Directory.CreateDirectory(appDataPath);
            }

            return appDataPath;
        }

        public string GetCurrentProductVersion()
        {
            // First() throws if the assembly carries no informational version attribute.
            return ((AssemblyInformationalVersionAttribute)Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyInformationalVersionAttribute), false).First()).InformationalVersion;
        }
    }
}
