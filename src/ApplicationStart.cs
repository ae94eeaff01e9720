/*
 * Entry point of the updater, which stops at once if another process with the same name is
 * running. It then parses the startup options, fixes the UI culture to zh-CN for the resources,
 * and starts the mode chosen by UpdateContext.UpdateType. The two windowed modes run inside
 * UpdateApplication, which ends the process quietly on any unhandled exception on the UI thread.
 */
using Galdebex.AutoUpdater;
using System;
using System.Windows;
using System.Windows.Threading;
using System.Globalization;
using System.Threading;
using Galdebex.Updater.Properties;
using System.Diagnostics;

namespace Galdebex.Updater
{
    class UpdateApplication : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            this.DispatcherUnhandledException += UpdateApplication_DispatcherUnhandledException;
        }

        /// <summary>
        /// Any exception that reaches the dispatcher ends the process with code 0 instead of
        /// showing an error.
        /// </summary>
        private void UpdateApplication_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            Environment.Exit(0);
        }
    }

    class ApplicationStart
    {
        [STAThread]
        static void Main(params string[] args)
        {

            // A count of 2 or more means this process plus at least one other copy, so the second
            // updater leaves before doing anything.
            if (Process.GetProcessesByName(Process.GetCurrentProcess().ProcessName).Length >= 2)
            {
                return;
            }

            // The options are parsed before UpdateContext.UpdateType is read below.
            UpdaterSystem.ParseStartupOptions(args);
            CultureInfo culture = new CultureInfo("zh-CN");

            Thread.CurrentThread.CurrentUICulture = culture;
            // Both the thread's UI culture and the resource class culture are set, so resource
            // lookups use zh-CN whatever the system's UI language is.
            Galdebex.Updater.Properties.Resources.Culture = culture;
            // Default prompts first. Silent goes straight to download and install. SilentDownload
            // only downloads and unpacks the package, without a window, and exits.
            switch (UpdateContext.UpdateType)
            {
                case UpdateType.Default:
                    new UpdateApplication().Run(new AlertUpdate(UpdateContext.UpdateType));
                    break;
                case UpdateType.Silent:
                    DownloadReplace download = new DownloadReplace(UpdateContext.UpdateType);
                    new UpdateApplication().Run(download);
                    break;
                case UpdateType.SilentDownload:
                    new UpdateSlientDownloader().Download();
                    break;
                // Any other value starts nothing, and Main returns.
                default:
                    break;
            }
        }
    }
}
