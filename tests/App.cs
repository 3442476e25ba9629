using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using torvolin.common.core;
using torvolin.common.toolkit;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace torvolin.Tests
{
    /// <summary>
    /// The program as Program.Main runs it: one window on its own STA thread, serving on a free
    /// loopback port, with settings and storage in a new temp folder (set before LocalKV is read).
    /// </summary>
    static class App
    {
        public static readonly string Root = Path.Combine(Path.GetTempPath(), "torvolin-tests-" + Guid.NewGuid().ToString("N"));
        public static readonly HttpClient Client = new HttpClient();
        static MainPage page;

        static App()
        {
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Root, "config"));
            Environment.SetEnvironmentVariable("TORVOLIN_HOST", "127.0.0.1");
        }

        public static MainPage Page
        {
            get
            {
                lock (Client)
                {
                    if (page == null) Start();
                    return page;
                }
            }
        }

        static void Start()
        {
            LocalKV.Current.Port.PostValue(FreePort());
            LocalKV.Current.LocalStorageDirectory.PostValue(Folder("storage"));
            var shown = new ManualResetEventSlim();
            var thread = new Thread(() =>
            {
                page = new MainPage();
                page.Shown += (s, e) => shown.Set();
                Application.Run(page);
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.IsBackground = true;
            thread.Start();
            Assert.True(shown.Wait(TimeSpan.FromSeconds(60)), "the window did not show");
        }

        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public static string Folder(string name)
        {
            return Directory.CreateDirectory(Path.Combine(Root, name)).FullName;
        }

        public static T OnUi<T>(Func<T> fn)
        {
            return (T)Page.Invoke(fn);
        }

        public static string[] ListedNames()
        {
            return OnUi(() => Page.list.Items.Cast<ListViewItem>().Select(i => i.Text).ToArray());
        }

        /// <summary>
        /// Shares path as the window's buttons do, and returns the new item.
        /// </summary>
        public static SharingFile Share(string path)
        {
            return OnUi(() =>
            {
                Page.Share(path);
                return CoreServer.Current.SharingFiles.Last();
            });
        }

        public static HttpResponseMessage Send(HttpMethod method, string path, string? body = null, int? port = null)
        {
            _ = Page;
            var request = new HttpRequestMessage(method, "http://127.0.0.1:" + (port ?? LocalKV.Current.Port.Value) + path);
            if (body != null) request.Content = new StringContent(body);
            return Client.SendAsync(request).Result;
        }

        public static string Get(string path, HttpStatusCode status = HttpStatusCode.OK)
        {
            var response = Send(HttpMethod.Get, path);
            Assert.Equal(status, response.StatusCode);
            return response.Content.ReadAsStringAsync().Result;
        }
    }
}
