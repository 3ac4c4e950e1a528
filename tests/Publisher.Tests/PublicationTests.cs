using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using Publisher.Entities;
using Publisher.Infrastructure.App;
using Publisher.Process;
using Publisher.Resources;
using Xunit;
using Zentato.Publication.Entities;
using Zentato.Update.ControlsLibrary;
using Zentato.Update.ExceptionHandler.CustomExceptions;
using static Publisher.Tests.Publishing;

namespace Publisher.Tests
{
    [Collection("server")]
    public class PublicationTests
    {
        [Fact]
        public void ProgramWritesProgramDataAndTakesTheVersionFile()
        {
            // Files gives each file unique content, so its MD5 is new to the server and it is
            // really uploaded.
            var source = Files(Path.Combine(TestFolders.New(), "program_design"), "bin/app.dll", "readme.txt");
            // The version file's parts are joined in order, Version.Revision.Build.Commit, giving
            // 7.1.3.42.
            File.WriteAllText(Path.Combine(source, "bin", "zentato.version"),
                "<Info><ReleaseInfo Version=\"7\" Revision=\"1\" Build=\"3\" Commit=\"42\" /></Info>");
            // No version is passed, so the published version can only come from the version file.
            Prepare(101, source);

            var running = Run();

            // Publishing a program leaves Program.data in the source's bin folder.
            Assert.True(File.Exists(Path.Combine(source, "bin", "Program.data")));
            AssertPublished(running, 101, "7.1.3.42", source);
        }

        [Fact]
        public void SystemTakesItsPluginsCompatibilitiesAndLibraries()
        {
            // Makes the current directory a 5.40.2 host installation, which supplies the system's
            // major and minor version.
            EnterHostInstallation("5.40.2");
            var root = TestFolders.New();
            // The system folder sits beside a CatalogBuilder folder under root. AssertPublished
            // counts every file under root, including both XML files written below, so the
            // publication must cover the whole root.
            var source = Files(Path.Combine(root, "System"), "data/a.txt", "BData/kitchen.bdata");
            Files(Path.Combine(root, "CatalogBuilder"), "builder.cfg");
            // The group file names LIB1, and the repository file gives its version 3.2 and
            // revision 7; these become the single PublicationLibraries row checked at the end.
            File.WriteAllText(Path.Combine(source, "bibliotecas.group"), "<EXPLORER><EXPLORERITEM ID=\"LIB1\" /></EXPLORER>");
            File.WriteAllText(Path.Combine(source, "repositorio.xml"), "<Repositorio><BASE><Item ID=\"LIB1\" versao=\"3.2\" revisao=\"7\" /></BASE></Repositorio>");
            Prepare(102, source, integration: new PublicationIni { SerialNumber = "12345678", LibraryId = "KITCHEN" },
                product: DataProvider.GetInstance().GetProduct(202));

            var running = Run();

            // The version is the host's 5.40, then the current year minus 2000, then 1.
            var publication = AssertPublished(running, 102, $"5.40.{DateTime.Now.Year - 2000}.1", root, "103:2.1.0", "1:5.37.0");
            var library = Records("PublicationLibraries", "PublicationId", (int)publication["PublicationId"]).Single();
            Assert.Equal(new[] { "LIB1", "3.2", "7" }, new[] { (string)library["Name"], (string)library["Version"], (string)library["Revision"] });
        }

        [Fact]
        public void PluginTakesVersionAnnotationAndHostsFromPluginData()
        {
            var source = Files(Path.Combine(TestFolders.New(), "plugin_doors"), "Program/Plugins/Doors/doors.dll");
            // Each Host element becomes one compatibility as ComponentId:MinVersion, and the
            // annotation element's MinVersion becomes ReleaseAnnotation.
            File.WriteAllText(Path.Combine(source, "Program", "Plugins", "Doors", "plugin.data"),
                "<Plugin Version=\"3.2.1\"><HostApplications><Host ComponentId=\"1\" MinVersion=\"5.30.0\" /><Host ComponentId=\"102\" MinVersion=\"5.40.26.1\" /></HostApplications>" +
                "<BuilderReleaseAnnotation ComponentId=\"55\" MinVersion=\"note-55\" /></Plugin>");
            Prepare(103, source);

            var running = Run();

            var publication = AssertPublished(running, 103, "3.2.1", source, "1:5.30.0", "102:5.40.26.1");
            Assert.Equal("note-55", (string)publication["ReleaseAnnotation"]);
        }

        /// <summary>
        /// "1:" expects a compatibility with component 1 that has an empty version, and a null
        /// compatibility expects none at all.
        /// </summary>
        [Theory]
        [InlineData(104, "library_basic", "4.5.6", "1:")] // Library
        [InlineData(105, "free_models", "", null)] // FreeComponent: no version, no compatibility
        [InlineData(106, "code_scripts", "2.0", "1:")] // CodeOnly
        [InlineData(107, "catalog_woods", "9.1", "1:5.40.2")] // Catalog: compatible from the host's version
        [InlineData(108, "tools_pack", "1.1", "1:")] // Tools
        [InlineData(109, "System", "6.0", "1:")] // Core, published from a system folder
        public void OtherTypesPublishTheirFolder(int componentId, string folderName, string version, string compatibility)
        {
            // Only the catalog row uses the host version, but setting it for every row keeps each
            // run in the same kind of folder.
            EnterHostInstallation("5.40.2");
            var source = Files(Path.Combine(TestFolders.New(), folderName), "first/a.txt", "second/deep/b.bin");
            Prepare(componentId, source, version);

            var running = Run();

            AssertPublished(running, componentId, version, source, compatibility == null ? new string[0] : new[] { compatibility });
        }

        [Fact]
        public void PublishingTheSameFilesAgainUploadsNothingNew()
        {
            var source = Files(Path.Combine(TestFolders.New(), "library_repeat"), "a.txt", "b/c.txt");
            Prepare(113, source, "1.0");
            AssertPublished(Run(), 113, "1.0", source, "1:");
            // Counts the files uploads after the first publication.
            int uploads = ServerFixture.Server.Records.All("Uploads").Count(u => (string)u["Container"] == "files");

            // Same files, new version: their MD5s are already stored, so the count at the end must
            // not grow.
            Prepare(113, source, "1.1");
            AssertPublished(Run(), 113, "1.1", source, "1:");

            Assert.Equal(uploads, ServerFixture.Server.Records.All("Uploads").Count(u => (string)u["Container"] == "files"));
        }

        [Fact]
        public void ContinuingAPublicationCompletesFromTheSavedControlList()
        {
            var source = Files(Path.Combine(TestFolders.New(), "library_resume"), "a.txt", "b/c.txt");
            var component = Prepare(114, source, "2.0");
            // Builds the publication process for type 114 directly and runs only PreCopy and Copy,
            // leaving a publication that was started but never finished.
            var worker = new BackgroundWorker { WorkerReportsProgress = true };
            var stopped = new PublicationProcessFactory(worker, new DoWorkEventArgs(null), new PublicationProgressInfo(), component)
                .Fabricate(DataProvider.GetInstance().GetComponentTypeByComponentId(114));
            stopped.PreCopy(source);
            stopped.Copy(source);
            var copy = TestFolders.New();
            // Moving the source means the continued run cannot read the original path;
            // AssertPublished then counts files in the moved folder.
            Directory.Move(source, Path.Combine(copy, "moved"));
            AppInfo.GetInstance().AddData(AppInfo.CONTINUEPUBLICATION, true);

            var running = Run();

            AssertPublished(running, 114, "2.0", Path.Combine(copy, "moved"), "1:");
        }

        [Fact]
        public void LostServerAsksToTryAgainAndTheRetryCompletes()
        {
            var source = Files(Path.Combine(TestFolders.New(), "library_retry"), "a.txt", "b/c.txt");
            Prepare(116, source, "3.0");
            // Nothing listens on this port, so the first request fails and the program asks
            // whether to try again.
            Environment.SetEnvironmentVariable("ZENTATO_API_URL", "http://127.0.0.1:" + ServerFixture.FreePort());
            var asked = 0;
            var answer = MessageWindow.Responder;
            // The answer puts the real server back before returning true, so the retry succeeds
            // and exactly one question is asked.
            MessageWindow.Responder = text =>
            {
                asked++;
                Environment.SetEnvironmentVariable("ZENTATO_API_URL", ServerFixture.Server.Url);
                return true;
            };
            try
            {
                var running = Run();

                Assert.Equal(1, asked);
                AssertPublished(running, 116, "3.0", source, "1:");
            }
            finally
            {
                // Restores the fixture's responder, which records messages and answers No, so
                // later tests are not answered Yes.
                MessageWindow.Responder = answer;
                Environment.SetEnvironmentVariable("ZENTATO_API_URL", ServerFixture.Server.Url);
            }
        }

        [Fact]
        public void SaveCopyWithCompactMediaLeavesEveryFileZipped()
        {
            var source = Files(Path.Combine(TestFolders.New(), "free_media"), "a.txt", "b/c.txt", "b/d/e.txt");
            var copyFolder = TestFolders.New();
            Prepare(115, source, saveCopyFolder: copyFolder, compactMedia: true);

            // A free component publishes with an empty version and no compatibilities.
            AssertPublished(Run(), 115, "", source);

            // With compactMedia set, the copy's files folder holds all three source files, each as
            // a .zip.
            var copied = Directory.GetFiles(Path.Combine(copyFolder, "free_media", "files"), "*", SearchOption.AllDirectories);
            Assert.Equal(3, copied.Length);
            Assert.All(copied, f => Assert.EndsWith(".zip", f));
        }

        [Fact]
        public void UnknownComponentTypeEndsWithErrorAndCancelled()
        {
            Prepare(111, Files(Path.Combine(TestFolders.New(), "unknown_type"), "a.txt"));

            var running = Run();

            // An unknown type leaves an error, the run cancelled, and no Publications row.
            Assert.NotNull(running.Error);
            Assert.True(running.Cancelled);
            Assert.Empty(Records("Publications", "ComponentId", 111));
        }

        [Fact]
        public void SystemWhosePluginHasNoComponentIsDeletedFromTheServer()
        {
            EnterHostInstallation("5.40.2");
            var source = Files(Path.Combine(TestFolders.New(), "System"), "a.txt");
            // The BROKEN library and product 204 give a system whose plugin has no component.
            Prepare(112, source, integration: new PublicationIni { SerialNumber = "12345678", LibraryId = "BROKEN" },
                product: DataProvider.GetInstance().GetProduct(204));

            var running = Run();

            Assert.IsType<SingleMessageException>(running.Error);
            Assert.True(running.Cancelled);
            Assert.Contains(PublisherResources.UnableLoadInfoCompatibilitiesRequired, ServerFixture.Messages);
            // The publication created during the run is gone from the server by the time it ends.
            Assert.Empty(Records("Publications", "ComponentId", 112));
        }
    }
}
