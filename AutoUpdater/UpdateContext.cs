namespace Galdebex.AutoUpdater
{
    /// <summary>
    /// The start type and the settings, filled by UpdaterSystem.ParseStartupOptions.
    /// </summary>
    public static class UpdateContext
    {
        public static UpdateType UpdateType { get; set; }

        /// <summary>
        /// The update feed: an http(s) address or a file path.
        /// </summary>
        public static string UpdateUrl { get; set; }

        /// <summary>
        /// Full path of the main application's executable. Its folder is the install folder.
        /// </summary>
        public static string MainApp { get; set; }
    }
}
