using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Newtonsoft.Json.Linq;
using Plugin.App;
using Resto.Front.Api;
using Xunit;

namespace Plugin.Tests
{
    public sealed class EntityCollectorTests : IDisposable
    {
        /// <summary>
        /// Local date in day.month.year form, matching the date folders; it is taken once, when the
        /// class loads.
        /// </summary>
        private static readonly string Today = DateTime.Now.ToString("dd.MM.yyyy");
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own GUID-named data
        /// folder and its own plugin.
        /// </summary>
        private readonly string _data = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        private readonly FrontApplication _front;
        private readonly Bootstrapper _plugin;

        public EntityCollectorTests()
        {
            _front = new FrontApplication(_data);
            _plugin = new Bootstrapper(_front.NotificationService, _front, _front);
        }

        public void Dispose()
        {
            _plugin.Dispose();
        }

        [Fact]
        public void EntityChangeIsRecordedWithItsDifference()
        {
            var id = Guid.NewGuid();
            _front.Raise("OrderChanged", $"{{\"Id\":\"{id}\",\"Revision\":1,\"Sum\":100}}");
            // Waiting for the first difference before raising the second keeps the two thread-pool
            // saves in order, so the second difference is taken against revision 1.
            Files($"Order/{Today}/{id}/Differences", 1);
            _front.Raise("OrderChanged", $"{{\"Id\":\"{id}\",\"Revision\":2,\"Sum\":150}}");

            var states = Files($"Order/{Today}/{id}/States", 2);
            var differences = Files($"Order/{Today}/{id}/Differences", 2);
            // A state and its difference are written under the same file name.
            Assert.Equal(states.Select(Path.GetFileName), differences.Select(Path.GetFileName));
            // Files sorts names ordinally, so the file starting with "1 " comes before the one
            // starting with "2 ".
            Assert.Equal(new[] { "1 ", "2 " }, states.Select(path => Path.GetFileName(path).Substring(0, 2)));
            Assert.Equal(150, (int)JObject.Parse(File.ReadAllText(states[1]))["Sum"]);
            // The first change has no earlier state to compare with, so its difference is written
            // as JSON null.
            Assert.Equal("null", File.ReadAllText(differences[0]));
            // A changed field's difference holds its old and new values as a pair, here [100,
            // 150].
            Assert.Equal(new[] { 100, 150 }, JObject.Parse(File.ReadAllText(differences[1]))["Sum"].Values<int>());
        }

        [Fact]
        public void KitchenOrderChangeIsRecordedByParentRevisionAndById()
        {
            var orderId = Guid.NewGuid();
            var id = Guid.NewGuid();
            _front.Raise("OrderChanged", $"{{\"Id\":\"{orderId}\",\"Revision\":7}}");
            _front.Raise("KitchenOrderChanged", $"{{\"Id\":\"{id}\",\"BaseOrderId\":\"{orderId}\"}}");

            var names = Files($"KitchenOrder/{Today}/{id}/States", 2).Select(Path.GetFileName).ToArray();
            Assert.Contains(names, name => name.StartsWith("7 "));
            Assert.Contains(names, name => name.StartsWith($"{id} "));
        }

        [Fact]
        public void ChangeWithoutEntityIdIsRecordedUnderItsFixedId()
        {
            _front.Raise("ScreenChanged", "{\"Name\":\"Order editor\"}");
            _front.Raise("RestaurantChanged", "{}");

            // Screen has no Id but is filed under a fixed "screen" folder, while Restaurant, which
            // also has no Id, gets no id folder and sits directly under the date.
            Assert.Single(Files($"Screen/{Today}/screen/States", 1));
            Assert.Single(Files($"Restaurant/{Today}/Differences", 1));
        }

        [Fact]
        public void FailedSaveIsOnlyLogged()
        {
            // A file named Restaurant, placed where the plugin expects a folder, makes the
            // restaurant save fail.
            Directory.CreateDirectory(Path.Combine(_data, "Changes"));
            File.WriteAllText(Path.Combine(_data, "Changes", "Restaurant"), "");
            _front.Raise("RestaurantChanged", "{\"Name\":\"Harbour Cafe\"}");
            _front.Raise("ScreenChanged", "{\"Name\":\"Order editor\"}");

            // The screen's save still lands, so one failed save does not stop the others; the
            // failure is then looked for in the log.
            Files($"Screen/{Today}/screen/States", 1);
            WaitFor(() =>
            {
                // The log's file sink keeps the file open for writing, so the reader has to allow
                // FileShare.ReadWrite.
                using (var reader = new StreamReader(new FileStream(Path.Combine(_data, "plugin.log"), FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                {
                    return reader.ReadToEnd().Contains("[ERR]");
                }
            });
        }

        [Fact]
        public void StoppedPluginRecordsNothing()
        {
            // The plugin is stopped before the change is raised; half a second later, no Changes
            // folder may exist.
            _plugin.Dispose();
            _front.Raise("OrderChanged", $"{{\"Id\":\"{Guid.NewGuid()}\",\"Revision\":1}}");

            Thread.Sleep(500);
            Assert.False(Directory.Exists(Path.Combine(_data, "Changes")));
        }

        /// <summary>Waits for the thread-pool saves to write at least <paramref name="count"/> files in the folder.</summary>
        private string[] Files(string folder, int count)
        {
            var path = Path.Combine(_data, "Changes", folder);
            string[] files = null;
            // The check passes only when the folder holds at least count files and none of them is
            // still empty, because a file can exist before its save has written anything to it.
            WaitFor(() => Directory.Exists(path)
                && (files = Directory.GetFiles(path).OrderBy(file => file, StringComparer.Ordinal).ToArray()).Length >= count
                && files.All(file => new FileInfo(file).Length > 0));
            return files;
        }

        private static void WaitFor(Func<bool> condition)
        {
            var stopwatch = Stopwatch.StartNew();
            while (!condition())
            {
                // Fails the test once ten seconds have passed; until then the condition is polled
                // every 20 ms.
                Assert.True(stopwatch.Elapsed < TimeSpan.FromSeconds(10), "Timed out waiting for the plugin's save.");
                Thread.Sleep(20);
            }
        }
    }
}
