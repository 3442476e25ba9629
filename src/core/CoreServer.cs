/*
 * Runs a local HTTP server that serves a web page unpacked from an embedded zip. Through it,
 * clients can browse and download shared files and folders, upload files, and read or set the host
 * clipboard. CoreServer is a lazily created singleton whose constructor registers routes, opens
 * the zip in memory, restores SharingFiles from the LocalKV cache and reseeds the SharingFile ID
 * counter. Item URLs take the form "<id>/<name>/<relative path>": the id is matched against
 * SharingFiles, and IsWithin keeps resolved subpaths under the shared folder.
 * SharingFile.CreateFromPath builds the records carrying the URL, size text, MIME type and
 * thumbnail key that the template, JSON API and list view use.
 */
using Ionic.Zip;
using torvolin.common.lang;
using torvolin.common.toolkit;
using torvolin.Properties;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Windows.Forms;

namespace torvolin.common.core
{
    public class CoreServer
    {
        private readonly HttpServer server;
        public readonly int Port;

        /// <summary>
        /// memoryStream backs webZipFile, and both stay open for the server's lifetime because
        /// entries are read per request; Stop closes them.
        /// </summary>
        private readonly MemoryStream memoryStream;
        private readonly ZipFile webZipFile;

        /// <summary>
        /// Stop sets this back to null, so the next Current call builds a fresh server that
        /// re-reads the port and the cached file list.
        /// </summary>
        private static CoreServer current = null;
        private static readonly object padlock = new object();

        /// <summary>
        /// Assigned from outside; ApiSendClipboard and ApiUpload use it to reach the UI thread, so
        /// it must be set before clients hit those routes.
        /// </summary>
        public MainPage MainPage;

        public static CoreServer Current
        {
            get {
                // Ensure that the lock is released if an exception is thrown.
                lock (padlock)
                {
                    // The null check sits inside the lock so that concurrent first callers create
                    // only one instance.
                    if (current == null)
                    {
                        current = new CoreServer();
                    }

                    return current;
                }
            }
        }

        /// <summary>
        /// Top-level shared entries; their IDs are the first path segment in /view/, /dl/ and
        /// /api/get-sharing-files/ URLs.
        /// </summary>
        public readonly List<SharingFile> SharingFiles = new List<SharingFile>();

        private CoreServer()
        {
            // The port is read once here; a changed port takes effect only after Stop and a new
            // Current.
            Port = LocalKV.Current.Port.Value;
            server = new HttpServer(Port);
            server.HandleMultiRequestFunc("/api/get-sharing-files/", ApiGetSharingFiles);
            server.HandleFunc("/api/get-upload-enabled", ApiGetUploadEnabled);
            server.HandleFunc("/api/get-clipboard-enabled", ApiGetClipboardEnabled);
            server.HandleFunc("/api/get-clipboard-data", ApiGetClipboardData);
            server.HandleFunc("/api/send-clipboard", ApiSendClipboard);
            server.HandleMultiRequestFunc("/dl/", Download);
            server.HandleMultiRequestFunc("/view/", View);
            server.HandleFunc("/api/upload", ApiUpload);
            // "/" is registered with both methods: HomePage renders the template, and Res serves
            // embedded zip entries looked up by URL path.
            server.HandleFunc("/", HomePage);

            server.HandleMultiRequestFunc("/", Res);

            memoryStream = new MemoryStream(Resources.web);
            webZipFile = ZipFile.Read(memoryStream);


            // Whenever true is posted to OnSharingFilesChanged, the whole SharingFiles list is
            // saved to SharingFilesCache, which the block below reads back on the next
            // construction.
            LocalKV.Current.OnSharingFilesChanged.ObserveForever((b) =>
            {
                if (b)
                {
                    LocalKV.Current.SharingFilesCache.PostValue(JsonConvert.SerializeObject(SharingFiles));
                }
            });

            // Any failure here, such as a missing cache or invalid JSON, is swallowed, leaving the
            // list empty and the ID counter at 0, so the first generated ID is 1.
            try
            {
                var sharingFiles = JsonConvert.DeserializeObject<List<SharingFile>>(LocalKV.Current.SharingFilesCache.Value);
                SharingFiles.AddRange(sharingFiles);

                // The counter is seeded past the highest restored ID: cached IDs 3, 7 and 5 give
                // maxID 7, SetupIncrement stores 8, and the next GenerateID returns 9, so new IDs
                // never collide with restored ones.
                int maxID = 0;
                foreach (var item in sharingFiles)
                {
                    if (item.ID>maxID)
                    {
                        maxID = item.ID;
                    }
                }
                SharingFile.SetupIncrement(maxID);
            }
            catch (Exception)
            {
            }
        }

        private void HomePage(HttpListenerResponse res,HttpListenerRequest r)
        {
            RespondTemplate(res, "", SharingFiles);
        }

        /// <summary>
        /// Fills Go-template-style markers in the zipped index.html by plain string splitting, in a
        /// fixed order: clipboard block, upload block, location block, then the repeated items
        /// block. Text between blocks is always kept, and a block is kept only when its condition
        /// holds. Each step continues from the remainder of the previous split, so the template's
        /// markers must appear in exactly this order.
        /// </summary>
        private void RespondTemplate(HttpListenerResponse res,string location,List<SharingFile> items)
        {
            var index = webZipFile["/index.html"];

            res.ContentType = "text/html";

            // The whole entry is copied into memory so it can be decoded as one UTF-8 string.
            var ms = new MemoryStream();
            using (var reader = index.OpenReader())
            {
                FileX.CopyStreamTo(ms, reader);
            }

            //Clipboard
            var clipboardStart = StringX.SplitOnce(Encoding.UTF8.GetString(ms.ToArray()), "{{if .ClipboardEnabled}}");
            var html = clipboardStart[0];//head
            var clipboardEnd = StringX.SplitOnce(clipboardStart[1], "{{end}}");//Clipboard / Move On to Upload
            if (LocalKV.Current.ClipboardEnabled.Value)
            {
                // Clipboard text can come from any client through ApiSendClipboard, so it is
                // HTML-encoded before being inserted into the page.
                html += clipboardEnd[0].Replace("{{.ClipboardData}}", WebUtility.HtmlEncode(LocalKV.Current.ClipboardData.Value));
            }

            //Upload
            var uploadStart = StringX.SplitOnce(clipboardEnd[1], "{{if .UploadEnabled}}");
            html += uploadStart[0];
            var uploadEnd = StringX.SplitOnce(uploadStart[1], "{{end}}");
            if (LocalKV.Current.UploadEnabled.Value)
            {
                html += uploadEnd[0];
            }

            //Location
            var locationStart = StringX.SplitOnce(uploadEnd[1], "{{if ne .Location \"\"}}");
            html += locationStart[0];
            var locationEnd = StringX.SplitOnce(locationStart[1], "{{end}}");
            if (!string.IsNullOrEmpty(location))
            {
                html += locationEnd[0].Replace("{{.Location}}", location);
            }

            //Items
            var itemsStart = StringX.SplitOnce(locationEnd[1], "{{range .SharedItems}}");
            html += itemsStart[0];
            var itemsEnd = StringX.SplitOnce(itemsStart[1], "{{end}}");
            // The block between the range marker and its end is copied once per item. A Thumbnail
            // of "archive.png" becomes "/res/img/archive.svg", while images point at "/view/" plus
            // their Url, so the picture itself serves as the thumbnail.
            foreach (var item in items)
            {
                var form = itemsEnd[0];
                var image = "/res/img/" + item.Thumbnail.Replace(".png", ".svg");
                if (item.Thumbnail == "image.png")
                {
                    image = "/view/" + item.Url;
                }
                form = form.Replace("{{.Image}}", image);
                form = form.Replace("{{.Url}}", item.Url);
                form = form.Replace("{{.Name}}", item.Name);
                form = form.Replace("{{.Size}}", item.Size);
                html += form;
            }
            html += itemsEnd[1];

            //replace lang strs
            html = html.Replace("{{str \"app_name\"}}", MyStrings.AppName);
            html = html.Replace("{{str \"clipboard\"}}", MyStrings.Clipboard);
            html = html.Replace("{{str \"copy\"}}", MyStrings.Copy);
            html = html.Replace("{{str \"send\"}}", MyStrings.Send);
            html = html.Replace("{{str \"shared_files\"}}", MyStrings.SharedFiles);
            html = html.Replace("{{str \"download\"}}", MyStrings.Download);
            res.WriteHtml(html);
        }

        private void ApiGetClipboardData(HttpListenerResponse res, HttpListenerRequest r)
        {
            if (!LocalKV.Current.ClipboardEnabled.Value)
            {
                res.ErrorHtml("clipboard is disabled", 403);
                return;
            }
            res.WritePlainText(LocalKV.Current.ClipboardData.Value);
        }

        /// <summary>
        /// Clipboard.SetText must run on the UI thread, so the call is marshalled through
        /// MainPage.Invoke. That works only while the window handle exists and the form is not
        /// disposed; otherwise the handler answers 403. The stored ClipboardData is updated only
        /// after the system clipboard call returns.
        /// </summary>
        private void ApiSendClipboard(HttpListenerResponse res, HttpListenerRequest r)
        {
            if (!LocalKV.Current.ClipboardEnabled.Value)
            {
                res.ErrorHtml("clipboard is disabled", 403);
                return;
            }
            var data = r.ReadBodyString();
            if (MainPage.IsHandleCreated && !MainPage.IsDisposed)
            {
                MainPage.Invoke((MethodInvoker)delegate
                    {
                        Clipboard.SetText(data);
                    });
                LocalKV.Current.ClipboardData.PostValue(data);
                return;
            }
            res.ErrorHtml("application currently doesn't have access to system clipboard", 403);
        }

        private void ApiGetClipboardEnabled(HttpListenerResponse res, HttpListenerRequest r)
        {
            // bool.ToString gives "True" or "False", so the text is lower-cased to "true" or
            // "false".
            res.WritePlainText(LocalKV.Current.ClipboardEnabled.Value.ToString().ToLower());
        }

        /// <summary>
        /// The request body is the raw file content, and the file name and optional target folder
        /// arrive as URI-escaped headers. A target of the form
        /// "/view/&lt;id&gt;/&lt;name&gt;/&lt;sub&gt;" that names a shared directory puts the file
        /// inside that folder. Because that folder is already listed, no new top-level entry is
        /// added. Any other target, including an unknown id or a non-directory entry, falls back to
        /// LocalStorageDirectory.
        /// </summary>
        private void ApiUpload(HttpListenerResponse res, HttpListenerRequest r)
        {
            if (!LocalKV.Current.UploadEnabled.Value)
            {
                res.ErrorHtml("upload is disabled", 403);
                return;
            }
            var storageDir = LocalKV.Current.LocalStorageDirectory.Value;
            var alreadyExists = false;

            var targetDir = Uri.UnescapeDataString(r.Headers.Get("X-Target-Dir") ?? "");
            if (!string.IsNullOrEmpty(targetDir) && targetDir != "/")//trying to upload to a directory
            {
                var components = targetDir.TrimStartString("/view/");
                var id = int.Parse(components.SubBefore("/", components));
                foreach (var item in SharingFiles)
                {
                    if (item.ID==id)
                    {
                        if (item.Mime != "dir")
                        {
                            break;
                        }

                        // Two SubAfter calls drop the id and the name segments:
                        // "12/Photos/2021/raw" becomes "Photos/2021/raw", then "2021/raw", which
                        // is the path relative to the shared folder.
                        components = components.SubAfter("/", "");
                        components = components.SubAfter("/", "");

                        if (string.IsNullOrEmpty(components))
                        {
                            storageDir = item.Path;
                        }
                        else
                        {
                            storageDir = Path.Combine(item.Path, components);
                            // Subpaths such as "../other" that resolve outside the shared folder
                            // are rejected with 400.
                            if (!IsWithin(item.Path, storageDir))
                            {
                                res.ErrorHtml("invalid target directory", 400);
                                return;
                            }
                        }
                        alreadyExists = true;
                        break;
                    }
                }
            }

            var filename = Uri.UnescapeDataString(r.Headers.Get("X-File-Name") ?? "");
            // With no file name, the handler returns without writing a body or an error.
            if (string.IsNullOrEmpty(filename))
            {
                return;
            }
            Console.WriteLine(filename);
            // Path.Combine returns the second argument when it is rooted, so an absolute or ".."
            // file name can point anywhere; IsWithin rejects both cases.
            var target = Path.Combine(storageDir, filename);
            if (!IsWithin(storageDir, target))
            {
                res.ErrorHtml("invalid file name", 400);
                return;
            }
            // FileMode.Create overwrites an existing file with the same name.
            using (var fs = new FileStream(target, FileMode.Create))
            {
                FileX.CopyStreamTo(fs, r.InputStream);
            }

            if (!alreadyExists)
            {
                // Invoke blocks until the UI thread has added the list row, appended to
                // SharingFiles and triggered the cache save, so these all finish before "OK" is
                // sent.
                MainPage.Invoke((MethodInvoker)delegate
                {
                    var file = MainPage.AddSharingFileUI(target);
                    SharingFiles.Add(file);

                    LocalKV.Current.OnSharingFilesChanged.PostValue(true);
                });
            }

            res.WritePlainText("OK");
        }

        /// <summary>
        /// Serves /view/&lt;id&gt;[/&lt;name&gt;/&lt;sub&gt;]. A shared single file is served
        /// whatever path follows its id. For a shared directory, the subpath is resolved under it:
        /// a file is served directly, and a folder is rendered as a page listing its contents.
        /// Every break falls through to the 404 at the end.
        /// </summary>
        private void View(HttpListenerResponse res, HttpListenerRequest r)
        {
            var components = r.Url.LocalPath.TrimStartString("/view/");
            var id = int.Parse(components.SubBefore("/", components));
            foreach (var item in SharingFiles)
            {
                if (item.ID == id)
                {

                    //single file
                    if (item.Mime != "dir")
                    {
                        res.ServeFile(r, item.Path);
                        return;
                    }

                    //dir
                    var target = item.Path;
                    components = components.SubAfter("/", "");
                    components = components.SubAfter("/", "");
                    if (!string.IsNullOrEmpty(components))
                    {
                        target = Path.Combine(item.Path, components);
                        if (!IsWithin(item.Path, target))
                        {
                            break;
                        }
                    }

                    //view file
                    if (File.Exists(target))
                    {
                        res.ServeFile(r, target);
                        return;
                    }

                    //view directory
                    if (!Directory.Exists(target))
                    {
                        break;
                    }

                    if (webZipFile["index.html"]==null)
                    {
                        res.ErrorHtml("index.html not found" ,404);
                        return;
                    }

                    // Subfolders are listed before files. Each child takes a fresh ID from the
                    // shared counter, but its Url is built from the parent's ID and name, so links
                    // route back through this same shared entry.
                    var items = new List<SharingFile>();
                    foreach (var d in Directory.GetDirectories(target))
                    {
                        items.Add(SharingFile.CreateFromPath(d,item));
                    }
                    foreach (var file in Directory.GetFiles(target))
                    {
                        items.Add(SharingFile.CreateFromPath(file, item));
                    }

                    // The location shown on the page is "/<name>/<sub>", for example
                    // "/Photos/2021".
                    RespondTemplate(res, "/"+item.Name+"/" + components,items);
                    return;
                }
            }

            res.ErrorHtml("file not found: " + components, 404);
        }

        /// <summary>
        /// Follows the same lookup as View but adds an attachment Content-Disposition so browsers
        /// save the file. The name is percent-escaped, so "my file.txt" becomes "my%20file.txt". A
        /// resolved directory gets 415 instead of content.
        /// </summary>
        private void Download(HttpListenerResponse res, HttpListenerRequest r)
        {
            var components = r.Url.LocalPath.TrimStartString("/dl/");
            var id = int.Parse(components.SubBefore("/", components));
            foreach (var item in SharingFiles)
            {
                if (item.ID == id)
                {
                    //single file
                    if (item.Mime != "dir")
                    {
                        res.AddHeader("Content-Disposition", "attachment; filename=" + Uri.EscapeDataString(item.Name));
                        res.ServeFile(r, item.Path);
                        return;
                    }

                    //dir
                    var target = item.Path;
                    components = components.SubAfter("/", "");
                    components = components.SubAfter("/", "");
                    if (!string.IsNullOrEmpty(components))
                    {
                        target = Path.Combine(item.Path, components);
                        if (!IsWithin(item.Path, target))
                        {
                            break;
                        }
                    }

                    //download file
                    if (File.Exists(target))
                    {
                        res.AddHeader("Content-Disposition", "attachment; filename=" + Uri.EscapeDataString(Path.GetFileName(target)));
                        res.ServeFile(r, target);
                        return;
                    }

                    //download directory
                    if (Directory.Exists(target))
                    {
                        res.Error("downloading directory not supported yet", 415);
                        return;
                    }

                    break;
                }
            }

            res.ErrorHtml("file not found: " + components, 404);
        }

        private void ApiGetUploadEnabled(HttpListenerResponse res, HttpListenerRequest r)
        {
            res.WritePlainText(LocalKV.Current.UploadEnabled.Value.ToString().ToLower());
        }

        /// <summary>
        /// With nothing after the prefix, returns the top-level list as JSON. Otherwise it resolves
        /// "&lt;id&gt;/&lt;name&gt;/&lt;sub&gt;" under that shared directory and returns its
        /// immediate subfolders and files as JSON. A non-directory entry gets 406, and a path
        /// outside the folder or no longer present gets 404.
        /// </summary>
        private void ApiGetSharingFiles(HttpListenerResponse res, HttpListenerRequest r)
        {
            var components =  r.Url.LocalPath.TrimStartString("/api/get-sharing-files/");
            if (string.IsNullOrEmpty(components))
            {
                res.WriteJson(SharingFiles);
                return;
            }

            var id= int.Parse( components.SubBefore( "/" ,components));
 
            foreach (var item in SharingFiles)
            {
                if (item.ID==id)
                {
                    if (item.Mime !="dir")
                    {
                        res.ErrorHtml("requested file is not a directory:" + components, 406);
                        return;
                    }

                    var target = item.Path;
                    components = components.SubAfter("/","");
                    components = components.SubAfter("/", "");
                    if (!string.IsNullOrEmpty(components))
                    {
                        target = Path.Combine(item.Path, components);
                    }

                    // When no subpath is given, target equals item.Path and IsWithin passes
                    // through its equality case.
                    if (!IsWithin(item.Path, target) || !Directory.Exists(target))
                    {
                        res.ErrorHtml("directory doesn't exists any more:" + components, 404);
                        return;
                    }

                    var items = new List<SharingFile>();
                    foreach (var d in Directory.GetDirectories(target))
                    {
                        items.Add(SharingFile.CreateFromPath(d, item));
                    }
                    foreach (var file in Directory.GetFiles(target))
                    {
                        items.Add(SharingFile.CreateFromPath(file, item));
                    }
                    res.WriteJson(items);
                    return;
                }
            }

            res.ErrorHtml("base directory not found:" + components, 404);
        }

        /// <summary>
        /// Both paths are normalized with GetFullPath, which resolves "." and "..", and trailing
        /// separators are stripped. The target is accepted if it equals the root or starts with the
        /// root plus a separator, ignoring case. The separator check stops "C:\share2" from
        /// matching "C:\share", and "C:\share\..\win" resolves to "C:\win" and is rejected. An
        /// empty base means the current directory.
        /// </summary>
        private static bool IsWithin(string baseDir, string target)
        {
            try
            {
                var root = Path.GetFullPath(string.IsNullOrEmpty(baseDir) ? "." : baseDir).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
                var full = Path.GetFullPath(target).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
                return string.Equals(full, root, StringComparison.OrdinalIgnoreCase)
                    || full.StartsWith(root + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception)
            {
                // Paths GetFullPath cannot handle, such as ones with illegal characters, count as
                // outside.
                return false;
            }
        }

        /// <summary>
        /// Serves embedded web assets by looking up the URL's local path as a zip entry name; a
        /// path with no extension has "index.html" appended.
        /// </summary>
        private void Res(HttpListenerResponse res, HttpListenerRequest r)
        {
            var name = r.Url.LocalPath;
            if (FileX.GetExtension(name) =="")
            {
                name = Path.Combine(name, "index.html");
            }
            if (!webZipFile.ContainsEntry(name))
            {
                res.ErrorHtml("file not found: " + name, 404);
                return;
            }

            var entry = webZipFile[name];
            res.ContentType = FileX.GetMimeFromPath(name);
            // Content length is the uncompressed size because the entry is streamed out
            // decompressed.
            res.ContentLength64 = entry.UncompressedSize;
            using(var s = entry.OpenReader())
            {
                FileX.CopyStreamTo(res.OutputStream, s);
            }
        }

        public void Start()
        {
            server.Start();
        }

        /// <summary>
        /// Stops the listener, releases the zip and its stream, and clears the singleton; this
        /// instance cannot be restarted afterwards.
        /// </summary>
        public void Stop()
        {
            server.Stop();
            memoryStream.Close();
            webZipFile.Dispose();
            current = null;
        }
    }

    /// <summary>
    /// One shared or listed item, serialized to JSON both for the web API and for the LocalKV
    /// cache.
    /// </summary>
    public class SharingFile
    {
        [JsonProperty("id")]
        public int ID { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("path")]
        public string Path { get; set; }

        [JsonProperty("url")]
        public string Url { get; set; }

        [JsonProperty("mime")]
        public string Mime { get; set; }

        [JsonProperty("size")]
        public string Size { get; set; }

        [JsonProperty("length")]
        public long Length { get; set; }

        [JsonProperty("thumbnail")]
        public string Thumbnail { get; set; }

        /// <summary>
        /// Used when the cached list is deserialized with Json.NET.
        /// </summary>
        public SharingFile()
        {
        }


        /// <summary>
        /// The last ID handed out, shared by every SharingFile and guarded by padlock.
        /// </summary>
        private static int increment = 0;
        private static readonly object padlock = new object();

        private static int GenerateID()
        {
            lock(padlock)
            {
                increment++;
                return increment;
            }
        }

        /// <summary>
        /// Stores i + 1, so the next generated ID is i + 2.
        /// </summary>
        public static void SetupIncrement(int i)
        {
            lock(padlock)
            {
                increment = i + 1;
            }
        }

        /// <summary>
        /// Converts backslashes to '/', then tries the path as a file and then as a directory,
        /// throwing FileNotFoundException if it is neither. With baseDir, the Url is the base's
        /// "&lt;id&gt;/&lt;name&gt;" joined with the path after baseDir.Path. For example, base 4
        /// "Photos" at "C:\Photos" and child "C:\Photos\a.jpg" give "/a.jpg", trimmed to "a.jpg",
        /// for a Url of "4/Photos/a.jpg". This relies on path starting with a string as long as
        /// baseDir.Path.
        /// </summary>
        public static SharingFile  CreateFromPath(string path, SharingFile baseDir=null)
        {
            path = path.Replace("\\", "/");
            var info = new FileInfo(path);
            if (!info.Exists)
            {
                var dirInfo = new DirectoryInfo(path);
                if (!dirInfo.Exists)
                {
                    throw new FileNotFoundException();
                }

                // Directory entries get Length 0, no Size text, and their full path; a top-level
                // folder's Url is "<id>/<name>".
                var dir= new SharingFile
                {
                    ID = GenerateID(),
                    Name = dirInfo.Name,
                    Path = dirInfo.FullName,
                    Length = 0,
                    Mime = "dir",
                };
                if (baseDir!=null)
                {
                    dir.Url = FileX.JoinPaths(baseDir.ID + "/" + baseDir.Name, path.Substring(baseDir.Path.Length).TrimStart('/'));
                }
                else
                {
                    dir.Url = dir.ID + "/" + dir.Name;
                }
                dir.Thumbnail = "folder.png";

                return dir;
            }

            // File entries keep the slash-normalized path as given rather than a full path.
            var item = new SharingFile
            {
                ID = GenerateID(),
                Name = info.Name,
                Path = path,
                Length = info.Length,
            };

            item.Size = FileX.FormatFileSize(item.Length);
            item.Mime = FileX.GetMimeFromPath(path);
            if (baseDir != null)
            {
                item.Url = FileX.JoinPaths(baseDir.ID + "/" + baseDir.Name, path.Substring(baseDir.Path.Length).TrimStart('/'));
            }
            else
            {
                item.Url = FileX.JoinPaths(item.ID + "", item.Name);
            }

            if (item.Mime == "dir")
            {
                item.Thumbnail = "folder.png";
            }
            else if (item.Mime.StartsWith("image/"))
            {
                item.Thumbnail = "image.png";
            }
            else if (item.Mime.StartsWith("video/"))
            {
                item.Thumbnail = "video.png";
            }
            else if (item.Mime.StartsWith("audio/"))
            {
                item.Thumbnail = "audio.png";
            }
            else
            {
                // The fallback icon is chosen by extension. Each key must exist in
                // CreateSmallImageList and, with .png swapped for .svg, under /res/img/ for the
                // web page.
                var icon = "file.png";
                switch (FileX.GetExtension(item.Path))
                {
                    case ".apk":
                        icon = "android.png";
                        break;
                    case ".ipa":
                    case ".app":
                    case ".dmg":
                        icon = "apple.png";
                        break;
                    case ".zip":
                    case ".7z":
                    case ".rar":
                    case ".bz2":
                    case ".gz":
                    case ".iso":
                        icon = "archive.png";
                        break;
                    case ".doc":
                    case ".docx":
                        icon = "word.png";
                        break;
                    case ".xls":
                    case ".xlsx":
                        icon = "excel.png";
                        break;
                    case ".exe":
                        icon = "exe.png";
                        break;
                    case ".deb":
                    case ".rpm":
                        icon = "linux.png";
                        break;
                    case ".ppt":
                    case ".pptx":
                        icon = "ppt.png";
                        break;
                    case ".cmd":
                    case ".bat":
                        icon = "terminal.png";
                        break;
                    case ".txt":
                        icon = "text.png";
                        break;
                    case ".msi":
                    case ".msix":
                        icon = "windows.png";
                        break;
                    default:
                        break;
                }
                item.Thumbnail = icon;
            }



            return item;
        }

        public ListViewItem CreateListViewItem()
        {
            // Thumbnail serves as the image key, resolved against the list from
            // CreateSmallImageList, and Size fills the second column.
            return new ListViewItem(Name, Thumbnail) { SubItems = { Size } };
        }

        /// <summary>
        /// The 16×16 icons are keyed by the same names CreateFromPath stores in Thumbnail.
        /// </summary>
        public static ImageList CreateSmallImageList()
        {
            return new ImageList
            {
                ImageSize = new System.Drawing.Size(16, 16),
                Images = {
                            { "android.png", Resources.android },
                            { "file.png", Resources.file },
                            { "folder.png", Resources.folder },
                            { "image.png", Resources.image },
                            { "video.png", Resources.video },
                            { "audio.png", Resources.audio },
                            { "apple.png", Resources.apple },
                            { "archive.png", Resources.archive },
                            { "excel.png", Resources.excel },
                            { "linux.png", Resources.linux },
                            { "ppt.png", Resources.ppt },
                            { "terminal.png", Resources.terminal },
                            { "text.png", Resources.text },
                            { "windows.png", Resources.windows },
                            { "word.png", Resources.word },
                            { "exe.png", Resources.exe },
                 }
            };
        }
    }
}
