using System;
using System.IO;
using System.Net;

namespace Galdebex.AutoUpdater
{
    /// <summary>
    /// progress is a percentage, 0 to 100.
    /// </summary>
    public delegate void DownloadProgressChangedHandler(int progress);

    public class Downloader
    {
        public event EventHandler<DownloadCompletedEventArgs> DownloadCompleted;
        public event DownloadProgressChangedHandler OnDownloadProgressChanged;
        public event EventHandler<AutoUpdateErrorEventArgs> DownloadError;

        /// <summary>
        /// Downloads PackageUrl to a temporary file without blocking. The events are raised on the
        /// caller's synchronization context where it has one. A null package, a bad address or a
        /// failed transfer raises DownloadError.
        /// </summary>
        public void StartDownload(UpdatePackage package)
        {
            try
            {
                Uri address = new Uri(package.PackageUrl);
                string localPath = Path.GetTempFileName();
                WebClient client = new WebClient();
                client.DownloadProgressChanged += (s, e) =>
                {
                    if (OnDownloadProgressChanged != null)
                        OnDownloadProgressChanged(e.ProgressPercentage);
                };
                client.DownloadFileCompleted += (s, e) =>
                {
                    client.Dispose();
                    if (e.Error != null)
                        RaiseDownloadError(e.Error);
                    else if (DownloadCompleted != null)
                        DownloadCompleted(this, new DownloadCompletedEventArgs { LocalDownloadedPackagePath = localPath });
                };
                client.DownloadFileAsync(address, localPath);
            }
            catch (Exception e)
            {
                RaiseDownloadError(e);
            }
        }

        void RaiseDownloadError(Exception e)
        {
            if (DownloadError != null)
                DownloadError(this, new AutoUpdateErrorEventArgs { ErrorMsg = e.Message });
        }
    }
}
