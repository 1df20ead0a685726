using System;
using System.Threading.Tasks;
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

    /// <summary>
    /// Starts a call that answers through a callback or an event, which may come from another
    /// thread, and waits for its answer.
    /// </summary>
    public static T Await<T>(Action<TaskCompletionSource<T>> start)
    {
        var answer = new TaskCompletionSource<T>();
        start(answer);
        Assert.True(answer.Task.Wait(TimeSpan.FromSeconds(30)), "no answer within 30 seconds");
        return answer.Task.Result;
    }
}
