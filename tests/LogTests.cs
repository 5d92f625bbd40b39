/*
 * Tests the static Log through its public members, with a fresh temporary folder for each test.
 * Each test gets its state from the constructor, which enables logging, fetches the shared
 * instance for the test path and resets HasErrors. Dispose deletes the folder afterwards.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace MLOG.Tests
{
    // Log's state is static, so every test stays in this one class and xunit runs them one after
    // another; each test gets a new folder of its own, since Clear empties the whole folder.
    public class LogTests : IDisposable
    {
        /// <summary>
        /// The prefix NewLine is expected to write before each message: a four-digit year, then
        /// two-digit month, day, hour, minute and second, then a semicolon and a space.
        /// </summary>
        private const string Stamp = @"\d{4}-\d\d-\d\dT\d\d:\d\d:\d\d; ";
        private readonly string dir = Path.Combine(Path.GetTempPath(), "mlog-" + Guid.NewGuid());
        private readonly string path;
        private readonly Log log;

        public LogTests()
        {
            path = Path.Combine(dir, "test.log");
            Log.LogEnabled = true;
            log = Log.getInstance(path);
            // The instance is shared, so a flag set by an earlier test would otherwise carry over.
            log.HasErrors = false;
        }

        public void Dispose()
        {
            if (Directory.Exists(dir))
                Directory.Delete(dir, true);
        }

        [Fact]
        public void GetInstanceCreatesTheFolderAndReturnsTheSharedLog()
        {
            // The test only names dir and never creates it, so getInstance is expected to create
            // it.
            Assert.True(Directory.Exists(dir));
            Assert.Same(log, Log.getInstance(path));
        }

        [Fact]
        public void NewLineAppendsATimestampedLineAndFlagsErrors()
        {
            log.NewLine("first");
            Assert.False(log.HasErrors);
            log.NewLine("second", true);

            // Lines must end in \r\n, and the folder is new, so the file holds only these two
            // lines.
            Assert.Matches($"^{Stamp}first\r\n{Stamp}second\r\n$", File.ReadAllText(path));
            Assert.True(log.HasErrors);
        }

        [Fact]
        public void UpdateLineReplacesTheLastLine()
        {
            log.NewLine("kept");
            log.NewLine("replaced");
            // The true argument is expected to set HasErrors here, just as it does in NewLine.
            log.UpdateLine("updated", true);

            string[] lines = File.ReadAllLines(path);
            Assert.Equal(2, lines.Length);
            Assert.EndsWith("; kept", lines[0]);
            Assert.Matches($"^{Stamp}updated$", lines[1]);
            Assert.True(log.HasErrors);
        }

        [Fact]
        public void GetLogReturnsTheFileText()
        {
            File.WriteAllText(path, "some text\n");
            Assert.Equal("some text\n", log.GetLog());
        }

        [Fact]
        public void ClearDeletesEveryFileInTheFolder()
        {
            log.NewLine("line");
            File.WriteAllText(Path.Combine(dir, "other.txt"), "x");
            log.Clear();
            Assert.Empty(Directory.GetFiles(dir));
        }

        [Fact]
        public void RotateBackupCopiesTheFileToBak1()
        {
            File.WriteAllText(path, "content");
            log.RotateBackup(path);
            Assert.Equal("content", File.ReadAllText(Path.Combine(dir, "test.bak1")));
            Assert.Equal("content", File.ReadAllText(path));
        }

        [Fact]
        public void NothingIsWrittenWhileLogIsDisabled()
        {
            Log.LogEnabled = false;
            log.NewLine("new", true);
            // The file is written after the disabled NewLine, so the final check shows that
            // UpdateLine also left it alone.
            File.WriteAllText(path, "old\n");
            log.UpdateLine("update", true);

            Assert.Equal("old\n", File.ReadAllText(path));
            Assert.False(log.HasErrors);
        }

        [Fact]
        public void UpdateLineOnAnEmptyOrMissingFileWritesNothing()
        {
            // Nothing has created the file yet, so this call must not create one.
            log.UpdateLine("missing");
            Assert.False(File.Exists(path));
            File.WriteAllText(path, "");
            log.UpdateLine("empty");
            Assert.Equal("", File.ReadAllText(path));
        }

        [Fact]
        public void FiveRotationsKeepTheThreeNewestBackups()
        {
            for (int i = 1; i <= 5; i++)
            {
                File.WriteAllText(path, $"version {i}");
                log.RotateBackup(path);
            }

            // After five rounds bak1 should hold version 5, bak2 version 4 and bak3 version 3,
            // which the 6 - bak check below follows. Older copies are pushed down and the oldest
            // is dropped.
            Assert.Equal(new[] { "test.bak1", "test.bak2", "test.bak3", "test.log" },
                Array.ConvertAll(Directory.GetFiles(dir), Path.GetFileName).OrderBy(name => name));
            for (int bak = 1; bak <= 3; bak++)
                Assert.Equal($"version {6 - bak}", File.ReadAllText(Path.Combine(dir, $"test.bak{bak}")));
        }

        [Fact]
        public void ABareFileNameUsesTheCurrentFolder()
        {
            string cwd = Directory.GetCurrentDirectory();
            // This changes the working folder for the whole process, so it is restored in finally.
            Directory.SetCurrentDirectory(dir);
            try
            {
                Log.getInstance("bare.log").NewLine("line");
                // getInstance retargets the shared instance, so log now points at bare.log, and
                // Clear empties dir.
                log.RotateBackup("bare.log");
                Assert.True(File.Exists(Path.Combine(dir, "bare.bak1")));
                log.Clear();
                Assert.Empty(Directory.GetFiles(dir));
            }
            finally
            {
                Directory.SetCurrentDirectory(cwd);
            }
        }

        [Fact]
        public void GetInstanceRepointsEarlierReferences()
        {
            string otherPath = Path.Combine(dir, "other", "other.log");
            // The log field still refers to the same instance, so it now writes to otherPath, and
            // the nested folder is expected to be created.
            Log.getInstance(otherPath);
            log.NewLine("moved");

            Assert.False(File.Exists(path));
            Assert.EndsWith("; moved\r\n", File.ReadAllText(otherPath));
        }
    }
}
