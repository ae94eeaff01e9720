/*
 * Compares the feed's version with version.txt through CheckMainAppUpdate and
 * GetMainAppUpdatePackage. The three cases are a newer feed, an equal one and no feed file at all.
 */
using System.IO;
using Xunit;

namespace Galdebex.AutoUpdater.Tests
{
    public class UpdateCheckTests : UpdaterTest
    {
        [Fact]
        public void NewerFeedIsOffered()
        {
            File.WriteAllText(Path.Combine(InstallDir, "version.txt"), "1.0.0.0");
            WriteFeed("2.0.0.0", requireUpdate: true);

            Assert.True(UpdaterSystem.CheckMainAppUpdate());
            UpdatePackage package = UpdaterSystem.GetMainAppUpdatePackage();
            Assert.Equal("升级内容：\n1. 新功能", package.Features);
            Assert.True(package.RequireUpdate);
        }

        [Fact]
        public void FeedNotNewerIsLatest()
        {
            File.WriteAllText(Path.Combine(InstallDir, "version.txt"), "2.0.0.0");
            WriteFeed("2.0.0.0");

            Assert.False(UpdaterSystem.CheckMainAppUpdate());
            Assert.Null(UpdaterSystem.GetMainAppUpdatePackage());
        }

        [Fact]
        public void UnreadableFeedIsAFailureNotLatest()
        {
            // With no feed file the read fails and gives null. CheckMainAppUpdate still returns
            // true, while GetMainAppUpdatePackage returns null.
            Assert.True(UpdaterSystem.CheckMainAppUpdate());
            Assert.Null(UpdaterSystem.GetMainAppUpdatePackage());
        }
    }
}
