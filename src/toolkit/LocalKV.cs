/*
 * Holds the application's settings in one lazily created, process-wide instance. Stored fields
 * load from files under the user's application data folder at construction, and the store writes a
 * field back only when a value is posted to it. Fields built with new() live only in memory.
 */
using System;
using System.IO;
using System.Windows.Forms;

namespace torvolin.common.toolkit
{
public class LocalKV
{
    private static LocalKV? current = null;
    private static readonly object padlock = new ();

    public static LocalKV Current
    {
        get
        {
            // The lock stops two threads that read Current at the same moment from each building a
            // separate instance with its own fields.
            lock (padlock)
            {
                return current ??= new LocalKV();
            }
        }
    }
    
    readonly LocalStore store = new LocalStore(Path.Combine(Application.UserAppDataPath, "db"));

    public ObservableField<bool> UploadEnabled;
    public ObservableField<bool> ClipboardEnabled;
    public ObservableField<bool> OnSharingFilesChanged = new(false);
    
    public ObservableField<string> LocalStorageDirectory;
    public ObservableField<string> ClipboardData = new("");
    public ObservableField<int> Port;
    public ObservableField<string> SharingFilesCache;
    public ObservableField<bool> IPv6;
    public ObservableField<string> MachineID;
    public ObservableField<string> Token;
    public ObservableField<string> ApiServer;

    LocalKV()
    {
        UploadEnabled = store.CreateBool("uploadEnabled", true);
        ClipboardEnabled = store.CreateBool("clipboardEnabled", true);
        LocalStorageDirectory = store.CreateString("localStorageDirectory", Environment.GetFolderPath(Environment.SpecialFolder.Personal));
        Port = store.CreateInt("port", 4444);
        SharingFilesCache = store.CreateString("sharingFilesCache", "[]");
        IPv6 = store.CreateBool("ipv6", false);
        // With no stored file, the default is the network hardware address, and it is saved only
        // once a value is posted.
        MachineID = store.CreateStringSecret("1JD8G3L", NetX.GetMacAddress());
        Token = store.CreateStringSecret("3K9AMPZ", "");
        ApiServer = store.CreateStringSecret("9A75MLSJV", "https://api.fileshare.example");
    }
}
}
