/*
 * Contract for the installation path, per-user data path and product version lookups.
 */
namespace Utilities
{
    public interface IApplicationInfo
    {
        string GetInstallationPath();

        string GetJallenexAppDataPath();

        string GetCurrentProductVersion();
    }
}
