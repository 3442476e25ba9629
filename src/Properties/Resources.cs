using System.Drawing;
using System.IO;
using System.Reflection;

namespace torvolin.Properties
{
    /// <summary>
    /// The files embedded by torvolin.csproj: web.zip, the page's folder zipped at build time,
    /// and the list icons from Resources/.
    /// </summary>
    internal static class Resources
    {
        static Stream Open(string name)
        {
            return Assembly.GetExecutingAssembly().GetManifestResourceStream(name);
        }

        static Bitmap Icon(string name)
        {
            return new Bitmap(Open(name + ".png"));
        }

        internal static byte[] web
        {
            get
            {
                using (var ms = new MemoryStream())
                {
                    Open("web.zip").CopyTo(ms);
                    return ms.ToArray();
                }
            }
        }

        internal static Bitmap android => Icon("android");
        internal static Bitmap file => Icon("file");
        internal static Bitmap folder => Icon("folder");
        internal static Bitmap image => Icon("image");
        internal static Bitmap video => Icon("video");
        internal static Bitmap audio => Icon("audio");
        internal static Bitmap apple => Icon("apple");
        internal static Bitmap archive => Icon("archive");
        internal static Bitmap excel => Icon("excel");
        internal static Bitmap linux => Icon("linux");
        internal static Bitmap ppt => Icon("ppt");
        internal static Bitmap terminal => Icon("terminal");
        internal static Bitmap text => Icon("text");
        internal static Bitmap windows => Icon("windows");
        internal static Bitmap word => Icon("word");
        internal static Bitmap exe => Icon("exe");
    }
}
