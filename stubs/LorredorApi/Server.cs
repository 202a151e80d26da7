// Stand-in for the LORREDOR web API: the host (Kestrel on 127.0.0.1), request plumbing and authentication, file URLs, update check and analytics.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace LorredorApi
{
    /// <summary>Who may call an endpoint: anyone, a V4 cookie session, or a V5 Bearer token.</summary>
    public enum Auth { None, Cookie, Bearer }

    /// <summary>The running stand-in. `Server.Start(0, Server.SampleData)` from a test; `Url` has no trailing slash.</summary>
    public sealed class Server
    {
        public string Url { get; private set; }
        public int Port { get; private set; }
        public Store Store { get; }
        public bool Verbose { get; set; }

        /// <summary>The sample data copied beside the assembly (also into the output of a project referencing this one).</summary>
        public static string SampleData => Path.Combine(AppContext.BaseDirectory, "sample-data");

        readonly WebApplication _app;

        Server(Store store, WebApplication app) { Store = store; _app = app; }

        public static Server Start(int port, string dataFolder) => Start(port, dataFolder, false);

        public static Server Start(int port, string dataFolder, bool verbose)
        {
            var store = Store.Load(dataFolder);
            var builder = WebApplication.CreateSlimBuilder(new WebApplicationOptions { Args = Array.Empty<string>(), ContentRootPath = AppContext.BaseDirectory });
            builder.Logging.ClearProviders();
            builder.Services.AddSingleton<IHostLifetime, QuietLifetime>();   // no Ctrl+C / SIGTERM hooks inside a test host
            builder.Services.Configure<FormOptions>(o => { o.MultipartBodyLengthLimit = 1L << 30; o.ValueLengthLimit = int.MaxValue; });
            builder.WebHost.ConfigureKestrel(o =>
            {
                o.Listen(IPAddress.Loopback, port);
                o.Limits.MaxRequestBodySize = 1L << 30;
            });
            var app = builder.Build();
            var server = new Server(store, app) { Verbose = verbose };
            V4Endpoints.Map(server);
            V5Endpoints.Map(server, "/api");
            V5Endpoints.Map(server, "");
            server.MapFiles();
            app.MapFallback(ctx => server.Handle(ctx, Auth.None, c => Reply.Status(404, "no such endpoint in the LORREDOR API stand-in: " + c.Http.Request.Method + " " + c.Http.Request.Path)));
            app.StartAsync().GetAwaiter().GetResult();
            var address = app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>().Addresses.First();
            server.Port = new Uri(address).Port;
            server.Url = "http://127.0.0.1:" + server.Port;
            return server;
        }

        public void Stop()
        {
            try { _app.StopAsync().Wait(TimeSpan.FromSeconds(5)); }
            finally { ((IDisposable)_app).Dispose(); }
        }

        sealed class QuietLifetime : IHostLifetime
        {
            public Task WaitForStartAsync(CancellationToken cancellationToken) => Task.CompletedTask;
            public Task StopAsync(CancellationToken cancellationToken) => Task.CompletedTask;
        }

        // ---- routing ----

        internal void Route(string method, string pattern, Auth auth, Func<Call, Reply> handler) =>
            _app.MapMethods(pattern, new[] { method }, ctx => Handle(ctx, auth, handler));

        static readonly string[] LoggedHeaders = { "unity", "x-lorredor-application", "x-lorredor-application-version", "x-lorredor-instance", "x-lorredor-migration-mode", "x-lorredor-usurpedemail", "content-type", "user-agent" };

        async Task Handle(HttpContext ctx, Auth auth, Func<Call, Reply> handler)
        {
            var call = new Call { Http = ctx, Store = Store, Base = ctx.Request.Scheme + "://" + ctx.Request.Host };
            Reply reply;
            try
            {
                if (ctx.Request.HasFormContentType && ctx.Request.ContentType.StartsWith("multipart/", StringComparison.OrdinalIgnoreCase))
                    call.Form = await ctx.Request.ReadFormAsync();
                else
                {
                    using var ms = new MemoryStream();
                    await ctx.Request.Body.CopyToAsync(ms);
                    call.BodyBytes = ms.ToArray();
                }
                lock (Store.Sync)
                {
                    reply = Authenticate(call, auth) ?? handler(call);
                }
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("[LorredorApi] " + ctx.Request.Method + " " + ctx.Request.Path + ": " + (e is BadRequest ? e.Message : e.ToString()));
                reply = e is BadRequest ? Reply.Status(400, e.Message) : Reply.Status(500, e.Message);
            }
            lock (Store.Sync)
                Store.Requests.Add(new RequestRecord
                {
                    Method = ctx.Request.Method, Path = ctx.Request.Path, Query = ctx.Request.QueryString.Value, Body = call.Body, Status = reply.Code,
                    Headers = LoggedHeaders.Where(h => ctx.Request.Headers.ContainsKey(h)).ToDictionary(h => h, h => ctx.Request.Headers[h].ToString())
                });
            if (Verbose) Console.Error.WriteLine("[LorredorApi] " + reply.Code + " " + ctx.Request.Method + " " + ctx.Request.Path + ctx.Request.QueryString);
            await reply.WriteAsync(ctx, call.Base);
        }

        static Reply Authenticate(Call c, Auth auth)
        {
            var s = c.Store;
            if (auth == Auth.Cookie)
            {
                // The client sends the cookies `Uri.EscapeDataString`-ed; the request's cookie values are read as sent.
                var session = s.CheckCookies(Unescape(c.Http.Request.Cookies["session"]), Unescape(c.Http.Request.Cookies["lorredor-login"]));
                if (session == null) return Reply.Xml("<status_disconnected/>", 401);
                c.Session = session;
                c.User = s.FindUser(session.UserId);
            }
            else if (auth == Auth.Bearer)
            {
                var h = c.Header("authorization");
                var token = h.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) ? h.Substring(7).Trim() : null;
                var session = s.CheckToken(token);
                var instance = c.Header("x-lorredor-instance");
                if (session == null) return Reply.Json(new JsonObject { ["error"] = token == null ? "missing bearer token" : "invalid or expired token" }, 401);
                if (instance.Length > 0 && session.Instance != null && !string.Equals(instance, session.Instance, StringComparison.OrdinalIgnoreCase))
                    return Reply.Json(new JsonObject { ["error"] = "token is for instance " + session.Instance }, 401);
                c.Session = session;
                c.User = s.FindUser(session.UserId);
            }
            return null;
        }

        static string Unescape(string v) => v == null ? null : Uri.UnescapeDataString(v);

        // ---- file URLs, update check, analytics (no authentication, like signed storage URLs) ----

        void MapFiles()
        {
            Route("GET", "/files/images/{name}", Auth.None, c =>
            {
                var name = c.Route("name");
                var path = Path.Combine(Store.DataFolder, "images", Path.GetFileName(name));
                if (File.Exists(path)) return Reply.File(File.ReadAllBytes(path), name.EndsWith(".jpg") ? "image/jpeg" : "image/png");
                var owner = Store.Item(name.Split('-', '.')[0]);   // `<itemId>-tex.png` takes the item's display colour
                return Reply.File(Placeholders.Png(name, Store.Str(owner, "display", "color")), "image/png");
            });
            Route("GET", "/files/assets/{name}", Auth.None, c =>
                Store.Assets.TryGetValue(Path.GetFileNameWithoutExtension(c.Route("name")), out var b) ? Reply.File(b, "application/octet-stream") : Reply.Status(404, "no asset bundle"));
            Route("GET", "/files/themes/{id}/{name}", Auth.None, c =>
                Store.Assets.TryGetValue("theme-" + c.Route("id"), out var b) ? Reply.File(b, "application/octet-stream") : Reply.Status(404, "no theme bundle"));
            Route("GET", "/files/locales/{name}", Auth.None, c =>
                Store.LocaleFiles.TryGetValue(c.Route("name"), out var t) ? Reply.File(Encoding.UTF8.GetBytes(t), "text/csv; charset=utf-8") : Reply.Status(404, "no locale file"));
            Route("GET", "/files/sources/{name}", Auth.None, c =>
            {
                var name = c.Route("name");
                var id = Path.GetFileNameWithoutExtension(name);
                if (name.EndsWith(".json")) return Store.SourceData.TryGetValue(id, out var j) ? Reply.File(Encoding.UTF8.GetBytes(j), "application/json") : Reply.Status(404, "no source data");
                return Store.Sources.TryGetValue(id, out var x) ? Reply.File(Encoding.UTF8.GetBytes(x), "text/xml; charset=utf-8") : Reply.Status(404, "no source");
            });
            Route("GET", "/files/sources/items/{name}", Auth.None, c =>
                Store.CompositeSources.TryGetValue(Path.GetFileNameWithoutExtension(c.Route("name")), out var x) ? Reply.File(Encoding.UTF8.GetBytes(x), "text/xml; charset=utf-8") : Reply.Status(404, "no composite source"));
            Route("GET", "/files/exports/{name}", Auth.None, c =>
            {
                if (!Store.Exports.TryGetValue(Path.GetFileNameWithoutExtension(c.Route("name")), out var job)) return Reply.Status(404, "no such export");
                if (!job.Done) return Reply.Status(404, "export not ready");
                var r = Reply.File(job.Bytes, Placeholders.ContentType(job.Format));
                r.Headers["Content-Disposition"] = "attachment; filename=\"" + job.FileName + "\"";
                return r;
            });
            // The update check's fixed address https://downloads.example/display3d/configFile.json becomes {Url}/update/display3d/configFile.json.
            Route("GET", "/update/{**path}", Auth.None, c => Reply.File(Encoding.UTF8.GetBytes(Store.UpdateConfig), "application/json"));
            // Analytics: https://analytics.planhat.com/analytics/<tenant> becomes {Url}/analytics/<tenant>.
            Route("POST", "/analytics/{**tenant}", Auth.None, c =>
            {
                Store.Analytics.Add(new Posted { Path = c.Route("tenant"), Body = c.Body, At = DateTime.UtcNow });
                return Reply.Json(new JsonObject { ["ok"] = true });
            });
        }
    }

    public sealed class BadRequest : Exception { public BadRequest(string m) : base(m) { } }

    /// <summary>One request as a handler sees it: the body is already read; the store is locked while the handler runs.</summary>
    public sealed class Call
    {
        public HttpContext Http;
        public Store Store;
        public string Base;          // scheme://host:port the client used, without trailing slash
        public User User;
        public Session Session;
        public byte[] BodyBytes = Array.Empty<byte>();
        public IFormCollection Form;

        public string Body => Encoding.UTF8.GetString(BodyBytes);
        public string Route(string name) => Http.Request.RouteValues[name]?.ToString();
        public string Query(string name) => Http.Request.Query[name].ToString();
        public List<string> QueryList(string name) => Http.Request.Query[name].Where(v => !string.IsNullOrEmpty(v)).SelectMany(v => v.Split(',')).ToList() is { Count: > 0 } l ? l : null;
        public string Header(string name) => Http.Request.Headers[name].ToString();

        /// <summary>A multipart part as text (file part or plain field); null when absent.</summary>
        public string Part(string name)
        {
            if (Form == null) return null;
            var file = Form.Files.GetFile(name);
            if (file != null)
            {
                using var r = new StreamReader(file.OpenReadStream(), Encoding.UTF8);
                return r.ReadToEnd();
            }
            return Form.TryGetValue(name, out var v) ? v.ToString() : null;
        }

        /// <summary>The V4 `parameters` value: from the query, else from the form-encoded body (URL-escaped, or raw XML as the export and ping calls send it).</summary>
        public string V4Params()
        {
            if (Http.Request.Query.ContainsKey("parameters")) return Query("parameters");
            var body = Body;
            foreach (var pair in body.Split('&'))
            {
                if (!pair.StartsWith("parameters=", StringComparison.Ordinal)) continue;
                var v = pair.Substring("parameters=".Length);
                if (v.TrimStart().StartsWith("<"))   // raw (TrimXml: `&amp;` sent as %26, quotes as \")
                    return v.Replace("%26", "&amp;").Replace("\\\"", "\"");
                return WebUtility.UrlDecode(v);
            }
            return body.TrimStart().StartsWith("<") ? body : null;
        }

        /// <summary>The V4 parameters parsed as XML; throws BadRequest when missing or not XML.</summary>
        public XElement V4Xml()
        {
            var p = V4Params();
            if (string.IsNullOrWhiteSpace(p)) throw new BadRequest("missing parameters");
            try { return XElement.Parse(p.Trim()); }
            catch (System.Xml.XmlException e) { throw new BadRequest("parameters are not XML: " + e.Message); }
        }

        public JsonNode JsonBody()
        {
            if (BodyBytes.Length == 0) return new JsonObject();
            try { return JsonNode.Parse(BodyBytes); }
            catch (JsonException e) { throw new BadRequest("body is not JSON: " + e.Message); }
        }
    }

    /// <summary>What a handler answers. Text replies have `{base}` replaced by the request's base URL.</summary>
    public sealed class Reply
    {
        public int Code = 200;
        public string ContentType = "text/plain; charset=utf-8";
        public string Text;
        public byte[] Bytes;
        public Dictionary<string, string> Headers = new Dictionary<string, string>();
        public List<(string Name, string Value, bool Delete)> Cookies = new List<(string, string, bool)>();

        static readonly JsonSerializerOptions JsonOut = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
        public const string XmlDeclaration = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>";

        public static Reply Xml(string xml, int code = 200) => new Reply { Code = code, ContentType = "text/xml; charset=utf-8", Text = xml.StartsWith("<?xml") ? xml : XmlDeclaration + xml };
        public static Reply Xml(XElement root, int code = 200) => Xml(root.ToString(SaveOptions.DisableFormatting), code);
        public static Reply Json(JsonNode node, int code = 200) => new Reply { Code = code, ContentType = "application/json; charset=utf-8", Text = node?.ToJsonString(JsonOut) ?? "null" };
        public static Reply Raw(string text, string contentType) => new Reply { ContentType = contentType, Bytes = Encoding.UTF8.GetBytes(text ?? "") };
        public static Reply File(byte[] bytes, string contentType) => new Reply { ContentType = contentType, Bytes = bytes };
        public static Reply Status(int code, string message = "") => new Reply { Code = code, Text = message };

        public async Task WriteAsync(HttpContext ctx, string baseUrl)
        {
            var res = ctx.Response;
            res.StatusCode = Code;
            res.ContentType = ContentType;
            foreach (var h in Headers) res.Headers[h.Key] = h.Value;
            foreach (var (name, value, delete) in Cookies)
                if (delete) res.Cookies.Delete(name, new CookieOptions { Path = "/" });
                else res.Cookies.Append(name, value, new CookieOptions { Path = "/", HttpOnly = true });
            var body = Bytes ?? Encoding.UTF8.GetBytes((Text ?? "").Replace("{base}", baseUrl));
            res.ContentLength = body.Length;
            await res.Body.WriteAsync(body);
        }
    }
}
