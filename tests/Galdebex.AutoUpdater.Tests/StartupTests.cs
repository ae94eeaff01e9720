/*
 * Checks that ParseStartupOptions takes the update type from the first argument in any case and
 * falls back to Default when there is none. Also checks that ExitMainApp finds a running process
 * by the main application's file name and ends it.
 */
using System.Diagnostics;
using System.IO;
using Xunit;

namespace Galdebex.AutoUpdater.Tests
{
    public class StartupTests : UpdaterTest
    {
        [Fact]
        public void FirstArgumentPicksTheUpdateType()
        {
            UpdaterSystem.ParseStartupOptions(new[] { "silentdownload" });
            Assert.Equal(UpdateType.SilentDownload, UpdateContext.UpdateType);

            UpdaterSystem.ParseStartupOptions(new string[0]);
            Assert.Equal(UpdateType.Default, UpdateContext.UpdateType);
        }

        [Fact]
        public void ExitMainAppEndsTheRunningMainApp()
        {
            // A copy of sleep, named as the main application, stands in for it.
            File.Copy("/bin/sleep", UpdateContext.MainApp);
            // ExitMainApp looks processes up by "galdebexmain", the name without extension, and
            // waits for each to exit. HasExited can therefore be true right after it returns.
            Process mainApp = Process.Start(UpdateContext.MainApp, "60");

            UpdaterSystem.ExitMainApp();

            Assert.True(mainApp.HasExited);
        }
    }
}
