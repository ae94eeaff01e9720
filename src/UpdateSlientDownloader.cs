using Galdebex.AutoUpdater;
using System;
using System.Threading;

namespace Galdebex.Updater
{
    public class UpdateSlientDownloader
    {
        AutoResetEvent signal = new AutoResetEvent(false);
        Downloader downloader = new Downloader();
        UpdatePackage package;
        public UpdateSlientDownloader()
        {
            downloader.DownloadCompleted += downloader_DownloadCompleted;
            UpdaterSystem.UpdateFileSystem.ReleaseUpdateFileCompleted += UpdateFileSystem_ReleaseUpdateFileCompleted;
            // A failed download or unpacking ends the wait too, or the process would stay and
            // keep every later updater from starting.
            downloader.DownloadError += (s, e) => signal.Set();
            UpdaterSystem.UpdateFileSystem.AutoUpdateError += (s, e) => signal.Set();
        }

        private void UpdateFileSystem_ReleaseUpdateFileCompleted(object sender, EventArgs e)
        {
            signal.Set();
        }

        private void downloader_DownloadCompleted(object sender, DownloadCompletedEventArgs e)
        {
            package.LocalDownloadedFilePath = e.LocalDownloadedPackagePath;
            UpdaterSystem.UpdateFileSystem.ReleaseZipToUpdateDir(package);
        }

        /// <summary>
        /// Blocks the caller until the package is unpacked, or its download or unpacking fails.
        /// Returns at once if an update already exists or no package is available. Exceptions are
        /// logged and swallowed.
        /// </summary>
        public void Download()
        {
            try
            {
                if (!UpdaterSystem.UpdateFileSystem.UpdateExists)
                {
                    package = UpdaterSystem.GetMainAppUpdatePackage();
                    if (package != null)
                    {
                        // The package field is set before this call, because the completion
                        // handler writes the local path onto it.
                        downloader.StartDownload(package);
                        signal.WaitOne();
                    }
                }
            }
            catch(Exception e)
            {
                LogHelper.LogEx(e);
            }
        }
    }
}
