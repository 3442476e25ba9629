using System.Linq;
using System.Net;
using System.Windows.Forms;
using torvolin.common.core;
using torvolin.common.lang;
using torvolin.common.toolkit;

namespace torvolin
{
    public class MainPage : Form
    {
        internal readonly ListView list = new ListView { Dock = DockStyle.Fill, View = View.Details, SmallImageList = SharingFile.CreateSmallImageList() };
        readonly TextBox addresses = new TextBox { Dock = DockStyle.Top, Multiline = true, ReadOnly = true, Height = 60 };
        internal readonly CheckBox upload = new CheckBox { Text = MyStrings.Upload, AutoSize = true };
        internal readonly CheckBox clipboard = new CheckBox { Text = MyStrings.Clipboard, AutoSize = true };
        internal readonly CheckBox ipv6 = new CheckBox { Text = MyStrings.IPv6, AutoSize = true };
        internal readonly NumericUpDown port = new NumericUpDown { Minimum = 1, Maximum = IPEndPoint.MaxPort, Width = 70 };
        readonly Label storage = new Label { AutoSize = true, Padding = new Padding(0, 6, 0, 0) };
        internal readonly TextBox clipboardText = new TextBox { Dock = DockStyle.Fill, Multiline = true, Height = 50 };
        internal readonly Button send = new Button { Text = MyStrings.Send, Dock = DockStyle.Right };

        public MainPage()
        {
            Text = MyStrings.AppName;
            Width = 640;
            Height = 480;
            list.Columns.Add(MyStrings.Name, 320);
            list.Columns.Add(MyStrings.Size, 100);

            var addFiles = new Button { Text = MyStrings.AddFiles, AutoSize = true };
            addFiles.Click += (s, e) =>
            {
                using (var dialog = new OpenFileDialog { Multiselect = true })
                {
                    if (dialog.ShowDialog(this) != DialogResult.OK) return;
                    foreach (var path in dialog.FileNames)
                    {
                        Share(path);
                    }
                }
            };
            var addFolder = new Button { Text = MyStrings.AddFolder, AutoSize = true };
            addFolder.Click += (s, e) =>
            {
                using (var dialog = new FolderBrowserDialog())
                {
                    if (dialog.ShowDialog(this) == DialogResult.OK) Share(dialog.SelectedPath);
                }
            };
            var pickStorage = new Button { Text = MyStrings.StorageFolder, AutoSize = true };
            pickStorage.Click += (s, e) =>
            {
                using (var dialog = new FolderBrowserDialog { SelectedPath = storage.Text })
                {
                    if (dialog.ShowDialog(this) == DialogResult.OK) LocalKV.Current.LocalStorageDirectory.PostValue(dialog.SelectedPath);
                }
            };

            Bind(upload, LocalKV.Current.UploadEnabled);
            Bind(clipboard, LocalKV.Current.ClipboardEnabled);
            Bind(ipv6, LocalKV.Current.IPv6);
            ipv6.CheckedChanged += (s, e) => ShowAddresses();
            LocalKV.Current.Port.Observe(port, (c, v) => c.Value = v);
            port.ValueChanged += (s, e) =>
            {
                LocalKV.Current.Port.PostValue((int)port.Value);
                CoreServer.Current.Stop();
                StartServer();
            };
            LocalKV.Current.LocalStorageDirectory.Observe(storage, (c, v) => c.Text = v);
            LocalKV.Current.ClipboardData.Observe(clipboardText, (c, v) => c.Text = v);
            send.Click += (s, e) => LocalKV.Current.ClipboardData.PostValue(clipboardText.Text);

            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, AutoSize = true };
            buttons.Controls.AddRange(new Control[] { addFiles, addFolder, upload, clipboard, ipv6, new Label { Text = MyStrings.Port, AutoSize = true, Padding = new Padding(0, 6, 0, 0) }, port, pickStorage, storage });
            var clipboardBar = new Panel { Dock = DockStyle.Bottom, Height = 50 };
            clipboardBar.Controls.AddRange(new Control[] { clipboardText, send });

            // The Fill control goes first, so it takes what the docked bars leave.
            Controls.AddRange(new Control[] { list, addresses, clipboardBar, buttons });

            Load += (s, e) =>
            {
                foreach (var file in CoreServer.Current.SharingFiles)
                {
                    list.Items.Add(file.CreateListViewItem());
                }
                StartServer();
            };
            FormClosed += (s, e) => CoreServer.Current.Stop();
        }

        static void Bind(CheckBox box, ObservableField<bool> field)
        {
            field.Observe(box, (c, v) => c.Checked = v);
            box.CheckedChanged += (s, e) => field.PostValue(box.Checked);
        }

        void StartServer()
        {
            CoreServer.Current.MainPage = this;
            CoreServer.Current.Start();
            ShowAddresses();
        }

        void ShowAddresses()
        {
            addresses.Lines = NetX.GetLocalIPAddresses(LocalKV.Current.IPv6.Value)
                .Select(ip => "http://" + (ip.Contains(":") ? "[" + ip + "]" : ip) + ":" + CoreServer.Current.Port + "/")
                .ToArray();
        }

        /// <summary>
        /// Adds the file or folder at path to the list and returns it; the caller shares it.
        /// </summary>
        public SharingFile AddSharingFileUI(string path)
        {
            var file = SharingFile.CreateFromPath(path);
            list.Items.Add(file.CreateListViewItem());
            return file;
        }

        internal void Share(string path)
        {
            CoreServer.Current.SharingFiles.Add(AddSharingFileUI(path));
            LocalKV.Current.OnSharingFilesChanged.PostValue(true);
        }
    }
}
