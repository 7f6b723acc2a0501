// STAND-IN: not a real service. The base of the small servers in this folder that stand in, on
// 127.0.0.1 only, for the three insurance web services and the wrapper service, which can't be
// reached from here. Each keeps its state in memory, starting from its data file beside it.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Stubs
{
    public class StubRequest
    {
        public string Path;
        public string Text;
        public JObject Body;
        public NameValueCollection Headers;
        public NameValueCollection Query;

        public string Field(string name)
        {
            JToken t = Body == null ? null : Body.SelectToken(name);
            return t == null ? Query[name] : (string)t;
        }
    }

    /// <summary>A refusal: the HTTP status and the body that says why.</summary>
    public class StubError : Exception
    {
        public int Status;
        public JToken Reply;
        public StubError(int status, JToken reply) : base(reply.ToString()) { Status = status; Reply = reply; }
    }

    public abstract class StubServer
    {
        HttpListener m_Listener;
        public string Url;
        protected readonly object Lock = new object();
        protected JObject Data;
        protected readonly Random Rnd = new Random();
        protected readonly Dictionary<string, Func<StubRequest, JToken>> Routes = new Dictionary<string, Func<StubRequest, JToken>>(StringComparer.OrdinalIgnoreCase);
        int m_Counter = 1000;

        protected StubServer(string dataFile)
        {
            if (dataFile != null)
                Data = JObject.Parse(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, dataFile)));
        }

        /// <summary>Answers a request that reached no route, or broke a rule of the service.</summary>
        protected abstract JToken Refusal(string why);

        /// <summary>Port 0 takes a free one.</summary>
        public StubServer Start(int port)
        {
            if (port == 0)
            {
                TcpListener t = new TcpListener(IPAddress.Loopback, 0);
                t.Start();
                port = ((IPEndPoint)t.LocalEndpoint).Port;
                t.Stop();
            }
            Url = "http://127.0.0.1:" + port + "/";
            m_Listener = new HttpListener();
            m_Listener.Prefixes.Add(Url);
            m_Listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
            return this;
        }

        public void Stop()
        {
            m_Listener.Close();
        }

        void Serve()
        {
            while (m_Listener.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = m_Listener.GetContext(); }
                catch { return; }
                ThreadPool.QueueUserWorkItem(_ => Answer(ctx));
            }
        }

        void Answer(HttpListenerContext ctx)
        {
            int status = 200;
            JToken reply;
            try
            {
                StubRequest req = new StubRequest();
                req.Path = ctx.Request.Url.AbsolutePath.TrimEnd('/');
                req.Headers = ctx.Request.Headers;
                req.Query = ctx.Request.QueryString;
                using (StreamReader r = new StreamReader(ctx.Request.InputStream, Encoding.UTF8))
                    req.Text = r.ReadToEnd();
                if (req.Text.Trim().StartsWith("{"))
                    req.Body = JObject.Parse(req.Text);
                Func<StubRequest, JToken> route;
                if (!Routes.TryGetValue(req.Path, out route))
                    throw new StubError(404, Refusal("unknown path " + req.Path));
                lock (Lock)
                    reply = route(req);
            }
            catch (StubError e)
            {
                status = e.Status;
                reply = e.Reply;
            }
            catch (Exception e)
            {
                status = 400;
                reply = Refusal("bad request: " + e.Message);
            }
            byte[] bytes = Encoding.UTF8.GetBytes(reply.ToString(Formatting.None));
            ctx.Response.StatusCode = status;
            ctx.Response.ContentType = "application/json; charset=utf-8";
            ctx.Response.ContentLength64 = bytes.Length;
            ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
            ctx.Response.Close();
        }

        protected StubError Refuse(int status, string why)
        {
            return new StubError(status, Refusal(why));
        }

        protected string NewId(string prefix)
        {
            return prefix + (++m_Counter);
        }

        protected string NewCode()
        {
            return Rnd.Next(10000, 99999).ToString();
        }

        protected static string Today()
        {
            return DateTime.Now.ToString("yyyy-MM-dd");
        }

        /// <summary>A real PNG of the given text, as base64.</summary>
        protected static string Png(string text)
        {
            using (Bitmap bmp = new Bitmap(120, 40))
            using (Graphics g = Graphics.FromImage(bmp))
            using (Font font = new Font(FontFamily.GenericSansSerif, 14))
            using (MemoryStream ms = new MemoryStream())
            {
                g.Clear(Color.White);
                g.DrawString(text, font, Brushes.Black, 4, 8);
                bmp.Save(ms, ImageFormat.Png);
                return Convert.ToBase64String(ms.ToArray());
            }
        }

        /// <summary>A plain text document, as base64.</summary>
        protected static string Document(params string[] lines)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(string.Join(Environment.NewLine, lines)));
        }

        protected static JObject Find(JToken list, string key, string value)
        {
            foreach (JObject o in list)
                if ((string)o[key] == value)
                    return o;
            return null;
        }
    }
}
