/*
 * Drives the unpack-and-install path of the shared UpdaterSystem.UpdateFileSystem against a
 * throwaway install folder. The constructor subscribes this test's handlers and Dispose removes
 * them. Without that, the static UpdateFiler would keep earlier tests' handlers, and their
 * SetResult on already finished tasks could throw. Progress is recorded as text so that the whole
 * order of events can be checked in one assertion.
 */
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Xunit;

namespace Galdebex.AutoUpdater.Tests
{
    public class InstallTests : UpdaterTest
    {
        readonly List<string> progress = new List<string>();
        readonly TaskCompletionSource<bool> completed = new TaskCompletionSource<bool>();
        readonly TaskCompletionSource<string> error = new TaskCompletionSource<string>();

        public InstallTests()
        {
            UpdaterSystem.UpdateFileSystem.FileUpdated += OnFileUpdated;
            UpdaterSystem.UpdateFileSystem.UpdateCompleted += OnUpdateCompleted;
            UpdaterSystem.UpdateFileSystem.AutoUpdateError += OnAutoUpdateError;
        }

        void OnFileUpdated(object sender, FileUpdatedEventArgs e)
        {
            // Count events leave ProgressDescription null and are written as "done/total", so the
            // second of two files gives "2/2". The final cleanup event carries only a description.
            progress.Add(e.ProgressDescription ?? e.UpdatedFileCount + "/" + e.Tatol);
        }

        void OnUpdateCompleted(object sender, UpdateCompletedEventArgs e)
        {
            completed.SetResult(e.Succeed);
        }

        void OnAutoUpdateError(object sender, AutoUpdateErrorEventArgs e)
        {
            error.SetResult(e.ErrorMsg);
        }

        void Release()
        {
            // Only the version from the feed matters here. LocalDownloadedFilePath is set to the
            // zip as if the download had already finished.
            UpdatePackage package = WriteFeed("2.0.0.0");
            package.LocalDownloadedFilePath = MakeZip();
            UpdaterSystem.UpdateFileSystem.ReleaseZipToUpdateDir(package);
        }

        [Fact]
        public void ReleasedPackageIsInstalled()
        {
            File.WriteAllText(Path.Combine(InstallDir, "a.txt"), "old a");
            // Left from an earlier package: unpacking empties the update folder first.
            Directory.CreateDirectory(UpdateDir);
            File.WriteAllText(Path.Combine(UpdateDir, "stale.txt"), "stale");
            // ReleaseZipToUpdateDir runs synchronously, so UpdatePackage.xml is saved before
            // GetDownloadedUpdates reads it.
            Release();
            Assert.Equal("2.0.0.0", UpdaterSystem.GetDownloadedUpdates().Version);

            UpdaterSystem.UpdateFileSystem.Update();

            Assert.True(Await(completed.Task));
            // The total is 2, for a.txt and sub/b.txt. stale.txt was deleted when unpacking
            // emptied the folder, and UpdatePackage.xml is left out of the copy.
            Assert.Equal(new[] { "1/2", "2/2", "临时文件已清理" }, progress);
            Assert.Equal("new a", File.ReadAllText(Path.Combine(InstallDir, "a.txt")));
            Assert.Equal("new b", File.ReadAllText(Path.Combine(InstallDir, "sub", "b.txt")));
            Assert.Equal("2.0.0.0", File.ReadAllText(Path.Combine(InstallDir, "version.txt")));
            Assert.False(Directory.Exists(UpdateDir));
            Assert.Null(UpdaterSystem.GetDownloadedUpdates());
        }

        [Fact]
        public void FailedCopyKeepsTheUpdateForARetry()
        {
            // A folder named a.txt makes File.Copy fail. Update therefore stops before writing
            // version.txt or deleting the update folder.
            Directory.CreateDirectory(Path.Combine(InstallDir, "a.txt"));
            Release();

            UpdaterSystem.UpdateFileSystem.Update();

            // UpdateCompleted still fires after the error, with Succeed false.
            Assert.False(Await(completed.Task));
            Assert.NotEmpty(Await(error.Task));
            Assert.True(UpdaterSystem.UpdateFileSystem.UpdateExists);
        }

        public override void Dispose()
        {
            UpdaterSystem.UpdateFileSystem.FileUpdated -= OnFileUpdated;
            UpdaterSystem.UpdateFileSystem.UpdateCompleted -= OnUpdateCompleted;
            UpdaterSystem.UpdateFileSystem.AutoUpdateError -= OnAutoUpdateError;
            base.Dispose();
        }
    }
}
