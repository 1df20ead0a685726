/*
 * Builds and runs one HTTP server process for every test in the HostedDataServer collection, then
 * stops it and removes its working folder when the collection ends. The constructor builds the
 * server project into a fresh temp folder, picks a free loopback port, launches the built server
 * and polls its index page until it answers. Tests read WorkDir to put their own files beside the
 * server's uploads folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Threading;
using Xunit;

/// <summary>
/// Ties the collection name used by [Collection] to this fixture, so xUnit creates it once and
/// shares it across those test classes.
/// </summary>
[CollectionDefinition("HostedDataServer")]
public class HostedDataServerCollection : ICollectionFixture<HostedDataServerFixture>
{
}

/// <summary>
/// Builds and starts the stand-in hosted-data server (stubs/HostedDataServer) on a free loopback
/// port, points the add-in's web services at it through JALLENEX_SITE, and registers the logger
/// that the web replies resolve through the service locator.
/// </summary>
public class HostedDataServerFixture : IDisposable
{
    private readonly Process server;

    public HostedDataServerFixture()
    {
        TestServices.Register();

        // The project is searched for upward from the test binaries first, then upward from this
        // source file's folder as recorded at compile time.
        var project = FindProject(AppDomain.CurrentDomain.BaseDirectory) ?? FindProject(SourceDir());
        WorkDir = Path.Combine(Path.GetTempPath(), "HostedDataTests", Guid.NewGuid().ToString("N"));
        var output = Path.Combine(WorkDir, "server");
        // Node reuse and the shared compiler are turned off so the build leaves no background
        // dotnet processes behind after it exits.
        var build = Run("dotnet", "build \"" + project + "\" -o \"" + output + "\" -nodeReuse:false -p:UseSharedCompilation=false -v:q");
        build.WaitForExit();
        if (build.ExitCode != 0) throw new InvalidOperationException("The hosted-data server did not build");

        // Binding to port 0 makes the OS pick a free port. The listener is stopped at once so the
        // server can bind that port.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var url = "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        server = Run("dotnet", "\"" + Path.Combine(output, "HostedDataServer.dll") + "\" --urls " + url
            + " --Uploads \"" + Path.Combine(WorkDir, "uploads") + "\" --Logging:LogLevel:Default=Warning");
        // The add-in's web services are pointed at the server through this variable, so it is set
        // before any test builds a service.
        Environment.SetEnvironmentVariable("JALLENEX_SITE", url + "/chs/v1");

        // Polls every half second. The exception filter lets the WebException escape once 120
        // retries have passed (about a minute) or the server process has exited, so a server that
        // died fails the fixture instead of hanging it.
        for (var tries = 0; ; tries++)
        {
            try
            {
                using (new WebClient().OpenRead(url + "/chs/v1/index.php")) break;
            }
            catch (WebException) when (tries < 120 && !server.HasExited)
            {
                Thread.Sleep(500);
            }
        }
    }

    public string WorkDir { get; }

    public void Dispose()
    {
        // The process is killed only while it is still running, and WaitForExit makes sure it has
        // ended before its folder is deleted.
        if (!server.HasExited) server.Kill();
        server.WaitForExit();
        // An IOException during deletion is ignored, so cleanup never fails the run.
        try { Directory.Delete(WorkDir, true); } catch (IOException) { }
    }

    private static Process Run(string file, string arguments) =>
        Process.Start(new ProcessStartInfo(file, arguments) { UseShellExecute = false });

    /// <summary>
    /// Walks from dir up to the file-system root and returns the first stubs/HostedDataServer
    /// project found, or null.
    /// </summary>
    private static string FindProject(string dir)
    {
        for (; dir != null; dir = Path.GetDirectoryName(dir))
        {
            var project = Path.Combine(dir, "stubs", "HostedDataServer", "HostedDataServer.csproj");
            if (File.Exists(project)) return project;
        }
        return null;
    }

    /// <summary>
    /// CallerFilePath fills path with this source file's compile-time path when the caller passes
    /// nothing.
    /// </summary>
    private static string SourceDir([CallerFilePath] string path = "") => Path.GetDirectoryName(path);
}
