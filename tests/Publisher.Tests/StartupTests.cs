/*
 * These tests check how start-up arguments are read and how an integration XML file is loaded.
 * StartupArgs returns the values that follow the -p and -tk flags with surrounding quotes removed.
 * ExecuteU writes the -u folder and two flags into an AppInfo instance. XmlObjectSerializer turns
 * the XML into a PublicationIni. Parallelization is turned off for the assembly, so these tests
 * run one after another.
 */
using System.IO;
using Publisher.Entities;
using Publisher.Infrastructure.App;
using Publisher.Infrastructure.Helpers;
using Symeza.DataAccess.Infrastructure;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Publisher.Tests
{
    public class StartupTests
    {
        [Fact]
        public void CommandLineGivesIntegrationFileTokenAndCopyFolder()
        {
            // The -p and -u values are wrapped in literal quote characters; the asserts expect
            // them back without the quotes.
            var args = new[] { "-p", "\"C:\\work\\integration.xml\"", "-tk", "token-1", "-u", "\"/tmp/copy\"" };
            var appInfo = AppInfo.GetInstance();
            // Both flags start as false so the later True asserts show that ExecuteU set them.
            appInfo.AddData(AppInfo.UPLOADONLY, false);
            appInfo.AddData(AppInfo.CONTINUEPUBLICATION, false);

            Assert.Equal("C:\\work\\integration.xml", StartupArgs.GetIntegrationFile(args));
            Assert.Equal("token-1", StartupArgs.GetJwt(args));
            StartupArgs.ExecuteU(args, appInfo);

            Assert.Equal("/tmp/copy", appInfo.GetData<string>(AppInfo.SAVECOPYFOLDER));
            Assert.True(appInfo.GetData<bool>(AppInfo.UPLOADONLY));
            Assert.True(appInfo.GetData<bool>(AppInfo.CONTINUEPUBLICATION));
        }

        [Fact]
        public void FlagGivenLastOrMissingGivesNothing()
        {
            var appInfo = AppInfo.GetInstance();
            // A known value is seeded first; it is still there at the end, which shows ExecuteU
            // wrote nothing when -u came last or was missing.
            appInfo.AddData(AppInfo.SAVECOPYFOLDER, "before");

            Assert.Equal(string.Empty, StartupArgs.GetIntegrationFile(new[] { "-tk", "x", "-p" }));
            Assert.Equal(string.Empty, StartupArgs.GetJwt(new[] { "-p", "file.xml", "-tk" }));
            // A value with no flag before it gives an empty string.
            Assert.Equal(string.Empty, StartupArgs.GetIntegrationFile(new[] { "file.xml" }));
            Assert.Equal(string.Empty, StartupArgs.GetJwt(new[] { "-p", "file.xml" }));
            StartupArgs.ExecuteU(new[] { "-p", "file.xml", "-u" }, appInfo);
            StartupArgs.ExecuteU(new[] { "-p", "file.xml" }, appInfo);

            Assert.Equal("before", appInfo.GetData<string>(AppInfo.SAVECOPYFOLDER));
        }

        [Fact]
        public void IntegrationFileIsReadIntoPublicationIni()
        {
            // Each run writes into its own new folder under the temp path.
            var file = Path.Combine(TestFolders.New(), "integration.xml");
            File.WriteAllText(file,
@"<PublicationIni>
  <SerialNumber>12345</SerialNumber>
  <LibraryId>LIB-A</LibraryId>
  <ComponentId>7</ComponentId>
  <PublicationPath>/data/System</PublicationPath>
  <PublicationFiles><File>a.txt</File><File>b\c.txt</File></PublicationFiles>
  <PublicationDependencies><ComponentId>3</ComponentId><ComponentId>4</ComponentId></PublicationDependencies>
  <IgnoredDirectories><IgnoredDirectory>temp</IgnoredDirectory></IgnoredDirectories>
</PublicationIni>");

            var ini = XmlObjectSerializer<PublicationIni>.Load(file);

            Assert.Equal("12345", ini.SerialNumber);
            Assert.Equal("LIB-A", ini.LibraryId);
            Assert.Equal(7, ini.ComponentId);
            // ProductId has no element in the XML, so it stays null.
            Assert.Null(ini.ProductId);
            Assert.Equal("/data/System", ini.PublicationPath);
            // The child elements become array items in document order, and the backslash in
            // b\c.txt is kept as written.
            Assert.Equal(new[] { "a.txt", "b\\c.txt" }, ini.PublicationFiles);
            Assert.Equal(new[] { 3, 4 }, ini.PublicationDependencies);
            Assert.Equal(new[] { "temp" }, ini.IgnoredDirectories);
        }
    }
}
