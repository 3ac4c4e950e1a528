using System;
using System.Linq;
using Publisher.Infrastructure.App;
using Publisher.Infrastructure.Helpers;
using Publisher.Resources;
using Publisher.ViewModels;
using Xunit;

namespace Publisher.Tests
{
    [Collection("server")]
    public class DataProviderTests
    {
        [Fact]
        public void ComponentsPageListsAndFiltersServerComponents()
        {
            var page = new ComponentsViewModel();
            var all = new[]
            {
                "catalog_woods", "code_scripts", "core_engine", "free_media", "free_models", "library_basic", "library_repeat",
                "library_resume", "library_retry", "plugin_doors", "plugin_unpublished", "plugin_versions", "program_design",
                "system_broken", "system_kitchen", "tools_pack", "unknown_type", "zentato"
            };
            // The expected array is in alphabetical order and Assert.Equal compares in sequence,
            // so the page's ordering is checked as well as its contents.
            Assert.Equal(all, page.FiltredComponents.Select(c => c.ComponentName));

            // Upper-case "PLUGIN" still finds the three plugin_ components, so the filter ignores
            // case.
            page.TextCommand.Execute("PLUGIN");
            Assert.Equal(new[] { "Doors Plugin", "Unpublished Plugin", "Versions Plugin" },
                page.FiltredComponents.Select(c => c.ComponentFriendlyName));

            page.TextCommand.Execute("no such component");
            Assert.Empty(page.FiltredComponents);

            // Empty text clears the filter and brings back the full list in the same order.
            page.TextCommand.Execute(string.Empty);
            Assert.Equal(all, page.FiltredComponents.Select(c => c.ComponentName));
        }

        [Fact]
        public void ComponentsPageWithNoComponentsSearchesAnEmptyList()
        {
            // A null data file gives a server with nothing to list, on a port no other test uses.
            var empty = new PublicationsServer.PublicationsServer(ServerFixture.FreePort(), null, TestFolders.New());
            empty.Start();
            Environment.SetEnvironmentVariable("ZENTATO_API_URL", empty.Url);
            try
            {
                var page = new ComponentsViewModel();
                // With no components, the page shows TryAgain; the fixture's responder recorded it
                // as the last message.
                Assert.Equal(PublisherResources.TryAgain, ServerFixture.Messages.Last());

                page.TextCommand.Execute("plugin");
                Assert.Empty(page.FiltredComponents);
            }
            finally
            {
                Environment.SetEnvironmentVariable("ZENTATO_API_URL", ServerFixture.Server.Url);
                empty.Stop();
            }
        }

        /// <summary>
        /// A null expected value means GetProduct returned null, and the ?. in the assertion turns
        /// that into a null Id.
        /// </summary>
        [Theory]
        [InlineData("LIBA", 301, 301)] // active, own library, plain
        [InlineData("LIBA", 302, null)] // inactive
        [InlineData("LIBB", 301, null)] // of another library
        [InlineData("LIBA", 303, 301)] // linked: the library's first qualifying product
        [InlineData("LIBA", 304, 301)] // wildcard
        [InlineData("LIBA", null, 301)] // no id given
        [InlineData("LIBC", 307, null)] // nothing in the library qualifies
        public void ProductOfLibraryFollowsTheRules(string library, int? productId, int? expected)
        {
            Assert.Equal(expected, DataProvider.GetInstance().GetProduct(library, productId)?.Id);
        }

        [Fact]
        public void CurrentPublicationIsTheNewestCompatibleOne()
        {
            var provider = DataProvider.GetInstance();

            // The same ids and host version give 1.5 normally but 1.0 when the third argument is
            // true; with only 120 and host 5.3.0 the result is 2.0, so the host version decides
            // which publications are compatible.
            Assert.Equal(new[] { "1.5" }, provider.GetCurrentPublications(new[] { 120, 121 }.ToList(), "5.2.10").Select(p => p.Version));
            Assert.Equal(new[] { "1.0" }, provider.GetCurrentPublications(new[] { 120, 121 }.ToList(), "5.2.10", true).Select(p => p.Version));
            Assert.Equal(new[] { "2.0" }, provider.GetCurrentPublications(new[] { 120 }.ToList(), "5.3.0", true).Select(p => p.Version));
        }

        [Fact]
        public void LicenceCheckRefusesHere()
        {
            // A well-formed serial, library and product are still refused against this server.
            Assert.False(PublicationHelper.CanPublishSystem("12345678", "LIBA", 301));
            // A whitespace-only serial counts as missing and throws instead of returning false.
            Assert.Throws<ArgumentNullException>(() => PublicationHelper.CanPublishSystem(" ", "LIBA", 301));
            Assert.Throws<ArgumentNullException>(() => PublicationHelper.CanPublishSystem("12345678", "", 301));
        }
    }
}
