/*
 * Runs Downloader against files in the test's own server folder. The first test checks that a feed
 * naming its package relatively leads to server/package.zip, that the bytes arrive unchanged and
 * that progress reaches 100. The second checks that a bad address and a null package both come
 * back as DownloadError and not as a thrown exception.
 */
using System.IO;
using System.Threading.Tasks;
using Xunit;

namespace Galdebex.AutoUpdater.Tests
{
    public class DownloadTests : UpdaterTest
    {
        [Fact]
        public void DownloadsThePackageTheFeedNamesRelatively()
        {
            string zip = MakeZip();
            WriteFeed("2.0.0.0");
            Downloader downloader = new Downloader();
            // Without a synchronization context the events arrive on pool threads, in any order.
            TaskCompletionSource<bool> full = new TaskCompletionSource<bool>();
            TaskCompletionSource<string> completed = new TaskCompletionSource<string>();
            downloader.OnDownloadProgressChanged += p =>
            {
                // Any percentage outside 0 to 100 fails the progress task at once. TrySet is used
                // because later callbacks may arrive after the task is already settled.
                if (p < 0 || p > 100)
                    full.TrySetException(new System.Exception("progress " + p));
                else if (p == 100)
                    full.TrySetResult(true);
            };
            downloader.DownloadCompleted += (s, e) => completed.SetResult(e.LocalDownloadedPackagePath);

            downloader.StartDownload(UpdaterSystem.GetMainAppUpdatePackage());

            string local = Await(completed.Task);
            Assert.Equal(File.ReadAllBytes(zip), File.ReadAllBytes(local));
            Assert.True(Await(full.Task));
        }

        [Fact]
        public void BadAddressOrNoPackageRaisesDownloadError()
        {
            Downloader downloader = new Downloader();
            TaskCompletionSource<string> error = new TaskCompletionSource<string>();
            downloader.DownloadError += (s, e) => error.TrySetResult(e.ErrorMsg);

            downloader.StartDownload(new UpdatePackage { PackageUrl = Path.Combine(Root, "missing.zip") });
            Assert.NotEmpty(Await(error.Task));

            error = new TaskCompletionSource<string>();
            // A null package throws inside StartDownload's try when PackageUrl is read, so
            // DownloadError is raised from the catch.
            downloader.StartDownload(null);
            Assert.NotEmpty(Await(error.Task));
        }
    }
}
