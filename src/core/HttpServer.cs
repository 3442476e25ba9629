using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using torvolin.common.toolkit;

namespace torvolin.common.core
{
    public class HttpServer
    {
        public delegate void Handler(HttpListenerResponse res, HttpListenerRequest r);

        private readonly HttpListener listener = new HttpListener();
        private readonly Dictionary<string, Handler> exactHandlers = new Dictionary<string, Handler>();
        private readonly List<KeyValuePair<string, Handler>> prefixHandlers = new List<KeyValuePair<string, Handler>>();

        public HttpServer(int port)
        {
            // "+" answers on every address; TORVOLIN_HOST narrows it, e.g. to 127.0.0.1 in tests.
            var host = Environment.GetEnvironmentVariable("TORVOLIN_HOST") ?? "+";
            listener.Prefixes.Add("http://" + host + ":" + port + "/");
        }

        /// <summary>
        /// Serves requests whose path is exactly path.
        /// </summary>
        public void HandleFunc(string path, Handler handler)
        {
            exactHandlers[path] = handler;
        }

        /// <summary>
        /// Serves requests whose path starts with prefix, tried in registration order after the
        /// exact paths.
        /// </summary>
        public void HandleMultiRequestFunc(string prefix, Handler handler)
        {
            prefixHandlers.Add(new KeyValuePair<string, Handler>(prefix, handler));
        }

        public void Start()
        {
            listener.Start();
            new Thread(Listen) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            listener.Close();
        }

        private void Listen()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                ThreadPool.QueueUserWorkItem(_ => Serve(context));
            }
        }

        private void Serve(HttpListenerContext context)
        {
            var res = context.Response;
            try
            {
                var handler = FindHandler(context.Request.Url.LocalPath);
                if (handler == null)
                {
                    res.ErrorHtml("not found", 404);
                }
                else
                {
                    handler(res, context.Request);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                try
                {
                    res.ErrorHtml(e.Message, 500);
                }
                catch (Exception)
                {
                }
            }
            finally
            {
                try
                {
                    res.Close();
                }
                catch (Exception)
                {
                }
            }
        }

        private Handler? FindHandler(string path)
        {
            if (exactHandlers.TryGetValue(path, out var handler))
            {
                return handler;
            }
            foreach (var pair in prefixHandlers)
            {
                if (path.StartsWith(pair.Key, StringComparison.Ordinal))
                {
                    return pair.Value;
                }
            }
            return null;
        }
    }
}
