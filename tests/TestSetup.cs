using CommonServiceLocator;
using GalaSoft.MvvmLight.Ioc;
using GalriTia.Design;
using Utilities;
using Xunit;

// DirectoryManager wipes one shared temp root whenever it is created, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Points the service locator at SimpleIoc with a logger and the working folders, as ViewModelLocator
/// does for the add-in; the step classes and web replies resolve them through it.
/// </summary>
public static class TestServices
{
    public static void Register()
    {
        ServiceLocator.SetLocatorProvider(() => SimpleIoc.Default);
        if (!SimpleIoc.Default.IsRegistered<ILogger>()) SimpleIoc.Default.Register<ILogger, DesignLogger>();
        if (!SimpleIoc.Default.IsRegistered<DirectoryManager>()) SimpleIoc.Default.Register<DirectoryManager>();
    }
}
