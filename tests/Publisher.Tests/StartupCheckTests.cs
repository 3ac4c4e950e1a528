using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Xml.Linq;
using Publisher.Entities;
using Publisher.Infrastructure.App;
using Publisher.Infrastructure.Helpers;
using Publisher.Infrastructure.Manager;
using Publisher.Resources;
using Xunit;
using Zentato.Entities;
using Zentato.Publication.Services;
using static Publisher.Tests.Publishing;

namespace Publisher.Tests
{
    [Collection("server")]
    public class StartupCheckTests
    {
        /// <summary>
        /// The command file the update check writes into the temp folder.
        /// </summary>
        private static readonly string Commands = Path.Combine(Path.GetTempPath(), "pub_au.comandos");

        [Fact]
        public void UpdateCheckUnpacksANewerPackageAndWritesTheCommands()
        {
            // No command executor stands beside the tests: on success it would end this process.
            EnterHostInstallation("5.40.2");
            // Deleting it first lets the later check prove that an older package writes no
            // commands.
            File.Delete(Commands);
            AppInfo.GetInstance().AddData(AppInfo.INTEGRATION, new PublicationIni { SerialNumber = "87654321" });
            var updates = Directory.CreateDirectory(Path.Combine(ServerFixture.Server.StorageFolder, "updates")).FullName;
            Zip(Path.Combine(updates, "0.9.0.0.zip"), "old.dll");

            Assert.True(AutoUpdateManager.UpdateZentatoPublisher(true, new[] { "-p", "file.xml" }));
            Assert.False(File.Exists(Commands));
            var asked = ServerFixture.Server.Records.All("UpdateRequests").Last();
            Assert.Equal(new[] { "1.0.0.0", "5.40.2", "87654321" }, new[] { (string)asked["version"], (string)asked["zentatoVersion"], (string)asked["serialNumber"] });

            Zip(Path.Combine(updates, "2.0.0.0.zip"), "Publisher.exe", "lib/new.dll");
            // With a newer package the check returns false; with false as first argument the
            // request reports zentatoVersion 0.
            Assert.False(AutoUpdateManager.UpdateZentatoPublisher(false, new[] { "-p", "file.xml" }));

            Assert.Equal("0", (string)ServerFixture.Server.Records.All("UpdateRequests").Last()["zentatoVersion"]);
            var unpacked = Path.Combine(Path.GetTempPath(), "pub_au");
            Assert.True(File.Exists(Path.Combine(unpacked, "lib", "new.dll")));
            // Three commands, in order: the first names the unpacked Publisher.exe, the second
            // carries each argument quoted and followed by a space, and the third names the
            // unpacked folder.
            var commands = XElement.Load(Commands).Elements("comando").ToList();
            Assert.Equal(new[] { "copiar", "executarArquivo", "deletar" }, commands.Select(c => (string)c.Attribute("id")));
            Assert.Equal(Path.Combine(unpacked, "Publisher.exe"), (string)commands[0].Elements().First().Attribute("valor"));
            Assert.Equal("\"-p\" \"file.xml\" ", (string)commands[1].Elements().Last().Attribute("valor"));
            Assert.Equal(unpacked, (string)commands[2].Element("parametro").Attribute("valor"));
            Assert.Contains(PublisherResources.ErrorUpdatingPublisher, ServerFixture.Messages);
            // Removes the newer package so later update checks in the collection find none.
            File.Delete(Path.Combine(updates, "2.0.0.0.zip"));
        }

        [Theory]
        [InlineData("5.60.16", "99", true)]
        [InlineData("5.61.0", "0", true)]
        [InlineData("5.60.16", "98", false)]
        [InlineData(null, null, false)] // outside any host installation
        public void ExpressSerialNumberPublishesFromHostVersion(string version, string commit, bool canPublish)
        {
            // A fresh empty folder first, so the null row is not inside a host installation left
            // by an earlier test.
            Environment.CurrentDirectory = TestFolders.New();
            if (version != null)
                EnterHostInstallation(version, commit);

            Assert.True(ExpressValidatorHelper.Is3DexpressSerialNumber("53771251"));
            Assert.False(ExpressValidatorHelper.Is3DexpressSerialNumber("53771252"));
            // From these rows, 5.60.16 passes with commit 99 but not 98, 5.61.0 passes with commit
            // 0, and no host installation fails.
            Assert.Equal(canPublish, ExpressValidatorHelper.CanPublish());
        }

        [Fact]
        public void PermissionChecksRefuseHere()
        {
            Assert.False(PublicationHelper.CanGeneratePublication("12345678", "nolib", null));
            Assert.Equal(PublisherResources.NotFoundProduct, ServerFixture.Messages.Last());

            // Lower-case "liba" still finds product 301, but the validation service's status
            // message refuses it.
            Assert.False(PublicationHelper.CanGeneratePublication("12345678", "liba", 301));
            Assert.Equal(new ValidationService().ValidatePublisherAuthentication("12345678", 301).StatusMessage, ServerFixture.Messages.Last());
            // The product is kept in AppInfo even though publishing is refused.
            Assert.Equal(301, AppInfo.GetInstance().GetData<LicenseProduct>(AppInfo.PRODUCT).Id);
        }

        /// <summary>
        /// Each entry's content is its own name, enough for the unpacking check.
        /// </summary>
        private static void Zip(string zipFile, params string[] entries)
        {
            using (var archive = ZipFile.Open(zipFile, ZipArchiveMode.Create))
            {
                foreach (var entry in entries)
                {
                    using (var writer = new StreamWriter(archive.CreateEntry(entry).Open()))
                        writer.Write(entry);
                }
            }
        }
    }
}
