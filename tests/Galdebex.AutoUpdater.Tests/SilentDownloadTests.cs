using System.IO;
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
    }
}
