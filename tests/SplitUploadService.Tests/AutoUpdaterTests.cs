/*
 * Tests AutoUpdater with a stub Updater.exe copied from the repository into a temporary working
 * directory. The first test compares the check's answer and the Updater.log text left by the
 * update with the expected target, host and mode. The second expects CheckUpdate to name the
 * reason in an error box, first with no Updater.exe and then with update.bat unwritable.
 */
using System.IO;
using System.Threading;
using TestUpdater;
using Xunit;

namespace SplitUploadService.Tests
{
    public class AutoUpdaterTests
    {
        static void CopyUpdater(string dir) =>
            File.Copy(Path.Combine(TempWorkDir.Repo(), "stubs", "updater", "Updater.exe"), Path.Combine(dir, "Updater.exe"));

        [Fact]
        public void CheckAndUpdateRunUpdaterWithTheirArguments()
        {
            using (var dir = new TempWorkDir())
            {
                CopyUpdater(dir.Path);
                // With a file of the target's exe name present, the answer is expected to say
                // installed=yes.
                File.WriteAllText(Path.Combine(dir.Path, "SplitUploadService.exe"), "");
                var updater = new AutoUpdater();

                var answer = updater.CheckNewUpdateAsync("SplitUploadService", "http://127.0.0.1:5080").Result;
                Assert.Equal("target=SplitUploadService;host=http://127.0.0.1:5080;installed=yes", answer.Trim());

                updater.UpdateNowAsync("SplitUploadService", "http://127.0.0.1:5080").Wait();
                var log = Path.Combine(dir.Path, "Updater.log");
                // The log can appear after the returned task ends, so it is polled up to 50 times
                // at 100 ms, about five seconds, before being read.
                for (var i = 0; i < 50 && !File.Exists(log); i++) Thread.Sleep(100);
                Assert.Equal("update target=SplitUploadService;host=http://127.0.0.1:5080;mode=auto;requires=none", File.ReadAllText(log).Trim());
            }
        }

        [Fact]
        public void CheckUpdateShowsWhyItCannotUpdate()
        {
            using (var dir = new TempWorkDir())
            using (var boxes = new ModalBoxes())
            {
                new AutoUpdater().CheckUpdate("SplitUploadService", "http://127.0.0.1:5080", "auto");
                Assert.Equal(new[] { "Error: 'Updater.exe' not found." }, boxes.Shown);

                // the update's batch file can't be written
                CopyUpdater(dir.Path);
                // A directory named update.bat makes writing that file fail, giving the second
                // error.
                Directory.CreateDirectory(Path.Combine(dir.Path, "update.bat"));
                new AutoUpdater().CheckUpdate("SplitUploadService", "http://127.0.0.1:5080", "auto");
                // This error box arrives through the UI loop, so the test waits for the second
                // entry before asserting on it.
                Wait.OnUi(() => boxes.Shown.Count == 2, 10);
                Assert.Equal(2, boxes.Shown.Count);
                Assert.StartsWith("Error: ", boxes.Shown[1]);
            }
        }
    }
}
