using System;

namespace Galdebex.AutoUpdater
{
    public class DownloadCompletedEventArgs : EventArgs
    {
        public string LocalDownloadedPackagePath { get; set; }
    }

    public class AutoUpdateErrorEventArgs : EventArgs
    {
        public string ErrorMsg { get; set; }
    }

    public class UpdateCompletedEventArgs : EventArgs
    {
        public bool Succeed { get; set; }
    }

    /// <summary>
    /// Either a count of UpdatedFileCount of Tatol files, or, when ProgressDescription is set, a
    /// step described in words.
    /// </summary>
    public class FileUpdatedEventArgs : EventArgs
    {
        public int UpdatedFileCount { get; set; }
        public int Tatol { get; set; }
        public string ProgressDescription { get; set; }
    }
}
