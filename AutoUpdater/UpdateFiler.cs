using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using System.Xml.Serialization;

namespace Galdebex.AutoUpdater
{
    /// <summary>
    /// Unpacks a downloaded package into the update folder of the install folder, and installs it
    /// from there.
    /// </summary>
    public class UpdateFiler
    {
        public event EventHandler<FileUpdatedEventArgs> FileUpdated;
        public event EventHandler<UpdateCompletedEventArgs> UpdateCompleted;
        public event EventHandler<AutoUpdateErrorEventArgs> AutoUpdateError;
        public event EventHandler ReleaseUpdateFileCompleted;

        static readonly XmlSerializer serializer = new XmlSerializer(typeof(UpdatePackage));

        string UpdateDir
        {
            get { return Path.Combine(UpdaterSystem.InstallDir, "update"); }
        }

        /// <summary>
        /// The package saved beside its unpacked files.
        /// </summary>
        string PackageFile
        {
            get { return Path.Combine(UpdateDir, "UpdatePackage.xml"); }
        }

        public bool UpdateExists
        {
            get { return File.Exists(PackageFile); }
        }

        internal UpdatePackage LoadPackage()
        {
            using (FileStream stream = File.OpenRead(PackageFile))
            {
                return (UpdatePackage)serializer.Deserialize(stream);
            }
        }

        /// <summary>
        /// Empties the update folder, unpacks the zip at LocalDownloadedFilePath into it and saves
        /// the package there, then raises ReleaseUpdateFileCompleted, or AutoUpdateError on a
        /// failure.
        /// </summary>
        public void ReleaseZipToUpdateDir(UpdatePackage package)
        {
            try
            {
                if (Directory.Exists(UpdateDir))
                    Directory.Delete(UpdateDir, true);
                ZipFile.ExtractToDirectory(package.LocalDownloadedFilePath, UpdateDir);
                using (FileStream stream = File.Create(PackageFile))
                {
                    serializer.Serialize(stream, package);
                }
            }
            catch (Exception e)
            {
                RaiseAutoUpdateError(e);
                return;
            }
            if (ReleaseUpdateFileCompleted != null)
                ReleaseUpdateFileCompleted(this, EventArgs.Empty);
        }

        /// <summary>
        /// On a pool thread: copies every unpacked file into the install folder, writes the
        /// package's version to version.txt and removes the update folder. On a failure the update
        /// folder stays, so the update can be tried again.
        /// </summary>
        public void Update()
        {
            ThreadPool.QueueUserWorkItem(p =>
            {
                bool succeed = false;
                try
                {
                    UpdatePackage package = LoadPackage();
                    string[] files = Directory.GetFiles(UpdateDir, "*", SearchOption.AllDirectories)
                        .Where(f => f != PackageFile).ToArray();
                    for (int i = 0; i < files.Length; i++)
                    {
                        string target = Path.Combine(UpdaterSystem.InstallDir, Path.GetRelativePath(UpdateDir, files[i]));
                        Directory.CreateDirectory(Path.GetDirectoryName(target));
                        File.Copy(files[i], target, true);
                        RaiseFileUpdated(new FileUpdatedEventArgs { UpdatedFileCount = i + 1, Tatol = files.Length });
                    }
                    File.WriteAllText(Path.Combine(UpdaterSystem.InstallDir, "version.txt"), package.Version);
                    Directory.Delete(UpdateDir, true);
                    RaiseFileUpdated(new FileUpdatedEventArgs { ProgressDescription = "临时文件已清理" });
                    succeed = true;
                }
                catch (Exception e)
                {
                    RaiseAutoUpdateError(e);
                }
                if (UpdateCompleted != null)
                    UpdateCompleted(this, new UpdateCompletedEventArgs { Succeed = succeed });
            });
        }

        void RaiseFileUpdated(FileUpdatedEventArgs e)
        {
            if (FileUpdated != null)
                FileUpdated(this, e);
        }

        void RaiseAutoUpdateError(Exception e)
        {
            if (AutoUpdateError != null)
                AutoUpdateError(this, new AutoUpdateErrorEventArgs { ErrorMsg = e.Message });
        }
    }
}
