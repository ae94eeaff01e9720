/*
 * Drives the download-and-install window. The constructor subscribes to its own Downloader, to the
 * shared UpdaterSystem.UpdateFileSystem events and to NetworkMonitor.NetworkError. Start downloads
 * a package; on completion its local path is recorded and the zip is released into the update
 * directory. When the release completes, UpdateFile runs UpdateFileSystem.Update, which reports
 * per-file progress through FileUpdated. UpdateCompleted then either restarts the main application
 * in Silent mode or switches to the success or error panel. ActivePanel keeps exactly one of the
 * updating, success and error panels visible.
 */
using Galdebex.AutoUpdater;
using System;
using System.Windows;
using System.Windows.Input;

namespace Galdebex.Updater.ViewModels
{
    public class DownloadReplaceViewModel:BaseModel
    {
        private Visibility _updatePanelVisibility;
        private Visibility _successPanelVisibility;
        private Visibility _closeButtonVisibility;
        private Visibility _updateErrorVisibility;
        private Visibility _windowVisibility;
        private int _progressValue;
        private string _runNowText;
        private string _OKText;
        private string _displayText;
        private string _updateErrorMsg;
        private int _windowHeight;
        private int _heightBorder;

        public Visibility UpdateVisibility
        {
            get
            {
                return this._updatePanelVisibility;
            }
            set
            {
                this._updatePanelVisibility = value;
                this.RaisePropertyChanged("UpdateVisibility");
            }
        }
        public Visibility SuccessPanelVisibility
        {
            get
            {
                return this._successPanelVisibility;
            }
            set
            {
                this._successPanelVisibility = value;
                this.RaisePropertyChanged("SuccessPanelVisibility");
            }
        }
        public Visibility CloseButtonVisibility
        {
            get
            {
                return this._closeButtonVisibility;
            }
            set
            {
                this._closeButtonVisibility = value;
                this.RaisePropertyChanged("CloseButtonVisibility");
            }
        }
        public Visibility UpdateErrorVisibility
        {
            get
            {
                return _updateErrorVisibility;
            }
            set
            {
                _updateErrorVisibility = value;
                this.RaisePropertyChanged("UpdateErrorVisibility");
            }
        }

        public Visibility WindowVisibility
        {
            get
            {
                return _windowVisibility;
            }
            set
            {
                _windowVisibility = value;
                this.RaisePropertyChanged("WindowVisibility");
            }
        }

        public int ProgressValue
        {
            get
            {
                return _progressValue;
            }
            set
            {
                _progressValue = value;
                this.RaisePropertyChanged("ProgressValue");
            }
        }
        public string RunNowText
        {
            get
            {
                return _runNowText;
            }
            set
            {
                _runNowText = value;
                this.RaisePropertyChanged("RunNowText");
            }
        }
        public string OKText
        {
            get
            {
                return _OKText;
            }
            set
            {
                _OKText = value;
                this.RaisePropertyChanged("OKText");
            }
        }
        public string DisplayText
        {
            get
            {
                return _displayText;
            }
            set
            {
                _displayText = value;
                this.RaisePropertyChanged("DisplayText");
            }
        }
        public string UpdateErrorMsg
        {
            get
            {
                return _updateErrorMsg;
            }
            set
            {
                _updateErrorMsg = value;
                this.RaisePropertyChanged("UpdateErrorMsg");
            }
        }

        public int WindowHeight
        {
            get
            {
                return _windowHeight;
            }
            set
            {
                // Setting WindowHeight also sets HeightBorder to value - 100, so 250 gives 150.
                _windowHeight = value;
                HeightBorder = value - 100;
                this.RaisePropertyChanged("WindowHeight");
            }
        }


        public int HeightBorder
        {
            get
            {
                return _heightBorder;
            }
            set
            {
                _heightBorder = value;
                this.RaisePropertyChanged("HeightBorder");
            }
        }




        /// <summary>
        /// Belongs to this view model only; its events feed progress, completion and errors into
        /// the handlers below.
        /// </summary>
        Downloader downloader = new Downloader();

        public DownloadReplaceViewModel(UpdateType type, Window window)
        {
            // The window starts at 250 with the updating panel shown and the success panel, close
            // button and error panel hidden.
            WindowHeight = 250;
            Window = window;
            DisplayText = "准备执行...";
            UpdateVisibility = Visibility.Visible;
            SuccessPanelVisibility = Visibility.Hidden;
            CloseButtonVisibility = Visibility.Hidden;
            UpdateErrorVisibility = Visibility.Hidden;
            // In Silent mode the window is collapsed, so the whole download and install run with
            // no visible UI.
            WindowVisibility = type == UpdateType.Silent ? Visibility.Collapsed : Visibility.Visible;
            // The launch command calls UpdaterSystem.LaunchMainApp, and the close command ends the
            // process.
            this.LaunchMainAppCommand = new LaunchMainAppCommand(UpdaterSystem.LaunchMainApp);
            this.CloseAppCommand = new CloseUpdateSelfCommand();
            UpdaterSystem.UpdateFileSystem.FileUpdated += updateFiler_FileUpdated;
            UpdaterSystem.UpdateFileSystem.UpdateCompleted += updateFiler_UpdateCompleted;
            UpdaterSystem.UpdateFileSystem.AutoUpdateError += updateFiler_AutoUpdateError;
            UpdaterSystem.UpdateFileSystem.ReleaseUpdateFileCompleted += UpdateFileSystem_ReleaseUpdateFileCompleted;
            downloader.DownloadCompleted += download_DownloadCompleted;
            downloader.OnDownloadProgressChanged += download_OnDownloadProgressChanged;
            downloader.DownloadError += downloader_DownloadError;
            NetworkMonitor.NetworkError += NetworkMonitor_NetworkError;
        }

        /// <summary>
        /// Runs once the downloaded zip has been released into the update directory; in every mode
        /// it resets progress and starts installing through UpdateFile.
        /// </summary>
        private void UpdateFileSystem_ReleaseUpdateFileCompleted(object sender, EventArgs e)
        {
            ProgressValue = 0;
            DisplayText = "正在安装...";
            if (UpdateContext.UpdateType == UpdateType.Default)
                UpdateFile();
            else
            {
                UpdateFile();
            }
        }

        /// <summary>
        /// Shows the downloader's message on the error panel. In Silent mode the window is
        /// collapsed, so the process also ends about one second later from a thread-pool thread,
        /// leaving the UI thread free.
        /// </summary>
        private void downloader_DownloadError(object sender, AutoUpdateErrorEventArgs e)
        {
            UpdateErrorMsg = e.ErrorMsg;
            ActivePanel(PanelType.Error);
            if (UpdateContext.UpdateType == UpdateType.Silent)
            {
                System.Threading.ThreadPool.QueueUserWorkItem(p =>
                {
                    System.Threading.Thread.Sleep(1000);
                    System.Environment.Exit(0);
                });
            }
        }

        /// <summary>
        /// Losing the network shows the error panel without changing UpdateErrorMsg, so any earlier
        /// message remains.
        /// </summary>
        private void NetworkMonitor_NetworkError(object sender, EventArgs e)
        {
            ActivePanel(PanelType.Error);
        }

        private enum PanelType
        {
            Updating,
            Success,
            Error
        }

        /// <summary>
        /// Success and Error also reveal the close button and reset the height to 250, while
        /// Updating changes neither.
        /// </summary>
        private void ActivePanel(PanelType panel)
        {
            switch (panel)
            {
                case PanelType.Updating:
                    this.SuccessPanelVisibility = Visibility.Hidden;
                    this.UpdateVisibility = Visibility.Visible;
                    this.UpdateErrorVisibility = Visibility.Hidden;
                    break;
                case PanelType.Success:
                    this.SuccessPanelVisibility = Visibility.Visible;
                    this.UpdateVisibility = Visibility.Hidden;
                    this.UpdateErrorVisibility = Visibility.Hidden;
                    this.CloseButtonVisibility = Visibility.Visible;
                    WindowHeight = 250;
                    break;
                case PanelType.Error:
                    this.SuccessPanelVisibility = Visibility.Hidden;
                    this.UpdateVisibility = Visibility.Hidden;
                    this.UpdateErrorVisibility = Visibility.Visible;
                    this.CloseButtonVisibility = Visibility.Visible;
                    WindowHeight = 250;
                    break;
            }
        }

        private Window Window
        {
            get;
            set;
        }
        public ICommand LaunchMainAppCommand { get; private set; }
        public ICommand CloseAppCommand { get; private set; }

        public UpdateType UpdateType { get; set; }

        UpdatePackage _needUpdatePackage;
        /// <summary>
        /// Must be called before the download completes, because download_DownloadCompleted writes
        /// the local path into the stored package.
        /// </summary>
        public void Start(UpdatePackage needUpdatePackage)
        {
            _needUpdatePackage = needUpdatePackage;
            downloader.StartDownload(_needUpdatePackage);
        }
        /// <summary>
        /// Called directly when a downloaded package already exists, or after unpacking; the
        /// install itself happens in UpdateFileSystem.Update, which reports back through
        /// FileUpdated and UpdateCompleted.
        /// </summary>
        public void UpdateFile()
        {
            ProgressValue = 0;
            DisplayText = "正在安装...";
            UpdaterSystem.UpdateFileSystem.Update();
        }

        private void download_DownloadCompleted(object sender, DownloadCompletedEventArgs e)
        {
            // Records where the package was saved before releasing it into the update directory.
            _needUpdatePackage.LocalDownloadedFilePath = e.LocalDownloadedPackagePath;
            UpdaterSystem.UpdateFileSystem.ReleaseZipToUpdateDir(_needUpdatePackage);
        }

        private void download_OnDownloadProgressChanged(int progress)
        {
            // The text and the progress bar show the same percentage.
            this.DisplayText = string.Format("正在下载,{0}%", progress);
            this.ProgressValue = progress;
        }
        private void updateFiler_UpdateCompleted(object sender, UpdateCompletedEventArgs e)
        {
            // In Silent mode the main application is ended and started again whatever e.Succeed
            // says, and no panel is shown.
            if (UpdateContext.UpdateType == UpdateType.Silent)
            {
                UpdaterSystem.ExitMainApp();
                UpdaterSystem.LaunchMainApp();
            }
            else
            {
                if (e.Succeed)
                {
                    ActivePanel(PanelType.Success);
                }
                else
                {
                    ActivePanel(PanelType.Error);
                }
            }
        }
        private void updateFiler_FileUpdated(object sender, FileUpdatedEventArgs e)
        {
            if (string.IsNullOrEmpty(e.ProgressDescription))
            {
                this.DisplayText = string.Format("正在更新文件,{0}/{1}", e.UpdatedFileCount, e.Tatol);
                // Without a description, the progress is the share of files done in percent: count
                // * 0.1 / total * 1000 equals 100 * count / total, so 3 of 12 files gives 0.3 / 12
                // * 1000 = 25.
                this.ProgressValue = (int)(e.UpdatedFileCount * 0.1 / e.Tatol * 1000);
            }
            else
            {
                // A description from the update system is shown as it is, and the bar is set full.
                this.DisplayText = e.ProgressDescription;
                this.ProgressValue = 100;
            }
        }
        private void updateFiler_AutoUpdateError(object sender, AutoUpdateErrorEventArgs e)
        {
            // Installation errors only raise a message box, and the panels are left as they are.
            MessageBox.Show(e.ErrorMsg);
        }
    }
}
