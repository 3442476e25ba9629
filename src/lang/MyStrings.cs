namespace torvolin.common.lang
{
    public static class MyStrings
    {
        public const string AppName = "Torvolin";
        public const string Clipboard = "Clipboard";
        public const string Copy = "Copy";
        public const string Send = "Send";
        public const string SharedFiles = "Shared files";
        public const string Download = "Download";
        public const string AddFiles = "Add files";
        public const string AddFolder = "Add folder";
        public const string Upload = "Upload";
        public const string StorageFolder = "Storage folder";
        public const string Port = "Port";
        public const string IPv6 = "IPv6";
        public const string Name = "Name";
        public const string Size = "Size";
    }
}
