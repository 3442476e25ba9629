/*
 * Checks that LocalStore keeps values across instances: one store writes string, bool, int, long
 * and DateTime entries into a fresh folder, and a second store over that folder must read them
 * back. The secret variants are checked the same way, and the raw file for a secret must not
 * contain its plaintext. A key never written yields the default given to its creator.
 */
using System;
using System.IO;
using System.Text;
using torvolin.common.toolkit;
using Xunit;

namespace torvolin.Tests
{
    public class StoreTests
    {
        [Fact]
        public void ValuesRoundTripThroughTheStore()
        {
            // A GUID without dashes gives each run its own folder name, so values from earlier
            // runs cannot satisfy the assertions.
            var dir = App.Folder("store-" + Guid.NewGuid().ToString("N"));
            var store = new LocalStore(dir);
            var day = new DateTime(2026, 12, 13, 8, 30, 0);
            // Each default differs from the posted value, so a read that fell back to the default
            // would fail the assertions below.
            store.CreateString("s", "").PostValue("text");
            store.CreateBool("b", true).PostValue(false);
            store.CreateInt("i", 0).PostValue(-42);
            store.CreateLong("l", 0).PostValue(1L << 40);
            store.CreateDateTime("d", DateTime.MinValue).PostValue(day);

            // A second instance over the same folder makes this a round trip rather than a read of
            // the object that was just written.
            var again = new LocalStore(dir);
            Assert.Equal("text", again.CreateString("s", "").Value);
            Assert.False(again.CreateBool("b", true).Value);
            Assert.Equal(-42, again.CreateInt("i", 0).Value);
            Assert.Equal(1L << 40, again.CreateLong("l", 0).Value);
            Assert.Equal(day, again.CreateDateTime("d", DateTime.MinValue).Value);
            Assert.Equal("default", again.CreateString("missing", "default").Value);
        }

        [Fact]
        public void SecretsRoundTripEncrypted()
        {
            var dir = App.Folder("store-" + Guid.NewGuid().ToString("N"));
            var store = new LocalStore(dir);
            var day = new DateTime(2026, 12, 13, 8, 30, 0);
            store.CreateStringSecret("s", "").PostValue("token-1234");
            store.CreateBoolSecret("b", false).PostValue(true);
            store.CreateIntSecret("i", 0).PostValue(7);
            store.CreateLongSecret("l", 0).PostValue(1L << 40);
            store.CreateDateTimeSecret("d", DateTime.MinValue).PostValue(day);
            // Reading the file named after the key relies on the store keeping that key's value in
            // a file of the same name inside its folder.
            Assert.DoesNotContain("token-1234", Encoding.UTF8.GetString(File.ReadAllBytes(Path.Combine(dir, "s"))));

            var again = new LocalStore(dir);
            Assert.Equal("token-1234", again.CreateStringSecret("s", "").Value);
            Assert.True(again.CreateBoolSecret("b", false).Value);
            Assert.Equal(7, again.CreateIntSecret("i", 0).Value);
            Assert.Equal(1L << 40, again.CreateLongSecret("l", 0).Value);
            Assert.Equal(day, again.CreateDateTimeSecret("d", DateTime.MinValue).Value);
            Assert.Equal("default", again.CreateStringSecret("missing", "default").Value);
        }
    }
}
