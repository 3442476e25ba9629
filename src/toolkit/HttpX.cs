using System.IO;
using System.Net;
using System.Text;
using Newtonsoft.Json;

namespace torvolin.common.toolkit
{
public static class HttpX
{
    public static void WriteHtml(this HttpListenerResponse res, string html)
    {
        res.Write("text/html; charset=utf-8", html);
    }

    public static void WritePlainText(this HttpListenerResponse res, string text)
    {
        res.Write("text/plain; charset=utf-8", text);
    }

    public static void WriteJson(this HttpListenerResponse res, object value)
    {
        res.Write("application/json; charset=utf-8", JsonConvert.SerializeObject(value));
    }

    public static void ErrorHtml(this HttpListenerResponse res, string message, int status)
    {
        res.StatusCode = status;
        res.WriteHtml("<!DOCTYPE html><html><body><h1>" + status + "</h1><p>" + WebUtility.HtmlEncode(message) + "</p></body></html>");
    }

    public static void Error(this HttpListenerResponse res, string message, int status)
    {
        res.StatusCode = status;
        res.WritePlainText(message);
    }

    public static void ServeFile(this HttpListenerResponse res, HttpListenerRequest r, string path)
    {
        if (!File.Exists(path))
        {
            res.ErrorHtml("file not found: " + r.Url.LocalPath, 404);
            return;
        }
        res.ContentType = FileX.GetMimeFromPath(path);
        using (var fs = File.OpenRead(path))
        {
            res.ContentLength64 = fs.Length;
            FileX.CopyStreamTo(res.OutputStream, fs);
        }
    }

    public static string ReadBodyString(this HttpListenerRequest r)
    {
        using (var reader = new StreamReader(r.InputStream, Encoding.UTF8))
        {
            return reader.ReadToEnd();
        }
    }

    static void Write(this HttpListenerResponse res, string contentType, string body)
    {
        var bytes = Encoding.UTF8.GetBytes(body);
        res.ContentType = contentType;
        res.ContentLength64 = bytes.Length;
        res.OutputStream.Write(bytes, 0, bytes.Length);
    }
}
}
