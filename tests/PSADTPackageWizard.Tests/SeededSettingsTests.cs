/*
 * Checks the seeded files under src/Settings. Settings.xml and Runbooks.xml are read as raw XML to
 * confirm their starting values. Cache.xml is first copied into a TestToolkit temp folder and then
 * driven through CacheManager, so the cache test writes only the copy and leaves the repository
 * file as it is.
 */
using System.IO;
using System.Linq;
using System.Xml;
using PSADTPackageWizard.Model;
using Xunit;

namespace PSADTPackageWizard.Tests
{
    /// <summary>
    /// The data files the start seeds into the app-data folder, read by the program's own loaders.
    /// </summary>
    public class SeededSettingsTests
    {
        /// <summary>
        /// Points into the repository's own src/Settings folder, so callers here only read from it
        /// and copy anything they intend to change.
        /// </summary>
        static string Seeded(string name)
        {
            return Path.Combine(TestToolkit.RepositoryRoot(), "src", "Settings", name);
        }

        [Fact]
        public void SettingsHoldEverySettingWithLicenceNotAccepted()
        {
            var document = new XmlDocument();
            document.Load(Seeded("Settings.xml"));
            // Each name must match an existing Setting element with an empty Value. A missing
            // element gives null from SelectSingleNode, so GetAttribute throws and the test fails.
            foreach (var name in new[] { "ToolkitPath", "PackageLibraryPath", "SccmServer", "SccmSiteCode", "SccmContentSharePath", "SccmDistributionPointGroup", "SccmDeviceCollection", "SccmUserCollection", "SccmAccountUsername" })
                Assert.Equal("", ((XmlElement)document.SelectSingleNode("//Setting[@Name='" + name + "']")).GetAttribute("Value"));
            bool accepted;
            // TryParse succeeds only for a true or false literal, ignoring case, so an empty or
            // other Value fails here before the false check.
            Assert.True(bool.TryParse(((XmlElement)document.SelectSingleNode("//Setting[@Name='LicenseAccepted']")).Attributes["Value"].Value, out accepted));
            Assert.False(accepted);
        }

        [Fact]
        public void CacheClearsTheHistoryAndKeepsTheVendors()
        {
            using (var folder = new TestToolkit())
            {
                var path = Path.Combine(folder.Folder("Settings"), "Cache.xml");
                File.Copy(Seeded("Cache.xml"), path);
                var cache = new CacheManager(path);
                cache.AddCacheEntryValue("ApplicationVariables", "appVendor", "Contoso");
                cache.AddCacheEntryValue("ScriptCommandHistory", "Command", "Copy-File -Path 'a' -Destination 'b'");
                // Save writes both entries, so the separate CacheManager created below has to read
                // them back from disk.
                cache.Save();

                // ClearByType runs on a fresh instance and no Save follows it, so the test expects
                // the clear itself to write the file that the third instance reads.
                new CacheManager(path).ClearByType("ScriptCommandHistory");

                cache = new CacheManager(path);
                Assert.Empty(cache["ScriptCommandHistory", "Command", true]);
                Assert.Equal(new[] { "Contoso" }, cache["ApplicationVariables", "appVendor", false]);
            }
        }

        [Fact]
        public void RunbooksHoldTheRootContainer()
        {
            var document = new XmlDocument();
            document.Load(Seeded("Runbooks.xml"));
            // The [1] predicates pick the first Runbooks element and its first RunbookContainer;
            // NotNull catches a missing node before HasAttribute would throw.
            var root = document.SelectSingleNode("//Runbooks[1]/RunbookContainer[1]") as XmlElement;
            Assert.NotNull(root);
            Assert.True(root.HasAttribute("Name"));
            // The RunbookContainers and Runbooks children must both exist, since a null
            // SelectSingleNode would throw, and both must have no child nodes.
            Assert.Empty(root.SelectSingleNode("RunbookContainers").ChildNodes.Cast<XmlNode>());
            Assert.Empty(root.SelectSingleNode("Runbooks").ChildNodes.Cast<XmlNode>());
        }
    }
}
