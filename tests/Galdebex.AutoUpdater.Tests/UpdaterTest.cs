/*
 * Gives each test a fresh temporary root and points the static UpdateContext into it. Feed and
 * package addresses are then plain file paths that WebClient reads like URLs. WriteFeed and
 * MakeZip build the server side, Await bounds every wait on an event, and Dispose deletes the
 * whole root.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Threading.Tasks;
using System.Xml.Serialization;
using Galdebex.AutoUpdater;
using Xunit;

// UpdateContext and UpdaterSystem.UpdateFileSystem are static: the tests take turns.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Galdebex.AutoUpdater.Tests
{
    /// <summary>
    /// Each test gets its own install folder (app/) and update server folder (server/), whose
    /// file paths serve as the feed and package addresses.
    /// </summary>
    public abstract class UpdaterTest : IDisposable
    {
        protected readonly string Root = Directory.CreateTempSubdirectory("galdebex").FullName;

        protected string InstallDir
        {
            get { return Path.Combine(Root, "app"); }
        }

        protected string UpdateDir
        {
            get { return Path.Combine(InstallDir, "update"); }
        }

        protected UpdaterTest()
        {
            Directory.CreateDirectory(InstallDir);
            Directory.CreateDirectory(Path.Combine(Root, "server"));
            // The main application never has to exist. Only its folder, the install folder, and
            // its file name for ExitMainApp are taken from this path.
            UpdateContext.MainApp = Path.Combine(InstallDir, "galdebexmain");
            UpdateContext.UpdateUrl = Path.Combine(Root, "server", "update.xml");
        }

        protected UpdatePackage WriteFeed(string version, bool requireUpdate = false)
        {
            UpdatePackage package = new UpdatePackage
            {
                Version = version,
                Features = "升级内容：\n1. 新功能",
                RequireUpdate = requireUpdate,
                PackageUrl = "package.zip"
            };
            // The feed is written where UpdateUrl points. Its PackageUrl "package.zip" then
            // resolves against that path to server/package.zip.
            using (FileStream stream = File.Create(UpdateContext.UpdateUrl))
            {
                new XmlSerializer(typeof(UpdatePackage)).Serialize(stream, package);
            }
            return package;
        }

        /// <summary>
        /// server/package.zip, the feed's PackageUrl: a.txt and sub/b.txt.
        /// </summary>
        protected string MakeZip()
        {
            string content = Path.Combine(Root, "content");
            Directory.CreateDirectory(Path.Combine(content, "sub"));
            File.WriteAllText(Path.Combine(content, "a.txt"), "new a");
            File.WriteAllText(Path.Combine(content, "sub", "b.txt"), "new b");
            string zip = Path.Combine(Root, "server", "package.zip");
            // CreateFromDirectory throws when the zip already exists, so a test can call MakeZip
            // only once.
            ZipFile.CreateFromDirectory(content, zip);
            return zip;
        }

        protected static T Await<T>(Task<T> task)
        {
            // A missed event becomes a "timed out" failure instead of a hung run. Result rethrows
            // an exception set on the task, wrapped in AggregateException.
            Assert.True(task.Wait(TimeSpan.FromSeconds(10)), "timed out");
            return task.Result;
        }

        public virtual void Dispose()
        {
            Directory.Delete(Root, true);
        }
    }
}
