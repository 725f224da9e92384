// Stand-in for the Evritra support site (DDS): answers the program's DDM XML requests from a small data file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Xml.Linq;

namespace SupportSite
{
    /// <summary>
    /// The support site on a loopback HttpListener: /dds/services/entitlement, download, downloadProgress,
    /// regenerateUrl, usbProgress, and the recovery files under /files/ (HTTP Range "bytes=N-").
    /// Users and orders come from the data file: &lt;SupportSite&gt; with &lt;User id password/&gt; and
    /// &lt;Order id os serialNumber machineType owner state="active|expired|completed" folder/&gt;
    /// (folder relative to the data file).
    /// </summary>
    public class Site
    {
        #region Fields
        private readonly string prefix;
        private readonly string dataFolder;
        private readonly List<XElement> users;
        private readonly List<XElement> orders;
        private readonly HttpListener listener = new HttpListener();
        private readonly object locker = new object();
        // session id -> user id
        private readonly Dictionary<string, string> sessions = new Dictionary<string, string>();
        // order id -> session id downloading it
        private readonly Dictionary<string, string> downloads = new Dictionary<string, string>();
        // file token -> order id and file name
        private readonly Dictionary<string, string[]> tokens = new Dictionary<string, string[]>();
        #endregion

        #region Constructor
        /// <summary>
        /// Reads the data file; Start() begins listening.
        /// </summary>
        /// <param name="prefix">Loopback listener prefix, e.g. http://127.0.0.1:8085/ (also the base of the file URLs).</param>
        /// <param name="dataFile">Path of the data file.</param>
        public Site(string prefix, string dataFile)
        {
            this.prefix = prefix;
            XElement data = XElement.Load(dataFile);
            users = data.Elements("User").ToList();
            orders = data.Elements("Order").ToList();
            dataFolder = Path.GetDirectoryName(Path.GetFullPath(dataFile));
            listener.Prefixes.Add(prefix);
        }
        #endregion

        #region Methods
        /// <summary>
        /// Starts listening and answering on a background thread.
        /// </summary>
        public void Start()
        {
            listener.Start();
            new Thread(Listen) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Stops listening.
        /// </summary>
        public void Stop()
        {
            listener.Close();
        }

        private void Listen()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return; // the listener was stopped
                }
                ThreadPool.QueueUserWorkItem(_ => Handle(context));
            }
        }

        private void Handle(HttpListenerContext context)
        {
            string path = context.Request.Url.AbsolutePath;
            try
            {
                if (path.StartsWith("/files/", StringComparison.Ordinal))
                {
                    ServeFile(context);
                    return;
                }
                string body = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
                XElement answer;
                lock (locker)
                {
                    answer = Answer(path, XElement.Parse(body));
                }
                if (answer == null)
                {
                    context.Response.StatusCode = 404;
                    context.Response.Close();
                    return;
                }
                byte[] bytes = Encoding.UTF8.GetBytes(answer.ToString());
                context.Response.ContentType = "text/xml; charset=utf-8";
                context.Response.ContentLength64 = bytes.Length;
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
            catch (Exception ex)
            {
                Console.WriteLine("bad request " + path + ": " + ex.Message);
                try
                {
                    context.Response.StatusCode = 400;
                    context.Response.Close();
                }
                catch (Exception)
                {
                    context.Response.Abort();
                }
            }
        }

        private XElement Answer(string path, XElement request)
        {
            switch (path)
            {
                case "/dds/services/entitlement":
                    return Entitlement(request.Element("Entitlement"));
                case "/dds/services/download":
                    return Download((string)request.Element("EntitlementResponse")?.Element("sessionId"), request.Element("downloadRequest"));
                case "/dds/services/regenerateUrl":
                    return RegenerateUrl(request.Element("regenerateUrlRequest"));
                case "/dds/services/downloadProgress":
                    Console.WriteLine("downloadProgress: " + Describe(request.Element("downloadProgressRequest")));
                    return new XElement("DDM", new XElement("downloadProgressResponse", new XElement("Code", 0)));
                case "/dds/services/usbProgress":
                    Console.WriteLine("usbProgress: " + Describe(request.Element("usbProgressRequest")));
                    return new XElement("DDM", new XElement("usbProgressResponse", new XElement("Code", 0)));
                default:
                    return null;
            }
        }

        // 0 + new session + active orders; 201 unknown user or wrong password; 202 no active orders.
        private XElement Entitlement(XElement entitlement)
        {
            string user = (string)entitlement?.Element("evritraID");
            string password = (string)entitlement?.Element("password");
            XElement entry = users.FirstOrDefault(x => (string)x.Attribute("id") == user);
            List<XElement> active = orders.Where(x => (string)x.Attribute("owner") == user && (string)x.Attribute("state") == "active").ToList();
            int code = entry == null || (string)entry.Attribute("password") != password ? 201 : active.Count == 0 ? 202 : 0;
            string sessionId = null;
            if (code == 0)
            {
                sessionId = Guid.NewGuid().ToString("N");
                sessions[sessionId] = user;
            }
            Console.WriteLine("entitlement " + user + ": " + code);
            return new XElement("DDM", new XElement("EntitlementResponse",
                new XElement("code", code),
                sessionId == null ? null : new XElement("sessionId", sessionId),
                code != 0 ? null : new XElement("ActiveOrders", active.Select(x => new XElement("ActiveOrders",
                    new XElement("id", (string)x.Attribute("id")),
                    new XElement("os", (string)x.Attribute("os")),
                    new XElement("serialNumber", (string)x.Attribute("serialNumber")),
                    new XElement("machineType", (string)x.Attribute("machineType")))))));
        }

        // 0 + the order's files; 301 expired, 302 completed, 303 not the user's, 304 unknown session,
        // 305 downloaded by another session (unless Force is 1).
        private XElement Download(string sessionId, XElement downloadRequest)
        {
            string orderId = (string)downloadRequest?.Element("ID");
            int force = (int?)downloadRequest?.Element("Force") ?? 0;
            XElement order = Order(orderId);
            string state = (string)order?.Attribute("state");
            int code;
            if (sessionId == null || !sessions.TryGetValue(sessionId, out string user))
            {
                code = 304;
            }
            else if (order == null || (string)order.Attribute("owner") != user)
            {
                code = 303;
            }
            else if (state == "expired")
            {
                code = 301;
            }
            else if (state == "completed")
            {
                code = 302;
            }
            else if (downloads.TryGetValue(orderId, out string other) && other != sessionId && force != 1)
            {
                code = 305;
            }
            else
            {
                downloads[orderId] = sessionId;
                code = 0;
            }
            Console.WriteLine("download " + orderId + " (force " + force + "): " + code);
            return new XElement("DDM", new XElement("DownloadResponse",
                new XElement("Code", code),
                code != 0 ? null : new XElement("Recovery", new XElement("FileList",
                    Directory.GetFiles(Folder(order)).OrderBy(x => x, StringComparer.Ordinal).Select(x => new XElement("File",
                        new XElement("Name", Path.GetFileName(x)),
                        new XElement("ISOLevelMD5", MD5Of(x)),
                        new XElement("Source", Source(orderId, Path.GetFileName(x))),
                        new XElement("Size", new FileInfo(x).Length / 1024.0)))))));
        }

        // 0 + a fresh Source for the order's file; 3 when there is no such file.
        private XElement RegenerateUrl(XElement regenerateRequest)
        {
            string orderId = (string)regenerateRequest?.Element("ID");
            string name = (string)regenerateRequest?.Element("FileName");
            XElement order = Order(orderId);
            bool found = order != null && name != null && File.Exists(Path.Combine(Folder(order), name));
            Console.WriteLine("regenerateUrl " + orderId + " " + name + ": " + (found ? 0 : 3));
            return new XElement("DDM", new XElement("RegenerateUrlResponse",
                new XElement("Code", found ? 0 : 3),
                found ? new XElement("Source", Source(orderId, name)) : null));
        }

        // The bytes of a file whose token was handed out (403 otherwise), from byte N for "Range: bytes=N-".
        private void ServeFile(HttpListenerContext context)
        {
            string[] file;
            lock (locker)
            {
                tokens.TryGetValue(context.Request.QueryString["token"] ?? string.Empty, out file);
            }
            string path = file == null ? null : Path.Combine(Folder(Order(file[0])), file[1]);
            HttpListenerResponse response = context.Response;
            if (path == null || !File.Exists(path))
            {
                response.StatusCode = path == null ? 403 : 404;
                response.Close();
                return;
            }
            using (FileStream stream = File.OpenRead(path))
            {
                string range = context.Request.Headers["Range"];
                long start = range == null ? 0 : long.Parse(range.Substring("bytes=".Length).Split('-')[0]);
                Console.WriteLine("file " + file[1] + " from byte " + start);
                if (range != null && start >= stream.Length)
                {
                    response.StatusCode = 416;
                    response.AddHeader("Content-Range", "bytes */" + stream.Length);
                    response.Close();
                    return;
                }
                if (range != null)
                {
                    response.StatusCode = 206;
                    response.AddHeader("Content-Range", "bytes " + start + "-" + (stream.Length - 1) + "/" + stream.Length);
                }
                response.ContentType = "application/octet-stream";
                response.ContentLength64 = stream.Length - start;
                stream.Seek(start, SeekOrigin.Begin);
                stream.CopyTo(response.OutputStream);
            }
            response.Close();
        }

        private XElement Order(string orderId)
        {
            return orders.FirstOrDefault(x => (string)x.Attribute("id") == orderId);
        }

        private string Folder(XElement order)
        {
            return Path.Combine(dataFolder, (string)order.Attribute("folder"));
        }

        private string Source(string orderId, string name)
        {
            string token = Guid.NewGuid().ToString("N");
            tokens[token] = new[] { orderId, name };
            return prefix + "files/" + Uri.EscapeDataString(orderId) + "/" + Uri.EscapeDataString(name) + "?token=" + token;
        }

        private static string MD5Of(string path)
        {
            using (MD5 md5 = MD5.Create())
            using (FileStream stream = File.OpenRead(path))
            {
                return BitConverter.ToString(md5.ComputeHash(stream)).Replace("-", string.Empty).ToLowerInvariant();
            }
        }

        private static string Describe(XElement request)
        {
            return request == null ? "(empty)" : string.Join(", ", request.Elements().Select(x => x.Name + "=" + x.Value));
        }
        #endregion
    }
}
