using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Xml.Serialization;

namespace Galdebex.AutoUpdater
{
    public static class UpdaterSystem
    {
        public static UpdateFiler UpdateFileSystem { get; } = new UpdateFiler();

        /// <summary>
        /// The main application's folder, where its files, version.txt and the update folder are.
        /// </summary>
        internal static string InstallDir
        {
            get { return Path.GetDirectoryName(UpdateContext.MainApp); }
        }

        /// <summary>
        /// The first argument names the UpdateType in any case; without one, or with an unknown
        /// one, it is Default. UpdateUrl and MainApp come from App.config, MainApp relative to the
        /// updater's own folder.
        /// </summary>
        public static void ParseStartupOptions(string[] args)
        {
            UpdateType type;
            UpdateContext.UpdateType = args.Length > 0 && Enum.TryParse(args[0], true, out type) && Enum.IsDefined(type)
                ? type : UpdateType.Default;
            UpdateContext.UpdateUrl = ConfigurationManager.AppSettings["UpdateUrl"];
            string mainApp = ConfigurationManager.AppSettings["MainApp"];
            if (mainApp != null)
                UpdateContext.MainApp = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, mainApp));
        }

        /// <summary>
        /// The text of version.txt in the install folder; none there counts as 0.
        /// </summary>
        static Version GetInstalledVersion()
        {
            string path = Path.Combine(InstallDir, "version.txt");
            return File.Exists(path) ? new Version(File.ReadAllText(path).Trim()) : new Version(0, 0);
        }

        static bool IsNewer(UpdatePackage package)
        {
            return new Version(package.Version) > GetInstalledVersion();
        }

        /// <summary>
        /// Reads the feed. PackageUrl is made absolute against the feed's address. Any failure is
        /// logged and gives null.
        /// </summary>
        public static UpdatePackage GetRecentUpdatePackage()
        {
            try
            {
                using (WebClient client = new WebClient())
                using (Stream stream = client.OpenRead(UpdateContext.UpdateUrl))
                {
                    UpdatePackage package = (UpdatePackage)new XmlSerializer(typeof(UpdatePackage)).Deserialize(stream);
                    package.PackageUrl = new Uri(new Uri(UpdateContext.UpdateUrl), package.PackageUrl).ToString();
                    return package;
                }
            }
            catch (Exception e)
            {
                LogHelper.LogEx(e);
                return null;
            }
        }

        /// <summary>
        /// The feed's package when it is newer than the installed version, else null.
        /// </summary>
        public static UpdatePackage GetMainAppUpdatePackage()
        {
            UpdatePackage package = GetRecentUpdatePackage();
            return package != null && IsNewer(package) ? package : null;
        }

        /// <summary>
        /// False only when the feed was read and is not newer, so that a failed read is reported
        /// as such and not as the latest version.
        /// </summary>
        public static bool CheckMainAppUpdate()
        {
            UpdatePackage package = GetRecentUpdatePackage();
            return package == null || IsNewer(package);
        }

        /// <summary>
        /// The package unpacked by ReleaseZipToUpdateDir and not yet installed, else null.
        /// </summary>
        public static UpdatePackage GetDownloadedUpdates()
        {
            return UpdateFileSystem.UpdateExists ? UpdateFileSystem.LoadPackage() : null;
        }

        /// <summary>
        /// Ends every running process of the main application and waits for each.
        /// </summary>
        public static void ExitMainApp()
        {
            foreach (Process process in Process.GetProcessesByName(Path.GetFileNameWithoutExtension(UpdateContext.MainApp)))
            {
                process.Kill();
                process.WaitForExit();
            }
        }

        /// <summary>
        /// Starts the main application and ends the updater, whose work is done.
        /// </summary>
        public static void LaunchMainApp()
        {
            Process.Start(UpdateContext.MainApp);
            Environment.Exit(0);
        }
    }
}
