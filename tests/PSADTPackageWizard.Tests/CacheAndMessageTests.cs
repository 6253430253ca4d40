using System.Collections.Generic;
using System.IO;
using PSADTPackageWizard.Model;
using Xunit;

namespace PSADTPackageWizard.Tests
{
    public class CacheAndMessageTests
    {
        [Fact]
        public void CacheStoresOrdersAndClears()
        {
            using (var folder = new TestToolkit())
            {
                var path = Path.Combine(folder.Folder("Settings"), "Cache.xml");
                File.WriteAllText(path, "<Caches><Cache Type=\"Vendor\" /><Cache Type=\"History\" /></Caches>");
                var cache = new CacheManager(path);

                cache.AddCacheEntryValue("Vendor", "appVendor", "Contoso");
                cache.AddCacheEntryValue("Vendor", "appVendor", "Adobe");
                cache.AddCacheEntryValue("Vendor", "appVendor", "Contoso");
                cache.AddCacheEntryValue("History", "Copy-File", "first", true);
                cache.AddCacheEntryValue("History", "Copy-File", "second", true);
                cache.AddCacheEntryValue("History", "Copy-File", "first", true);
                cache.AddCacheEntryValue("Vendor", "appVendor", "  ");
                cache.AddCacheEntryValue("Vendor", "appName", "Contoso");
                cache.AddCacheEntryValue("Author", "appVendor", "Adobe");
                cache.Save();

                cache = new CacheManager(path);
                Assert.Equal(new[] { "Contoso", "Adobe" }, cache["Vendor", "appVendor", false]);
                Assert.Equal(new[] { "first", "second", "first" }, cache["History", "Copy-File", true]);
                Assert.Equal(new[] { "Contoso" }, cache["Vendor", "appName", false]);
                Assert.Equal(new[] { "Adobe" }, cache["Author", "appVendor", false]);

                cache.ClearByType("Unknown");
                cache.ClearByName("Unknown");

                cache.ClearByType("History");
                Assert.Empty(new CacheManager(path)["History", "Copy-File", true]);
                Assert.Equal(2, new CacheManager(path)["Vendor", "appVendor", false].Count);
            }
        }

        [Fact]
        public void CommunicatorDeliversAndReplaysTheLastMessage()
        {
            var message = new ViewModelMessage(ViewModelMessages.ToolkitChanged);
            var early = new List<object>();
            Communicator.Register(message, early.Add);

            Communicator.NotifyRegistered(new ViewModelMessage(ViewModelMessages.ToolkitChanged), "first");
            Communicator.NotifyRegistered(message, "second");

            var late = new List<object>();
            Communicator.Register(message, data => late.Add(data));
            Assert.Equal(new object[] { "first", "second" }, early);
            Assert.Equal(new object[] { "second" }, late);

            Communicator.NotifyRegistered(message, null);
            var afterNull = new List<object>();
            Communicator.Register(message, data => afterNull.Add(data));
            Assert.Empty(afterNull);

            var other = new List<object>();
            Communicator.Register(message, other.Add);
            Communicator.NotifyRegistered(message, "third");
            Assert.Equal(new object[] { "first", "second", null, "third" }, early);
            Assert.Equal(new object[] { "third" }, other);
        }
    }
}
