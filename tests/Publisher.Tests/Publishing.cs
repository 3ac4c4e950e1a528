using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Newtonsoft.Json.Linq;
using Publisher.Entities;
using Publisher.Infrastructure.App;
using Publisher.ViewModels;
using Xunit;
using Zentato.Entities;

namespace Publisher.Tests
{
    /// <summary>
    /// Leaves AppInfo as the wizard or the host's start would (behind the licence checks), runs
    /// RunningPublicationViewModel to Done and reads the result on the stand-in server.
    /// </summary>
    public static class Publishing
    {
        public static ComponentViewModel Prepare(int componentId, string sourceFolder, string componentVersion = null,
            PublicationIni integration = null, LicenseProduct product = null, string saveCopyFolder = null, bool compactMedia = false)
        {
            var component = new ComponentViewModel(DataProvider.GetInstance().GetComponent(componentId));
            var appInfo = AppInfo.GetInstance();
            appInfo.AddData(AppInfo.COMPONENT, component);
            appInfo.AddData(AppInfo.SOURCEFOLDER, sourceFolder);
            appInfo.AddData(AppInfo.COMPONENTVERSION, componentVersion);
            appInfo.AddData(AppInfo.INTEGRATION, integration ?? new PublicationIni { SerialNumber = "12345678" });
            appInfo.AddData(AppInfo.PRODUCT, product);
            appInfo.AddData(AppInfo.SAVECOPYFOLDER, saveCopyFolder ?? string.Empty);
            appInfo.AddData(AppInfo.COMPACTMEDIA, compactMedia);
            appInfo.AddData(AppInfo.CONTINUEPUBLICATION, false);
            appInfo.AddData(AppInfo.CREATEWILDCARD, false);
            return component;
        }

        public static RunningPublicationViewModel Run()
        {
            var running = new RunningPublicationViewModel();
            Assert.True(SpinWait.SpinUntil(() => running.Done, TimeSpan.FromSeconds(120)), "the publication did not end");
            return running;
        }

        /// <summary>A folder of files with contents of their own (so their MD5s are new to the server).</summary>
        public static string Files(string folder, params string[] relativePaths)
        {
            foreach (var path in relativePaths)
            {
                var file = Path.Combine(folder, path);
                Directory.CreateDirectory(Path.GetDirectoryName(file));
                File.WriteAllText(file, path + " " + Guid.NewGuid());
            }
            return folder;
        }

        /// <summary>
        /// Makes the current directory a host installation whose version file (named as the code
        /// names it, after the host's version key) holds the version.
        /// </summary>
        public static void EnterHostInstallation(string version, string commit = "0")
        {
            var parts = version.Split('.');
            var folder = TestFolders.New();
            var file = Path.Combine(folder, "Program", "bin", AppInfo.PROMOBVERSION.Replace("Version", ".version").ToLowerInvariant());
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, $"<Info><ReleaseInfo Version=\"{parts[0]}\" Revision=\"{parts[1]}\" Build=\"{parts[2]}\" Commit=\"{commit}\" /></Info>");
            Environment.CurrentDirectory = folder;
        }

        public static List<JObject> Records(string kind, string idField, int id) =>
            ServerFixture.Server.Records.All(kind).Where(r => (int?)r[idField] == id).ToList();

        /// <summary>
        /// Checks the component's newest publication: finished, saved for servers 1 and 3, with its
        /// version, total length, compatibilities, logs, its control list and every listed file
        /// in storage. Returns it.
        /// </summary>
        public static JObject AssertPublished(RunningPublicationViewModel running, int componentId, string version,
            string sourceFolder, params string[] compatibilities)
        {
            Assert.Null(running.Error);
            Assert.False(running.Cancelled);
            var publication = Records("Publications", "ComponentId", componentId).Last();
            int id = (int)publication["PublicationId"];
            Assert.True((bool)publication["Finished"]);
            Assert.Equal(version ?? string.Empty, (string)publication["Version"] ?? string.Empty);
            Assert.Equal(new[] { 1, 3 }, Records("PublicationsServers", "PublicationId", id).Select(s => (int)s["ServerId"]).OrderBy(s => s));
            Assert.Equal(compatibilities.OrderBy(c => c),
                Records("CompatiblesComponents", "PublicationId", id).Select(c => $"{c["CompatibleComponentId"]}:{c["CompatibilityVersion"]}").OrderBy(c => c));
            Assert.Contains(Records("PublicationLogs", "publicationId", id), l => (string)l["type"] == "PublicationSucess");

            var stored = Path.Combine(ServerFixture.Server.StorageFolder, "publicationslist", id + ".xml");
            var list = Symeza.DataAccess.Infrastructure.XmlObjectSerializer<Zentato.Publication.Entities.ComponentFilesList>.Load(stored);
            Assert.Equal(id, list.PublicationId);
            Assert.Equal(Directory.GetFiles(sourceFolder, "*", SearchOption.AllDirectories).Length, list.ComponentFiles.Count);
            Assert.Equal(list.ComponentFiles.Sum(f => long.Parse(f.Lenght)).ToString(), (string)publication["Lenght"]);
            Assert.All(list.ComponentFiles, f => Assert.True(File.Exists(Path.Combine(ServerFixture.Server.StorageFolder, "files", f.MD5)), f.RelativePath));
            return publication;
        }
    }
}
