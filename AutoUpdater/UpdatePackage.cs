namespace Galdebex.AutoUpdater
{
    /// <summary>
    /// One release as the feed describes it. The feed is one UpdatePackage as XML.
    /// </summary>
    public class UpdatePackage
    {
        public string Version { get; set; }
        public string Features { get; set; }
        public bool RequireUpdate { get; set; }

        /// <summary>
        /// May be relative to the feed's address.
        /// </summary>
        public string PackageUrl { get; set; }
        public string LocalDownloadedFilePath { get; set; }
    }
}
