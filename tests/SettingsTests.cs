using System;
using System.IO;
using System.Net;
using System.Net.Http;
using torvolin.common.toolkit;
using Xunit;

namespace torvolin.Tests
{
    public class SettingsTests
    {
        [Fact]
        public void SwitchesInTheWindowReachTheServer()
        {
            // A closed window's controls are still observers until the next post.
            App.OnUi(() => { new MainPage().Dispose(); return 0; });
            App.OnUi(() => App.Page.upload.Checked = App.Page.clipboard.Checked = false);
            try
            {
                Assert.Equal("false", App.Get("/api/get-upload-enabled"));
                Assert.Equal("false", App.Get("/api/get-clipboard-enabled"));
                var html = App.Get("/");
                Assert.DoesNotContain("type=\"file\"", html);
                Assert.DoesNotContain("id=\"clipboard\"", html);
                Assert.Equal(HttpStatusCode.Forbidden, ServerTests.Upload("off.txt", "/", "x").StatusCode);
                Assert.False(File.Exists(Path.Combine(LocalKV.Current.LocalStorageDirectory.Value, "off.txt")));
                App.Get("/api/get-clipboard-data", HttpStatusCode.Forbidden);
                Assert.Equal(HttpStatusCode.Forbidden, App.Send(HttpMethod.Post, "/api/send-clipboard", "x").StatusCode);
            }
            finally
            {
                App.OnUi(() => App.Page.upload.Checked = App.Page.clipboard.Checked = true);
            }
            Assert.Equal("true", App.Get("/api/get-upload-enabled"));
        }

        [Fact]
        public void PortChangeRestartsTheServerOnTheNewPort()
        {
            _ = App.Page;
            var old = LocalKV.Current.Port.Value;
            var port = App.FreePort();
            App.OnUi(() => App.Page.port.Value = port);
            Assert.Equal(port, LocalKV.Current.Port.Value);
            Assert.Equal(HttpStatusCode.OK, App.Send(HttpMethod.Get, "/", port: port).StatusCode);
            Assert.ThrowsAny<Exception>(() => App.Send(HttpMethod.Get, "/", port: old));
        }

        [Fact]
        public void ClipboardBoxSendsTextToThePage()
        {
            App.OnUi(() =>
            {
                App.Page.clipboardText.Text = "from window";
                App.Page.send.PerformClick();
                return 0;
            });
            Assert.Equal("from window", App.Get("/api/get-clipboard-data"));
            Assert.Contains(">from window</textarea>", App.Get("/"));
        }
    }
}
