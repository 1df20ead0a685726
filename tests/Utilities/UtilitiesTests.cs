/*
 * Tests for the Utilities helpers: the log file that Logger writes through NLog,
 * DirectoryManager's cleanup and temp folders, and how FileManager splits a package file name. The
 * logger test and the DirectoryManager test act on the user's real app-data and temp locations.
 */
using System;
using System.IO;
using System.Linq;
using Utilities;
using Xunit;

public class UtilitiesTests
{
    [Fact]
    public void LoggerWritesEveryLevelAndExceptionsToTheUserLog()
    {
        var logFile = Path.Combine(new ApplicationInfo().GetJallenexAppDataPath(), "UploaderLog.txt");
        // Deleting the log first means every line read afterward came from this test.
        if (File.Exists(logFile)) File.Delete(logFile);

        ILogger logger = new Logger();
        logger.Trace("t {0}", 1);
        logger.Debug("d");
        logger.Info("i");
        logger.Warn("w");
        logger.Error("e", new InvalidOperationException("broken"));
        logger.Fatal("f");
        // Flush makes NLog write any buffered entries before the file is read.
        NLog.LogManager.Flush();

        string[] lines;
        // FileShare.ReadWrite lets the file open while the logger may still hold it open for
        // writing.
        using (var reader = new StreamReader(new FileStream(logFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
        {
            lines = reader.ReadToEnd().Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries).Select(l => l.TrimEnd('\r')).ToArray();
        }
        var levels = new[] { "TRACE", "DEBUG", "INFO", "WARN", "ERROR", "FATAL" };
        // Lines starting with [ are entries. Exception text follows the ERROR entry on separate
        // lines, the message first and then the type name.
        var entries = lines.Where(l => l.StartsWith("[")).ToArray();
        Assert.Equal(levels, entries.Select(l => l.Substring(1, l.IndexOf(']') - 1)));
        // The timestamp must have four fractional-second digits.
        Assert.Matches(@"^\[TRACE\] \[\d{4}-\d\d-\d\d \d\d:\d\d:\d\d\.\d{4}\] t 1$", entries[0]);
        var error = Array.FindIndex(lines, l => l.StartsWith("[ERROR]"));
        Assert.Equal("broken", lines[error + 1]);
        Assert.Equal("System.InvalidOperationException", lines[error + 2]);
    }

    [Fact]
    public void DirectoryManagerWipesItsRootAndHandsOutNewTempFolders()
    {
        // The first manager leaves a temp folder behind. Creating the second wipes the shared
        // root, so that folder is gone while the log folder exists again.
        var first = new DirectoryManager();
        var leftOver = first.GetTempDir();
        var root = Path.GetDirectoryName(leftOver);

        var second = new DirectoryManager();
        Assert.False(Directory.Exists(leftOver));
        Assert.True(Directory.Exists(second.LogDir));

        var temp = second.GetTempDir();
        Assert.True(Directory.Exists(temp));
        Assert.Equal(root, Path.GetDirectoryName(temp));
        // Each GetTempDir call returns a new folder under the same root.
        Assert.NotEqual(temp, second.GetTempDir());
    }

    [Theory]
    [InlineData(@"C:\pkg\sub\a.mpk", @"C:\pkg\sub\", "a.mpk")]
    [InlineData("a.mpk", "", "a.mpk")]
    public void FileManagerSplitsAtTheLastBackslash(string name, string path, string file)
    {
        // The split keeps the last backslash at the end of the path. With no backslash, the path
        // is empty and the whole name is the file.
        var manager = new FileManager { MPKFileName = name };
        Assert.Equal(path, manager.MPKPath);
        Assert.Equal(file, manager.MPKFile);
    }
}
