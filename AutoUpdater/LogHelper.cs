using System;
using System.IO;

namespace Galdebex.AutoUpdater
{
    public static class LogHelper
    {
        /// <summary>
        /// Appends the exception with the time to update.log in the updater's folder.
        /// </summary>
        public static void LogEx(Exception e)
        {
            File.AppendAllText(Path.Combine(AppContext.BaseDirectory, "update.log"),
                string.Format("{0:yyyy-MM-dd HH:mm:ss} {1}{2}", DateTime.Now, e, Environment.NewLine));
        }
    }
}
