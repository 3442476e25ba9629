// A stand-in for the account server that BaseApi signs in to, which can't be had here. It answers
// POST /userSignIn on the loopback port given on its command line, and nothing else.
using System;
using System.IO;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace torvolin.stubs
{
    public static class ApiServer
    {
        public static void Main(string[] args)
        {
            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + int.Parse(args[0]) + "/");
            listener.Start();
            Console.WriteLine("account server stand-in on http://127.0.0.1:" + args[0]);
            while (true)
            {
                Answer(listener.GetContext());
            }
        }

        static void Answer(HttpListenerContext context)
        {
            var r = context.Request;
            int status;
            object body;
            if (r.HttpMethod != "POST" || r.Url.AbsolutePath != "/userSignIn")
            {
                status = 404;
                body = new { code = 404, desc = "not found" };
            }
            else
            {
                var request = JObject.Parse(new StreamReader(r.InputStream, Encoding.UTF8).ReadToEnd());
                if (string.IsNullOrEmpty((string)request["account"]) || string.IsNullOrEmpty((string)request["password"]))
                {
                    status = 400;
                    body = new { code = 400, desc = "account and password are required" };
                }
                else
                {
                    status = 200;
                    body = new { token = Guid.NewGuid().ToString("N") };
                }
            }

            var bytes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(body));
            context.Response.StatusCode = status;
            context.Response.ContentType = "application/json";
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }
    }
}
