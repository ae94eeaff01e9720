/*
 * Checks UpdateSlientDownloader.Download only by its results. After the call returns, the package
 * must be unpacked and visible to GetDownloadedUpdates, with the install folder untouched. A
 * package already unpacked must not be replaced by a newer feed. A failed download or unpack must
 * still let the call return.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Galdebex.Updater;
using Xunit;

namespace Galdebex.AutoUpdater.Tests
{
    public class SilentDownloadTests : UpdaterTest
    {
        [Fact]
        public void DownloadsAndUnpacksWithoutInstalling()
        {
            MakeZip();
            WriteFeed("2.0.0.0");

            new UpdateSlientDownloader().Download();

            Assert.Equal("2.0.0.0", UpdaterSystem.GetDownloadedUpdates().Version);
            Assert.False(File.Exists(Path.Combine(InstallDir, "a.txt")));
        }

        [Fact]
        public void AnUpdateAlreadyThereIsKept()
        {
            MakeZip();
            WriteFeed("2.0.0.0");
            new UpdateSlientDownloader().Download();
            WriteFeed("3.0.0.0");

            new UpdateSlientDownloader().Download();

            Assert.Equal("2.0.0.0", UpdaterSystem.GetDownloadedUpdates().Version);
        }

        [Fact]
        public void FailedDownloadOrUnpackingEndsTheWait()
        {
            WriteFeed("2.0.0.0");
            // No zip exists on the server yet, so the download fails. The ten-second bound turns a
            // wait that never ends into a failed assertion.
            Assert.True(Task.Run(() => new UpdateSlientDownloader().Download()).Wait(TimeSpan.FromSeconds(10)));

            File.WriteAllText(Path.Combine(Root, "server", "package.zip"), "not a zip");
            // The text file fails to unpack, so no UpdatePackage.xml is saved and
            // GetDownloadedUpdates gives null.
            Assert.True(Task.Run(() => new UpdateSlientDownloader().Download()).Wait(TimeSpan.FromSeconds(10)));
            Assert.Null(UpdaterSystem.GetDownloadedUpdates());
        }
    }
}
