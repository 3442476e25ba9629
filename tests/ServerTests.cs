using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Windows.Forms;
using Newtonsoft.Json;
using torvolin.common.core;
using torvolin.common.toolkit;
using Xunit;

namespace torvolin.Tests
{
    /// <summary>
    /// A file, an image and a folder (with sub/deep.txt) shared from the window.
    /// </summary>
    public class SharedItems
    {
        public readonly string Dir = App.Folder("shared");
        public readonly SharingFile Note, Picture, Photos;

        public SharedItems()
        {
            File.WriteAllText(Path.Combine(Dir, "note.txt"), "hello");
            File.WriteAllBytes(Path.Combine(Dir, "a.png"), new byte[] { 1, 2, 3 });
            Directory.CreateDirectory(Path.Combine(Dir, "photos", "sub"));
            File.WriteAllText(Path.Combine(Dir, "photos", "sub", "deep.txt"), "deep");
            Note = App.Share(Path.Combine(Dir, "note.txt"));
            Picture = App.Share(Path.Combine(Dir, "a.png"));
            Photos = App.Share(Path.Combine(Dir, "photos"));
        }
    }

    public class ServerTests : IClassFixture<SharedItems>
    {
        readonly SharedItems shared;

        public ServerTests(SharedItems shared)
        {
            this.shared = shared;
        }

        internal static HttpResponseMessage Upload(string name, string targetDir, string body)
        {
            var request = new HttpRequestMessage(HttpMethod.Post, "http://127.0.0.1:" + LocalKV.Current.Port.Value + "/api/upload")
            {
                Content = new StringContent(body)
            };
            request.Headers.Add("X-File-Name", Uri.EscapeDataString(name));
            request.Headers.Add("X-Target-Dir", Uri.EscapeDataString(targetDir));
            return App.Client.SendAsync(request).Result;
        }

        [Fact]
        public void SharedListIsInTheWindowAndRestoredOnTheNextStart()
        {
            Assert.Contains("note.txt", App.ListedNames());
            App.OnUi(() =>
            {
                CoreServer.Current.Stop();
                CoreServer.Current.MainPage = App.Page;
                CoreServer.Current.Start();
                return 0;
            });
            var restored = CoreServer.Current.SharingFiles.Single(f => f.ID == shared.Photos.ID);
            Assert.Equal(shared.Photos.Path, restored.Path);
            Assert.Equal("dir", restored.Mime);
            Assert.Equal("hello", App.Get("/view/" + shared.Note.Url));
        }

        [Fact]
        public void HomePageShowsClipboardUploadAndItemsWithIcons()
        {
            var html = App.Get("/");
            Assert.Contains("<textarea id=\"clipboard\">", html);
            Assert.Contains("type=\"file\"", html);
            Assert.Contains("<img src=\"/res/img/text.svg\" alt=\"\"><a class=\"name\" href=\"/view/" + shared.Note.Url + "\">note.txt</a>", html);
            Assert.Contains("<img src=\"/view/" + shared.Picture.Url + "\"", html);
            Assert.Contains("/res/img/folder.svg", html);
            Assert.Contains("href=\"/dl/" + shared.Photos.Url + "\">Download</a>", html);
            Assert.DoesNotContain("{{", html);
        }

        [Fact]
        public void ApiListsSharedFilesAndFolderContents()
        {
            var all = JsonConvert.DeserializeObject<SharingFile[]>(App.Get("/api/get-sharing-files/"));
            Assert.Contains(all, f => f.ID == shared.Note.ID && f.Name == "note.txt" && f.Size == "5 B");
            var inside = JsonConvert.DeserializeObject<SharingFile[]>(App.Get("/api/get-sharing-files/" + shared.Photos.Url + "/sub"));
            Assert.Contains(inside, f => f.Url == shared.Photos.Url + "/sub/deep.txt" && f.Size == "4 B");
        }

        [Fact]
        public void ViewShowsFilesAndBrowsesFolders()
        {
            Assert.Equal("hello", App.Get("/view/" + shared.Note.Url));
            var listing = App.Get("/view/" + shared.Photos.Url);
            Assert.Contains("<h3>/photos/</h3>", listing);
            Assert.Contains("href=\"/view/" + shared.Photos.Url + "/sub\">sub</a>", listing);
            Assert.Equal("deep", App.Get("/view/" + shared.Photos.Url + "/sub/deep.txt"));
        }

        [Fact]
        public void DownloadServesFilesAndFilesInFolders()
        {
            var response = App.Send(HttpMethod.Get, "/dl/" + shared.Note.Url);
            Assert.Equal("attachment; filename=note.txt", response.Content.Headers.ContentDisposition.ToString());
            Assert.Equal("hello", response.Content.ReadAsStringAsync().Result);
            Assert.Equal("deep", App.Get("/dl/" + shared.Photos.Url + "/sub/deep.txt"));
        }

        [Fact]
        public void UploadJoinsTheSharedListOrLandsInTheSharedFolder()
        {
            Assert.Equal(HttpStatusCode.OK, Upload("up load.txt", "/", "uploaded").StatusCode);
            var stored = Path.Combine(LocalKV.Current.LocalStorageDirectory.Value, "up load.txt");
            Assert.Equal("uploaded", File.ReadAllText(stored));
            Assert.Equal(stored, CoreServer.Current.SharingFiles.Last().Path);
            Assert.Contains("up load.txt", App.ListedNames());
            Assert.Contains("up load.txt", LocalKV.Current.SharingFilesCache.Value);

            var count = CoreServer.Current.SharingFiles.Count;
            Assert.Equal(HttpStatusCode.OK, Upload("into.txt", "/view/" + shared.Photos.Url + "/sub", "inside").StatusCode);
            Assert.Equal("inside", File.ReadAllText(Path.Combine(shared.Dir, "photos", "sub", "into.txt")));
            Assert.Equal(count, CoreServer.Current.SharingFiles.Count);
        }

        [Fact]
        public void FlagsAndClipboardDataAreReadable()
        {
            LocalKV.Current.ClipboardData.PostValue("shared text");
            Assert.Equal("true", App.Get("/api/get-upload-enabled"));
            Assert.Equal("true", App.Get("/api/get-clipboard-enabled"));
            Assert.Equal("shared text", App.Get("/api/get-clipboard-data"));
        }

        [Fact]
        public void ClipboardSentFromThePageReachesThisMachine()
        {
            Assert.Equal(HttpStatusCode.OK, App.Send(HttpMethod.Post, "/api/send-clipboard", "from phone").StatusCode);
            Assert.Equal("from phone", App.OnUi(() => Clipboard.GetText()));
            Assert.Equal("from phone", App.Get("/api/get-clipboard-data"));
            App.Send(HttpMethod.Post, "/api/send-clipboard", "1 < 2 & 3");
            Assert.Contains(">1 &lt; 2 &amp; 3</textarea>", App.Get("/"));
        }

        [Fact]
        public void ResServesThePageFiles()
        {
            var response = App.Send(HttpMethod.Get, "/res/img/folder.svg");
            Assert.Equal("image/svg+xml", response.Content.Headers.ContentType.MediaType);
            Assert.Contains("<svg", response.Content.ReadAsStringAsync().Result);
            App.Get("/res/img/none.svg", HttpStatusCode.NotFound);
        }

        [Fact]
        public void HandlersAnswerBadRequestsWithErrors()
        {
            App.Get("/view/9999/x", HttpStatusCode.NotFound);
            App.Get("/dl/9999/x", HttpStatusCode.NotFound);
            App.Get("/api/get-sharing-files/9999/x", HttpStatusCode.NotFound);
            App.Get("/api/get-sharing-files/" + shared.Note.Url, (HttpStatusCode)406);
            App.Get("/dl/" + shared.Photos.Url + "/sub", HttpStatusCode.UnsupportedMediaType);
            Assert.Equal(HttpStatusCode.BadRequest, Upload("../escape.txt", "/", "x").StatusCode);
            Assert.Equal(HttpStatusCode.BadRequest, Upload("escape.txt", "/view/" + shared.Photos.Url + "/../..", "x").StatusCode);
            Assert.False(File.Exists(Path.Combine(shared.Dir, "escape.txt")));
            // A handler that throws answers 500, and the server goes on.
            App.Get("/view/not-a-number", HttpStatusCode.InternalServerError);
            Assert.Equal("hello", App.Get("/view/" + shared.Note.Url));
        }

        [Fact]
        public void SendClipboardWithoutAWindowHandleIsRefused()
        {
            CoreServer.Current.MainPage = new MainPage();
            try
            {
                Assert.Equal(HttpStatusCode.Forbidden, App.Send(HttpMethod.Post, "/api/send-clipboard", "x").StatusCode);
            }
            finally
            {
                CoreServer.Current.MainPage = App.Page;
            }
        }
    }
}
