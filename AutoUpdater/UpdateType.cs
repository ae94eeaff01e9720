namespace Galdebex.AutoUpdater
{
    /// <summary>
    /// How the updater was started, from its first argument.
    /// </summary>
    public enum UpdateType
    {
        Default,
        Silent,
        SilentDownload
    }
}
