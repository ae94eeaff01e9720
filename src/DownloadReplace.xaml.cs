/*
 * Hosts the download-and-install window and hands all work to DownloadReplaceViewModel, which
 * becomes its data context. When the window loads, it either installs an update that is already
 * downloaded or fetches the main application's package on a thread-pool thread. In the second case
 * the download is then started back on the UI thread. Both constructors do the same set-up, but
 * the parameterless one leaves the update type at its enum default.
 */
using Galdebex.AutoUpdater;
using Galdebex.Updater.Properties;
using Galdebex.Updater.ViewModels;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Threading;

namespace Galdebex.Updater
{
    /// <summary>
    /// DownloadReplace.xaml 的交互逻辑
    /// </summary>
    public partial class DownloadReplace : Window
    {
        DownloadReplaceViewModel downloadViewModel;
        UpdateType autoUpdateType;
        StartDownload download;
        public DownloadReplace()
        {
            InitializeComponent();
            this.Loaded += DownloadReplace_Loaded;
            this.MouseLeftButtonDown += (sender, args) => { DragMove(); };

            downloadViewModel = new DownloadReplaceViewModel(autoUpdateType, this);

            Localization();
        }

        public DownloadReplace(UpdateType type)
        {
            // The type is stored before the view model is built, because the view model reads it
            // to decide whether the window is visible.
            autoUpdateType = type;
            InitializeComponent();
            this.Loaded += DownloadReplace_Loaded;
            this.MouseLeftButtonDown += (sender, args) => { DragMove(); };

            downloadViewModel = new DownloadReplaceViewModel(autoUpdateType,this);

            Localization();
        }

        void Localization()
        {
            downloadViewModel.OKText =  Galdebex.Updater.Properties.Resources.OK;
            downloadViewModel.RunNowText =  Galdebex.Updater.Properties.Resources.RunNow;
        }

        private void DownloadReplace_Loaded(object sender, RoutedEventArgs e)
        {
            // The height binding is set before DataContext is assigned and takes effect once the
            // view model becomes the data context two lines below, at 260.
            this.SetBinding(HeightProperty, new Binding("WindowHeight"));
            this.downloadViewModel.WindowHeight = 260;
            this.DataContext = downloadViewModel;
            // An existing downloaded package skips the download and goes straight to installing.
            if (UpdaterSystem.GetDownloadedUpdates() != null)
                downloadViewModel.UpdateFile();
            else
            {
                download = new StartDownload(downloadViewModel.Start);
                ThreadPool.QueueUserWorkItem(p =>
                {
                    // The package lookup runs off the UI thread, and Start is then invoked on the
                    // UI thread with the package as its argument, which may be null.
                    this.Dispatcher.Invoke(download, UpdaterSystem.GetMainAppUpdatePackage());
                });
            }
        }

        /// <summary>
        /// Matches the signature of DownloadReplaceViewModel.Start so that method can be passed to
        /// Dispatcher.Invoke.
        /// </summary>
        private delegate void StartDownload(UpdatePackage package);
    }
}
