using System.Linq;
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
            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, AutoSize = true };
            buttons.Controls.AddRange(new Control[] { addFiles, addFolder });

            // The Fill control goes first, so it takes what the docked bars leave.
            Controls.AddRange(new Control[] { list, addresses, buttons });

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

        void StartServer()
        {
            CoreServer.Current.MainPage = this;
            CoreServer.Current.Start();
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
