// Stand-in for the game's server (the web API that APIManager calls): HTTP on 127.0.0.1 with in-memory
// profiles; depots from the map files, prices and store products from catalogue.json. Every reply is
// computed from the request and that state.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Threading;

namespace GameServer
{
    public partial class Server
    {
        internal static readonly JsonSerializerOptions JsonOptions = new JsonSerializerOptions { IncludeFields = true };

        private HttpListener _http;
        private readonly object _lock = new object();
        private readonly Random _rnd = new Random(1);
        private readonly Stopwatch _clock = Stopwatch.StartNew();
        private readonly List<Profile> _profiles = new List<Profile>();
        private readonly Dictionary<string, int> _receipts = new Dictionary<string, int>(); // store receipt -> profile id
        private int _jobIds, _dux;

        public int Port { get; private set; }
        public string ApiUrl { get { return "http://127.0.0.1:" + Port + "/cts"; } }
        public Catalogue Catalogue { get; private set; }
        public List<Depot> Depots { get; } = new List<Depot>();
        public List<Ferry> Ferries { get; } = new List<Ferry>();
        public IReadOnlyList<Profile> Profiles { get { return _profiles; } }
        // Lines /introduce/ shows as notes when set.
        public string Info;
        // The catalogue challenge runs from ChallengeStart for ChallengeLength seconds of Now.
        public double ChallengeStart, ChallengeLength;
        // Seconds since the server started.
        public double Now { get { return _clock.Elapsed.TotalSeconds; } }

        public static Server Start(int port, string mapsFolder, string cataloguePath = null)
        {
            Server s = new Server();
            s.Catalogue = Catalogue.Load(cataloguePath ?? Path.Combine(AppContext.BaseDirectory, "catalogue.json"));
            if (s.Catalogue.challenge != null)
            {
                s.ChallengeStart = s.Catalogue.challenge.start;
                s.ChallengeLength = s.Catalogue.challenge.length;
            }
            s.LoadMaps(mapsFolder);
            if (port == 0)
            {
                TcpListener t = new TcpListener(IPAddress.Loopback, 0);
                t.Start();
                port = ((IPEndPoint)t.LocalEndpoint).Port;
                t.Stop();
            }
            s.Port = port;
            s._http = new HttpListener();
            s._http.Prefixes.Add("http://127.0.0.1:" + port + "/");
            s._http.Start();
            new Thread(s.Loop) { IsBackground = true }.Start();
            return s;
        }

        public void Stop()
        {
            _http.Close();
        }

        public Profile FindProfile(int id)
        {
            return _profiles.Find(p => p.Id == id);
        }

        private void Loop()
        {
            while (true)
            {
                HttpListenerContext ctx;
                try { ctx = _http.GetContext(); }
                catch (Exception) { return; }
                Dictionary<string, object> reply;
                lock (_lock)
                {
                    try { reply = Handle(ctx.Request); }
                    catch (Exception e) { reply = Fail("errServer", "errorLong", e.Message); }
                }
                byte[] b = Encoding.UTF8.GetBytes(JsonSerializer.Serialize(reply, JsonOptions));
                try
                {
                    ctx.Response.ContentType = "application/json";
                    ctx.Response.ContentLength64 = b.Length;
                    ctx.Response.OutputStream.Write(b, 0, b.Length);
                    ctx.Response.Close();
                }
                catch (Exception) { return; } // stopped while replying
            }
        }

        // GET /cts/ENDPOINT/DATA/SERIAL/, or POST /cts/ENDPOINT/?serial=SERIAL with body "data=" + base64.
        private Dictionary<string, object> Handle(HttpListenerRequest rq)
        {
            string[] parts = rq.Url.AbsolutePath.Split('/', StringSplitOptions.RemoveEmptyEntries);
            string data = null, serial = rq.QueryString["serial"];
            if (rq.HttpMethod == "POST")
            {
                string body = new StreamReader(rq.InputStream).ReadToEnd();
                data = Uri.UnescapeDataString(body.StartsWith("data=") ? body.Substring(5) : body);
            }
            else if (parts.Length >= 4)
            {
                data = parts[2];
                serial = parts[3];
            }
            if (parts.Length < 2 || parts[0] != "cts") return Fail("errNoEndpoint");
            string json = data == null ? null : Encoding.UTF8.GetString(FromBase64(data));
            string off = Catalogue.offset;
            if (json == null || serial != Dux(MD5.HashData(Utf8(off + "SS" + json + off)))) return Fail("errIntegrity");
            Dictionary<string, object> q = (Dictionary<string, object>)Parse(json);
            string ep = parts[1];
            if (ep == "save") return SaveProfile(q);
            Profile p = FindProfile(Int(q, "id"));
            if (p == null) return Fail("errNoProfile");
            switch (ep)
            {
                case "introduce": return Introduce(p, q);
                case "getsave": return GetSave(p);
                case "putsave": return StoreSave(p, Str(q, "save"), Str(q, "ss")) ? Ok("savekey", p.SaveKey) : Fail("errIntegrity");
                case "buyitem": return BuyItem(p, Int(q, "itemid"));
                case "buyfuel": return BuyFuel(p, q);
                case "ad": case "pay": case "rate": return Spend(p, ep, q);
                case "challenge": return ChallengeInfo(p);
                case "iap": return Purchase(p, Str(q, "iapid"), Str(q, "receipt"));
                case "refundiap": return Refund(p, Str(q, "iapid"));
                case "stats": return Stats(p, q);
                case "jobs": return JobList(p, q);
                case "jobdest": case "takejob": return JobDestination(p, ep, q);
                case "finishjob": return FinishJob(p, Int(q, "jobid"));
            }
            return Fail("errNoEndpoint");
        }

        // ---- helpers: replies, request values, encodings

        private static Dictionary<string, object> Ok(params object[] kv)
        {
            Dictionary<string, object> d = new Dictionary<string, object> { { "status", "ok" } };
            for (int i = 0; i + 1 < kv.Length; i += 2) d[(string)kv[i]] = kv[i + 1];
            return d;
        }

        private static Dictionary<string, object> Fail(string error, params object[] kv)
        {
            Dictionary<string, object> d = Ok(kv);
            d["status"] = "fail";
            d["error"] = error;
            return d;
        }

        private static object Get(IDictionary<string, object> d, string k) => d != null && d.TryGetValue(k, out object v) ? v : null;
        private static int Int(IDictionary<string, object> d, string k) => Convert.ToInt32(Get(d, k) ?? 0, CultureInfo.InvariantCulture);
        private static string Str(IDictionary<string, object> d, string k) => Get(d, k) == null ? null : Convert.ToString(Get(d, k), CultureInfo.InvariantCulture);
        private static bool Bool(IDictionary<string, object> d, string k) => Convert.ToBoolean(Get(d, k) ?? false, CultureInfo.InvariantCulture);

        private static byte[] Utf8(string s) { return Encoding.UTF8.GetBytes(s); }
        private static string Dux(byte[] b) { return Convert.ToBase64String(b).Replace('+', '-').Replace('/', '_').TrimEnd('='); }

        private static byte[] FromBase64(string s)
        {
            s = s.Replace('-', '+').Replace('_', '/').TrimEnd('=');
            return Convert.FromBase64String(s.PadRight(s.Length + (4 - s.Length % 4) % 4, '='));
        }

        private static string Hex() { return Convert.ToHexStringLower(RandomNumberGenerator.GetBytes(8)); }

        // JSON text to Dictionary<string, object>, List<object>, string, long, double, bool or null.
        private static object Parse(string json)
        {
            using (JsonDocument doc = JsonDocument.Parse(json)) return ToObject(doc.RootElement);
        }

        private static object ToObject(JsonElement e)
        {
            switch (e.ValueKind)
            {
                case JsonValueKind.Object: return e.EnumerateObject().ToDictionary(p => p.Name, p => ToObject(p.Value));
                case JsonValueKind.Array: return e.EnumerateArray().Select(ToObject).ToList();
                case JsonValueKind.String: return e.GetString();
                case JsonValueKind.Number: return e.TryGetInt64(out long l) ? l : (object)e.GetDouble();
                case JsonValueKind.True: return true;
                case JsonValueKind.False: return false;
            }
            return null;
        }
    }
}
