// A stand-in for the remote HTTP services of the licensing client, which cannot be had here
// (see the gap map remote.md, sections 0b to 8 and 11). It listens on 127.0.0.1 only.
// - Licence servers always refuse: the floating licensing server (/v1/..., /v2/license/sync) and
//   the licence-granting calls of the cloud licensing API (seats, entitlement licence, ULF poll,
//   transactions and licence download) answer 403 or 404 with a body the client handles. Nothing
//   switches them to grant; they never answer 410, 448 or 5xx.
// - Sign-in (/core/api/login, /core/api/users/me) hands out a random bearer token per user.
// - The other services do their small real job from the data folder: config documents
//   (<data>/config/<env>.json), package ACL files (<data>/pacl/<name>.xml, ETag and 304),
//   the audit sink (<data>/audit.jsonl) and the analytics opt-out status (<data>/optout.json).
// One line per request (method, path, status) goes to stdout; bodies are never logged.
using System.Collections.Concurrent;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;

namespace Quabevia.Licensing.Stubs.RemoteServices
{
    public sealed class StandIn : IDisposable
    {
        const string k_Problem = "application/problem+json";
        const string k_Json = "application/json";
        const string k_Refused = "{\"title\":\"Forbidden\",\"detail\":\"Refused by local stand-in\",\"status\":403}";
        const string k_LeaseNotFound = "{\"title\":\"Not Found\",\"detail\":\"Lease token not found.\",\"status\":404}";
        const string k_NotFound = "{\"title\":\"Not Found\",\"status\":404}";
        const string k_UlfRefused = "{\"errors\":{},\"full_messages\":[\"Activation refused by local stand-in\"]}";
        static readonly Regex k_FileName = new Regex("^[A-Za-z0-9._-]+$");

        readonly string m_DataDir;
        readonly HttpListener m_Listener = new HttpListener();
        readonly ConcurrentDictionary<string, (string User, string CreatedAt)> m_Tokens = new();
        readonly object m_AuditLock = new object();

        StandIn(string dataDir, int[] ports)
        {
            m_DataDir = Path.GetFullPath(dataDir);
            Directory.CreateDirectory(m_DataDir);
            foreach (var port in ports)
                m_Listener.Prefixes.Add($"http://127.0.0.1:{port}/");
        }

        /// <summary>Starts serving every route on each of the given ports of 127.0.0.1.</summary>
        public static StandIn Start(string dataDir, params int[] ports)
        {
            if (ports == null || ports.Length == 0)
                throw new ArgumentException("At least one port is needed.", nameof(ports));
            var standIn = new StandIn(dataDir, ports);
            standIn.m_Listener.Start();
            _ = Task.Run(standIn.Loop);
            return standIn;
        }

        public void Dispose() => m_Listener.Close();

        async Task Loop()
        {
            while (m_Listener.IsListening)
            {
                HttpListenerContext context;
                try { context = await m_Listener.GetContextAsync(); }
                catch (Exception) { return; }
                _ = Task.Run(() => Handle(context));
            }
        }

        void Handle(HttpListenerContext context)
        {
            var request = context.Request;
            var response = context.Response;
            var path = request.Url.AbsolutePath;
            try
            {
                var (status, contentType, body) = Route(request, response, request.HttpMethod, path);
                response.StatusCode = status;
                if (contentType != null)
                    response.ContentType = contentType;
                if (body != null && request.HttpMethod != "HEAD")
                {
                    response.ContentLength64 = body.Length;
                    response.OutputStream.Write(body);
                }
                Console.WriteLine($"{request.HttpMethod} {path} {status}");
            }
            catch (Exception e)
            {
                Console.WriteLine($"{request.HttpMethod} {path} failed: {e.Message}");
            }
            finally
            {
                try { response.Close(); } catch (Exception) { }
            }
        }

        (int, string, byte[]) Route(HttpListenerRequest request, HttpListenerResponse response, string method, string path)
        {
            var segments = path.Trim('/').Split('/');
            switch (method, path)
            {
                // Floating licensing server (licence server: always refuses).
                case ("POST", "/v1/license/floating"):
                case ("POST", "/v1/license/borrow"):
                case ("HEAD", "/v1/license/borrow"):
                case ("POST", "/v1/activation/session"):
                case ("GET", "/v1/activation/entitlements/license"):
                case ("POST", "/v1/report/usage/products"):
                case ("POST", "/v2/license/sync"):
                case ("GET", "/v1/license/assigned"):
                case ("GET", "/v1/license/server"):
                // Cloud licensing API: seats and entitlement licence (licence server: always refuses).
                case ("GET", "/license/licenses/v1/seats"):
                case ("PATCH", "/license/licenses/v1/seats"):
                case ("POST", "/license/licenses/v1/context"):
                    return Text(403, k_Problem, k_Refused);
                // Cloud licensing API: ULF poll and licence download (licence server: always refuses).
                case ("POST", "/license/update/poll"):
                case ("POST", "/activation/license.fcgi"):
                    return Text(403, k_Json, k_UlfRefused);
                case ("POST", "/core/api/login"):
                    return Login(request);
                case ("GET", "/core/api/users/me"):
                    return UserInfo(request);
                case ("POST", "/v1/audit/entitlements"):
                    return Audit(request);
            }

            if (segments.Length == 4 && (method == "PUT" || method == "DELETE") && path.StartsWith("/v1/license/floating/")
                || segments.Length == 4 && method == "DELETE" && (path.StartsWith("/v1/license/borrow/") || path.StartsWith("/v1/activation/session/")))
                return Text(404, k_Problem, k_LeaseNotFound);
            if (segments.Length == 4 && method == "PUT" && path.StartsWith("/license/api/transactions/"))
                return Text(403, k_Json, k_UlfRefused);
            if (method == "GET" && segments.Length == 2 && segments[0] == "config" && k_FileName.IsMatch(segments[1]))
                return File(Path.Combine(m_DataDir, "config", segments[1] + ".json"), k_Json);
            if (method == "GET" && segments.Length == 7 && path.StartsWith("/identity/v1/users/") && path.EndsWith("/ccpa/irs/opt"))
                return File(Path.Combine(m_DataDir, "optout.json"), k_Json);
            if (method == "GET" && segments.Length == 2 && segments[0] == "pacl" && k_FileName.IsMatch(segments[1]) && segments[1].EndsWith(".xml"))
                return PackageAcl(request, response, Path.Combine(m_DataDir, "pacl", segments[1]));
            // Everything else, including the licence servers' package ACL routes
            // (/v1/packages/acl/*, /license/licenses/v1/packages/acl), is not found.
            return Text(404, k_Problem, k_NotFound);
        }

        static (int, string, byte[]) Text(int status, string contentType, string body) => (status, contentType, Encoding.UTF8.GetBytes(body));

        static (int, string, byte[]) File(string file, string contentType) =>
            System.IO.File.Exists(file) ? (200, contentType, System.IO.File.ReadAllBytes(file)) : Text(404, k_Problem, k_NotFound);

        static string ReadBody(HttpListenerRequest request)
        {
            using var reader = new StreamReader(request.InputStream, request.ContentEncoding ?? Encoding.UTF8);
            return reader.ReadToEnd();
        }

        (int, string, byte[]) Login(HttpListenerRequest request)
        {
            string user;
            try
            {
                // Only the username field is read, so any non-empty name gets a fresh token and
                // other fields such as a password are ignored, unlike a real sign-in service,
                // which checks credentials before issuing a token.
                using var document = JsonDocument.Parse(ReadBody(request));
                user = document.RootElement.TryGetProperty("username", out var name) ? name.GetString() : null;
            }
            catch (Exception) { user = null; }
            if (string.IsNullOrEmpty(user))
                return Text(400, k_Problem, "{\"title\":\"Bad Request\",\"detail\":\"A username is needed.\",\"status\":400}");

            var token = Convert.ToHexString(RandomNumberGenerator.GetBytes(24)).ToLowerInvariant();
            m_Tokens[token] = (user, DateTime.UtcNow.ToString("o"));
            // expires_in is always 3600, yet a token stays in m_Tokens and keeps working for as
            // long as the process runs.
            return Json(200, new Dictionary<string, object> { ["access_token"] = token, ["token_type"] = "Bearer", ["expires_in"] = 3600 });
        }

        (int, string, byte[]) UserInfo(HttpListenerRequest request)
        {
            var authorization = request.Headers["Authorization"];
            if (authorization == null || !authorization.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase))
                return Text(401, k_Problem, "{\"title\":\"Unauthorized\",\"detail\":\"A bearer token is needed.\",\"status\":401}");
            var token = authorization.Substring(7).Trim();
            // A token that was never issued is not rejected here, unlike a real identity service:
            // the token text itself becomes the user name and the creation time is now, so a
            // header of Bearer T yields name T and email T@localhost.
            var (user, createdAt) = m_Tokens.TryGetValue(token, out var known) ? known : (token, DateTime.UtcNow.ToString("o"));
            var foreignKey = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(user))).ToLowerInvariant().Substring(0, 32);
            return Json(200, new Dictionary<string, object>
            {
                ["foreign_key"] = foreignKey,
                ["name"] = user,
                ["email"] = user.Contains('@') ? user : user + "@localhost",
                ["primary_org"] = "local",
                ["identifier"] = foreignKey,
                ["created_at"] = createdAt,
            });
        }

        (int, string, byte[]) Audit(HttpListenerRequest request)
        {
            // A JSON document holds raw line breaks only as white space, so the batch stays one line.
            var batch = ReadBody(request).Replace("\r", " ").Replace("\n", " ");
            if (batch.Trim().Length > 0)
                lock (m_AuditLock)
                    System.IO.File.AppendAllText(Path.Combine(m_DataDir, "audit.jsonl"), batch + "\n");
            return (204, null, null);
        }

        static (int, string, byte[]) PackageAcl(HttpListenerRequest request, HttpListenerResponse response, string file)
        {
            if (!System.IO.File.Exists(file))
                return Text(404, k_Problem, k_NotFound);
            var content = System.IO.File.ReadAllBytes(file);
            var etag = "\"" + Convert.ToHexString(SHA256.HashData(content)).ToLowerInvariant() + "\"";
            response.Headers["ETag"] = etag;
            var ifNoneMatch = request.Headers["If-None-Match"];
            if (ifNoneMatch != null && ifNoneMatch.Split(',').Any(tag => tag.Trim() == etag || tag.Trim() == "*"))
                return (304, null, null);
            return (200, "application/xml", content);
        }

        static (int, string, byte[]) Json(int status, object value) => (status, k_Json, JsonSerializer.SerializeToUtf8Bytes(value));
    }

    static class Program
    {
        /// <summary>RemoteServices --data DIR --port N [--port N ...]</summary>
        public static int Main(string[] args)
        {
            string dataDir = null;
            var ports = new List<int>();
            for (var i = 0; i + 1 < args.Length; i += 2)
            {
                if (args[i] == "--data") dataDir = args[i + 1];
                else if (args[i] == "--port" && int.TryParse(args[i + 1], out var port)) ports.Add(port);
                else { dataDir = null; break; }
            }
            if (dataDir == null || ports.Count == 0 || args.Length % 2 != 0)
            {
                Console.Error.WriteLine("Usage: RemoteServices --data DIR --port N [--port N ...]");
                return 2;
            }

            var done = new ManualResetEventSlim();
            Console.CancelKeyPress += (_, e) => { e.Cancel = true; done.Set(); };
            AppDomain.CurrentDomain.ProcessExit += (_, _) => done.Set();
            using (StandIn.Start(dataDir, ports.ToArray()))
            {
                Console.WriteLine($"RemoteServices listening on {string.Join(", ", ports.Select(p => $"http://127.0.0.1:{p}/"))} (data {Path.GetFullPath(dataDir)})");
                done.Wait();
            }
            return 0;
        }
    }
}
