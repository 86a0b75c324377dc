// Stand-in for the certificate authority's web service, for local runs and tests.
// Usage: mono CaService.exe PORT WORKDIR. Listens on http://127.0.0.1:PORT/ until killed.

using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web.Script.Serialization;

namespace CaService
{
    internal static class Program
    {
        private static readonly object Sync = new object();
        private static readonly JavaScriptSerializer Json = new JavaScriptSerializer();
        private static Endpoints endpoints;
        private static Authority authority;
        private static string filesDir;

        private static int Main(string[] args)
        {
            int port;
            if (args.Length != 2 || !int.TryParse(args[0], out port) || port < 1 || port > 65535)
            {
                Console.Error.WriteLine("usage: mono CaService.exe PORT WORKDIR");
                return 2;
            }

            string workDir = Path.GetFullPath(args[1]);
            filesDir = Path.Combine(workDir, "files");
            Directory.CreateDirectory(filesDir);

            string baseUrl = "http://127.0.0.1:" + port;
            Store store = Store.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "seed.json"),
                Path.Combine(workDir, "reports.jsonl"));
            authority = new Authority();
            endpoints = new Endpoints(store, authority, filesDir, baseUrl + "/files/");

            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(baseUrl + "/");
            listener.Start();
            Console.WriteLine("listening on " + baseUrl);
            Console.Out.Flush();

            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                ThreadPool.QueueUserWorkItem(_ => Serve(context));
            }
        }

        /// <summary>
        /// Folds repeated and trailing slashes, so "/Dscbulk//pendingdsclist/" becomes
        /// "/Dscbulk/pendingdsclist". The query string is dropped.
        /// </summary>
        private static string NormalizePath(string rawUrl)
        {
            string path = rawUrl ?? "/";
            int query = path.IndexOf('?');
            if (query >= 0)
            {
                path = path.Substring(0, query);
            }
            path = Regex.Replace(path, "/{2,}", "/");
            if (path.Length > 1 && path.EndsWith("/"))
            {
                path = path.TrimEnd('/');
            }
            return path.Length == 0 ? "/" : path;
        }

        private static void Serve(HttpListenerContext context)
        {
            HttpListenerRequest request = context.Request;
            string path = NormalizePath(request.RawUrl);
            int status;
            try
            {
                lock (Sync)
                {
                    status = Dispatch(context, request.HttpMethod, path);
                }
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("error on " + path + ": " + ex);
                status = 500;
                TryWriteJson(context.Response, 500, new Dictionary<string, object>
                {
                    { "status", "false" },
                    { "message", "Internal error: " + ex.Message },
                });
            }
            Console.Error.WriteLine(request.HttpMethod + " " + request.RawUrl + " -> " + status);
            context.Response.Close();
        }

        private static int Dispatch(HttpListenerContext context, string method, string path)
        {
            HttpListenerResponse response = context.Response;
            if (method == "GET" && path.StartsWith("/files/"))
            {
                string name = path.Substring("/files/".Length);
                string file = Path.Combine(filesDir, name);
                if (!Regex.IsMatch(name, "^[A-Za-z0-9_.-]+$") || name.Contains("..") || !File.Exists(file))
                {
                    return WriteJson(response, 404, NotFound());
                }
                string type = name.EndsWith(".pfx") ? "application/x-pkcs12" : "application/pkix-cert";
                return WriteBytes(response, 200, type, File.ReadAllBytes(file));
            }
            if (method == "GET" && path.StartsWith("/certs/"))
            {
                byte[] der = authority.ChainCertificate(path.Substring("/certs/".Length));
                if (der == null)
                {
                    return WriteJson(response, 404, NotFound());
                }
                return WriteBytes(response, 200, "application/pkix-cert", der);
            }

            Func<Call, object> handler = endpoints.Find(path);
            if (handler == null)
            {
                return WriteJson(response, 404, NotFound());
            }
            if (method != "POST")
            {
                return WriteJson(response, 405, Failure("Use POST for " + path + "."));
            }

            Call call = new Call(context.Request.ContentType, ReadBody(context.Request));
            if (!path.EndsWith("/getcsrfile") && !call.ParseJson(Json))
            {
                return WriteJson(response, 400, Failure("The request body is not a JSON object."));
            }
            return WriteJson(response, 200, handler(call));
        }

        private static byte[] ReadBody(HttpListenerRequest request)
        {
            using (MemoryStream buffer = new MemoryStream())
            {
                request.InputStream.CopyTo(buffer);
                return buffer.ToArray();
            }
        }

        private static Dictionary<string, object> NotFound()
        {
            return Failure("Not found.");
        }

        private static Dictionary<string, object> Failure(string message)
        {
            return new Dictionary<string, object> { { "status", "false" }, { "message", message } };
        }

        private static int WriteJson(HttpListenerResponse response, int status, object reply)
        {
            byte[] body = Encoding.UTF8.GetBytes(Json.Serialize(reply));
            return WriteBytes(response, status, "application/json; charset=utf-8", body);
        }

        private static void TryWriteJson(HttpListenerResponse response, int status, object reply)
        {
            try
            {
                WriteJson(response, status, reply);
            }
            catch (Exception)
            {
                // The reply may already be partly sent; nothing more can be done.
            }
        }

        private static int WriteBytes(HttpListenerResponse response, int status, string contentType, byte[] body)
        {
            response.StatusCode = status;
            response.ContentType = contentType;
            response.ContentLength64 = body.Length;
            response.OutputStream.Write(body, 0, body.Length);
            return status;
        }
    }

    /// <summary>
    /// One request as the endpoints see it: the raw body and, for JSON requests, its fields.
    /// </summary>
    internal sealed class Call
    {
        public Call(string contentType, byte[] body)
        {
            ContentType = contentType ?? "";
            Body = body;
        }

        public string ContentType { get; }

        public byte[] Body { get; }

        public Dictionary<string, object> Fields { get; private set; } = new Dictionary<string, object>();

        public bool ParseJson(JavaScriptSerializer json)
        {
            try
            {
                Fields = json.DeserializeObject(Encoding.UTF8.GetString(Body)) as Dictionary<string, object>;
            }
            catch (ArgumentException)
            {
                Fields = null;
            }
            catch (InvalidOperationException)
            {
                Fields = null;
            }
            return Fields != null;
        }

        /// <summary>
        /// The named field as text (names are case-sensitive), or "" when it is missing or null.
        /// </summary>
        public string Field(string name)
        {
            object value;
            if (!Fields.TryGetValue(name, out value) || value == null)
            {
                return "";
            }
            return Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
        }
    }
}
