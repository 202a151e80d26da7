// Stand-in for the LORREDOR web API: the in-memory store (users, sessions, guidelines, items, sources, logs, exports), seeded from a data folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace LorredorApi
{
    public sealed class User
    {
        public string Id, Email, Password, Api, Instance, FirstName, LastName, Role, Unit, Locale;
        public bool CanUsurp;
        public JsonObject Acl;

        public bool Allows(string api) => Api == "both" || string.Equals(Api, api, StringComparison.OrdinalIgnoreCase);
        public bool Can(string right) => Acl?[right]?.GetValueKind() == JsonValueKind.True;
    }

    public sealed class Session
    {
        public string Kind;      // "token" (V5 JWT) or "cookie" (V4)
        public string Key;       // the JWT, or the V4 `session` cookie value
        public string LoginKey;  // V4: the `lorredor-login` cookie value
        public string UserId, Instance;
        public long Exp;         // unix seconds; 0 = until logout (V4 cookies)
        public bool Seeded;
    }

    public sealed class ActionLog { public string Api, ElementId, Type; public List<string> Actions = new List<string>(); public DateTime At; }
    public sealed class TechLog { public string Api, ElementId, Type, Level, Message, StackTrace; public DateTime At; }
    public sealed class Posted { public string Path, Body; public DateTime At; }
    public sealed class SaveRecord { public string ElementId, Kind, Endpoint, UserId; public DateTime At; }
    public sealed class RequestRecord { public string Method, Path, Query, Body; public int Status; public Dictionary<string, string> Headers; }

    public sealed class ExportJob
    {
        public string Id, Api, GuidelineId, Format, Endpoint, Request;   // Format: pdf, png, xlsx, pptx or dae
        public int Polls;
        public bool Done;
        public byte[] Bytes;
        public DateTime Created;
        public string FileName => Id + "." + Format;
    }

    public sealed class ItemQuery
    {
        public List<string> Ids, Codes, Names, FolderIds, Types, MarketIds;
        public string Text, Sort, Order;
        public bool? Enabled, Archived;
        public HashSet<string> WithinFolders;  // guideline catalog (folder subtree), null = everything
        public HashSet<string> WithinItems;    // composite children, null = everything
    }

    public sealed class Store
    {
        public readonly object Sync = new object();
        public string DataFolder;
        public List<User> Users = new List<User>();
        public Dictionary<string, Session> Sessions = new Dictionary<string, Session>(StringComparer.Ordinal);
        public List<JsonObject> Guidelines, Items, Folders, Campaigns, Markets, Themes, Variants, WhatsNew, Turnover;
        public JsonObject ItemTypes, Config3d;
        public string UpdateConfig;
        public Dictionary<string, string> Sources = new Dictionary<string, string>();            // guideline id -> scene XML
        public Dictionary<string, string> SourceData = new Dictionary<string, string>();         // guideline id -> V5 JSON twin
        public Dictionary<string, DateTime> SourceDates = new Dictionary<string, DateTime>();
        public Dictionary<string, string> CompositeSources = new Dictionary<string, string>();   // item id -> scene XML
        public Dictionary<string, byte[]> Assets = new Dictionary<string, byte[]>();             // model3d id (or theme-<id>) -> bundle file
        public Dictionary<string, string> LocaleFiles = new Dictionary<string, string>();        // file name -> text
        public List<ActionLog> ActionLogs = new List<ActionLog>();
        public List<TechLog> TechLogs = new List<TechLog>();
        public List<Posted> Analytics = new List<Posted>();
        public List<SaveRecord> Saves = new List<SaveRecord>();
        public Dictionary<string, ExportJob> Exports = new Dictionary<string, ExportJob>();
        public List<RequestRecord> Requests = new List<RequestRecord>();
        public TimeSpan TokenLifetime = TimeSpan.FromHours(8);
        public int ExportPollsBeforeDone = 1;   // status answers "pending" this many times, then "done"
        int _nextId = 9001;

        static readonly JsonSerializerOptions Lenient = new JsonSerializerOptions { ReadCommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true };
        static readonly JsonNodeOptions NodeOptions = new JsonNodeOptions { PropertyNameCaseInsensitive = false };
        static readonly JsonDocumentOptions DocOptions = new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true };

        // ---- loading ----

        public static Store Load(string folder)
        {
            if (!Directory.Exists(folder)) throw new DirectoryNotFoundException("LORREDOR API stand-in: no data folder " + folder);
            var s = new Store { DataFolder = Path.GetFullPath(folder) };
            foreach (var u in s.List("users.json"))
                s.Users.Add(new User
                {
                    Id = Str(u, "id"), Email = Str(u, "email"), Password = Str(u, "password"), Api = Str(u, "api") ?? "both",
                    Instance = Str(u, "instance"), FirstName = Str(u, "firstName"), LastName = Str(u, "lastName"), Role = Str(u, "role") ?? "admin",
                    Unit = Str(u, "unitOfLength") ?? "mm", Locale = Str(u, "locale") ?? "en_US", CanUsurp = Str(u, "canUsurp") == "true",
                    Acl = u["acl"]?.DeepClone() as JsonObject ?? new JsonObject()
                });
            s.Guidelines = s.List("guidelines.json");
            s.Items = s.List("items.json");
            s.Folders = s.List("folders.json");
            s.Campaigns = s.List("campaigns.json");
            s.Markets = s.List("markets.json");
            s.Themes = s.List("themes.json");
            s.Variants = s.List("variants.json");
            s.WhatsNew = s.List("whatsnew.json");
            s.Turnover = s.List("turnover.json");
            s.ItemTypes = s.Read("itemtypes.json") as JsonObject ?? new JsonObject();
            s.Config3d = s.Read("config3d.json") as JsonObject ?? new JsonObject();
            var update = Path.Combine(folder, "update", "configFile.json");
            s.UpdateConfig = File.Exists(update) ? File.ReadAllText(update) : "[]";
            foreach (var f in Files(folder, "sources", "*.xml"))   // a seeded source dates from its guideline's last update
            {
                var id = Path.GetFileNameWithoutExtension(f);
                s.Sources[id] = File.ReadAllText(f).Trim();
                s.SourceDates[id] = DateTime.TryParse(Str(s.Guideline(id), "state", "updated", "date"), System.Globalization.CultureInfo.InvariantCulture,
                    System.Globalization.DateTimeStyles.AdjustToUniversal, out var d) ? d : File.GetLastWriteTimeUtc(f);
            }
            foreach (var f in Files(folder, Path.Combine("sources", "items"), "*.xml"))
                s.CompositeSources[Path.GetFileNameWithoutExtension(f)] = File.ReadAllText(f).Trim();
            foreach (var f in Files(folder, "assets", "*"))
                s.Assets[Path.GetFileNameWithoutExtension(f)] = File.ReadAllBytes(f);
            foreach (var f in Files(folder, "locales", "*"))
                s.LocaleFiles[Path.GetFileName(f)] = File.ReadAllText(f);
            foreach (var e in s.List("sessions.json"))
            {
                var kind = Str(e, "kind");
                if (kind == "token")
                {
                    var token = Str(e, "token");
                    var payload = DecodePayload(token);
                    s.Sessions[token] = new Session { Kind = "token", Key = token, UserId = Str(e, "user"), Instance = payload == null ? null : Str(payload, "instance"), Exp = ReadExp(token), Seeded = true };
                }
                else if (kind == "cookie")
                    s.Sessions[Str(e, "session")] = new Session { Kind = "cookie", Key = Str(e, "session"), LoginKey = Str(e, "login"), UserId = Str(e, "user"), Seeded = true };
            }
            return s;
        }

        static IEnumerable<string> Files(string folder, string sub, string pattern)
        {
            var dir = Path.Combine(folder, sub);
            return Directory.Exists(dir) ? Directory.GetFiles(dir, pattern).OrderBy(f => f, StringComparer.Ordinal) : Enumerable.Empty<string>();
        }

        JsonNode Read(string name)
        {
            var path = Path.Combine(DataFolder, name);
            return File.Exists(path) ? JsonNode.Parse(File.ReadAllText(path), NodeOptions, DocOptions) : null;
        }

        List<JsonObject> List(string name) => (Read(name) as JsonArray)?.OfType<JsonObject>().ToList() ?? new List<JsonObject>();

        // ---- JSON helpers ----

        /// <summary>The value at a path of property names, as text (numbers and booleans too); null when missing.</summary>
        public static string Str(JsonNode node, params string[] path)
        {
            foreach (var p in path)
            {
                if (node is not JsonObject o || !o.TryGetPropertyValue(p, out node)) return null;
            }
            if (node is JsonValue v)
                return v.GetValueKind() switch
                {
                    JsonValueKind.String => v.GetValue<string>(),
                    JsonValueKind.True => "true",
                    JsonValueKind.False => "false",
                    JsonValueKind.Null => null,
                    _ => v.ToJsonString()
                };
            return node?.ToJsonString();
        }

        /// <summary>A JSON list of strings, or one string, as a list; null when missing or empty.</summary>
        public static List<string> Strings(JsonNode node)
        {
            var list = node is JsonArray a ? a.Select(x => Str(x)).Where(x => !string.IsNullOrEmpty(x)).ToList()
                     : node is JsonValue ? new List<string> { Str(node) }.Where(x => !string.IsNullOrEmpty(x)).ToList() : null;
            return list?.Count > 0 ? list : null;
        }

        public static bool? Bool(JsonNode node)
        {
            var s = Str(node);
            return bool.TryParse(s, out var b) ? b : null;
        }

        // ---- users and sessions ----

        public User FindUser(string idOrEmail) =>
            idOrEmail == null ? null : Users.FirstOrDefault(u => string.Equals(u.Id, idOrEmail, StringComparison.OrdinalIgnoreCase) || string.Equals(u.Email, idOrEmail, StringComparison.OrdinalIgnoreCase));

        public User CheckPassword(string email, string password)
        {
            var u = FindUser(email);
            return u != null && u.Password == password ? u : null;
        }

        public static long Now => DateTimeOffset.UtcNow.ToUnixTimeSeconds();

        static string B64Url(byte[] b) => Convert.ToBase64String(b).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        static string RandomHex(int bytes) => Convert.ToHexString(RandomNumberGenerator.GetBytes(bytes)).ToLowerInvariant();

        /// <summary>Makes a JWT `header.payload.sig` by hand (alg none; the client checks no signature) and opens its session.</summary>
        public string IssueToken(User user, string instance)
        {
            var now = Now;
            var exp = now + (long)TokenLifetime.TotalSeconds;
            var header = B64Url(Encoding.ASCII.GetBytes("{\"alg\":\"none\",\"typ\":\"JWT\"}"));
            var payload = new JsonObject { ["sub"] = user.Id, ["email"] = user.Email, ["instance"] = instance ?? user.Instance, ["jti"] = RandomHex(8), ["iat"] = now, ["exp"] = exp };
            // The signature part is the base64url of fixed text, where an unsigned JWT with alg
            // none has an empty one. Nothing here checks it: CheckToken only looks the whole token
            // up in Sessions and reads `exp` from the payload.
            var token = header + "." + B64Url(Encoding.ASCII.GetBytes(payload.ToJsonString())) + "." + B64Url(Encoding.ASCII.GetBytes("stand-in"));
            Sessions[token] = new Session { Kind = "token", Key = token, UserId = user.Id, Instance = instance ?? user.Instance, Exp = exp };
            return token;
        }

        public static JsonObject DecodePayload(string jwt)
        {
            try
            {
                var parts = jwt?.Split('.');
                if (parts == null || parts.Length < 3) return null;
                var p = parts[1].Replace('-', '+').Replace('_', '/');
                p += new string('=', (4 - p.Length % 4) % 4);
                return JsonNode.Parse(Encoding.ASCII.GetString(Convert.FromBase64String(p))) as JsonObject;
            }
            catch (Exception) { return null; }
        }

        /// <summary>The token's `exp` (unix seconds), or -1 when it cannot be read.</summary>
        public static long ReadExp(string jwt)
        {
            var e = DecodePayload(jwt)?["exp"];
            return e is JsonValue v && v.GetValueKind() == JsonValueKind.Number ? (long)v.GetValue<double>() : -1;
        }

        /// <summary>The open session of a Bearer token; null when unknown, ended, unreadable or expired.</summary>
        public Session CheckToken(string token)
        {
            if (token == null || !Sessions.TryGetValue(token, out var s) || s.Kind != "token") return null;
            return s.Exp > Now && ReadExp(token) > Now && FindUser(s.UserId) != null ? s : null;
        }

        public Session OpenCookieSession(User user)
        {
            var s = new Session { Kind = "cookie", Key = RandomHex(16), LoginKey = RandomHex(16), UserId = user.Id };
            Sessions[s.Key] = s;
            return s;
        }

        /// <summary>The open V4 session named by the `session` cookie or, without it, by the `lorredor-login` cookie.</summary>
        public Session CheckCookies(string session, string login)
        {
            Session s = null;
            if (!string.IsNullOrEmpty(session)) Sessions.TryGetValue(session, out s);
            else if (!string.IsNullOrEmpty(login)) s = Sessions.Values.FirstOrDefault(x => x.Kind == "cookie" && x.LoginKey == login);
            return s != null && s.Kind == "cookie" && (s.Exp == 0 || s.Exp > Now) && FindUser(s.UserId) != null ? s : null;
        }

        public void EndSession(Session s)
        {
            if (s != null) Sessions.Remove(s.Key);
        }

        // ---- lookups ----

        public string NewId() => (_nextId++).ToString();
        public JsonObject Guideline(string id) => Guidelines.FirstOrDefault(g => Str(g, "id") == id);
        public JsonObject Item(string id) => Items.FirstOrDefault(i => Str(i, "id") == id);
        public JsonObject Folder(string id) => Folders.FirstOrDefault(f => Str(f, "id") == id);
        public JsonObject Campaign(string id) => Campaigns.FirstOrDefault(c => Str(c, "id") == id);
        public static string ParentOf(JsonObject folder) => Str(folder, "parent", "id") is { Length: > 0 } p ? p : Str(folder, "brand", "id");
        public bool IsBrand(JsonObject folder) => Str(folder, "type") == "brand";

        /// <summary>The given folder ids and every folder below them.</summary>
        public HashSet<string> Subtree(IEnumerable<string> roots)
        {
            var set = new HashSet<string>(roots ?? Enumerable.Empty<string>());
            for (var grown = true; grown;)
            {
                grown = false;
                foreach (var f in Folders)
                    if (set.Contains(ParentOf(f) ?? "") && set.Add(Str(f, "id"))) grown = true;
            }
            return set;
        }

        /// <summary>The folders a guideline's catalog covers (its brands and item folders, with their subfolders); null = the whole catalog.</summary>
        public HashSet<string> CatalogOf(JsonObject guideline)
        {
            var roots = new List<string>();
            foreach (var list in new[] { "brands", "itemFolders" })
                if (guideline?["catalog"]?[list] is JsonArray a) roots.AddRange(a.Select(x => Str(x, "id")).Where(x => !string.IsNullOrEmpty(x)));
            return roots.Count == 0 ? null : Subtree(roots);
        }

        /// <summary>The catalog item ids a scene XML refers to (`externalId` of its item elements below `children`).</summary>
        public static HashSet<string> ItemIdsIn(string sceneXml)
        {
            var ids = new HashSet<string>();
            if (string.IsNullOrEmpty(sceneXml)) return ids;
            try
            {
                var doc = System.Xml.Linq.XDocument.Parse(sceneXml);
                foreach (var e in doc.Descendants().Where(e => e.Parent?.Name.LocalName == "children"))
                    if ((string)e.Attribute("externalId") is { Length: > 0 } id) ids.Add(id);
            }
            catch (System.Xml.XmlException) { }
            return ids;
        }

        public List<JsonObject> FilterItems(ItemQuery q)
        {
            IEnumerable<JsonObject> r = Items;
            bool In(List<string> list, string v) => list == null || list.Contains(v ?? "", StringComparer.OrdinalIgnoreCase);
            if (q.WithinFolders != null) r = r.Where(i => q.WithinFolders.Contains(Str(i, "folder", "id") ?? ""));
            if (q.WithinItems != null) r = r.Where(i => q.WithinItems.Contains(Str(i, "id")));
            r = r.Where(i => In(q.Ids, Str(i, "id")) && In(q.Codes, Str(i, "code")) && In(q.Types, Str(i, "type")));
            if (q.Names != null) r = r.Where(i => q.Names.Any(n => (Str(i, "name") ?? "").Contains(n, StringComparison.OrdinalIgnoreCase)));
            if (q.FolderIds != null)
            {
                var folders = Subtree(q.FolderIds);
                r = r.Where(i => folders.Contains(Str(i, "folder", "id") ?? ""));
            }
            if (q.MarketIds != null) r = r.Where(i => (i["markets"] as JsonArray ?? new JsonArray()).Any(m => q.MarketIds.Contains(Str(m, "id"))));
            if (!string.IsNullOrWhiteSpace(q.Text))
                r = r.Where(i => (Str(i, "name") ?? "").Contains(q.Text.Trim(), StringComparison.OrdinalIgnoreCase) || (Str(i, "code") ?? "").Contains(q.Text.Trim(), StringComparison.OrdinalIgnoreCase));
            if (q.Enabled != null) r = r.Where(i => (Str(i, "state", "enabled") == "true") == q.Enabled.Value);
            if (q.Archived != null) r = r.Where(i => (Str(i, "state", "archived") == "true") == q.Archived.Value);
            if (!string.IsNullOrEmpty(q.Sort))
            {
                var key = q.Sort.Trim();
                r = string.Equals(q.Order, "desc", StringComparison.OrdinalIgnoreCase)
                    ? r.OrderByDescending(i => Str(i, key) ?? "", StringComparer.OrdinalIgnoreCase)
                    : r.OrderBy(i => Str(i, key) ?? "", StringComparer.OrdinalIgnoreCase);
            }
            return r.ToList();
        }

        public List<JsonObject> FilterGuidelines(string personalFolderId, List<string> types, List<string> ids, List<string> names, bool? enabled, bool? archived)
        {
            IEnumerable<JsonObject> r = Guidelines;
            if (!string.IsNullOrEmpty(personalFolderId)) r = r.Where(g => Str(g, "personalFolderId") == personalFolderId);
            if (types != null) r = r.Where(g => types.Contains(Str(g, "type"), StringComparer.OrdinalIgnoreCase));
            if (ids != null) r = r.Where(g => ids.Contains(Str(g, "id")));
            if (names != null) r = r.Where(g => names.Any(n => (Str(g, "name") ?? "").Contains(n, StringComparison.OrdinalIgnoreCase)));
            if (enabled != null) r = r.Where(g => (Str(g, "state", "enabled") == "true") == enabled.Value);
            if (archived != null) r = r.Where(g => (Str(g, "state", "archived") == "true") == archived.Value);
            return r.ToList();
        }

        /// <summary>Locales that have an application file: locale -> (application file, instance file or null).</summary>
        public SortedDictionary<string, (string App, string Instance)> Locales()
        {
            var r = new SortedDictionary<string, (string, string)>(StringComparer.Ordinal);
            foreach (var name in LocaleFiles.Keys.Where(n => n.StartsWith("application_", StringComparison.Ordinal)))
            {
                var locale = Path.GetFileNameWithoutExtension(name).Substring("application_".Length);
                var inst = LocaleFiles.Keys.FirstOrDefault(n => Path.GetFileNameWithoutExtension(n) == "instance_" + locale);
                r[locale] = (name, inst);
            }
            return r;
        }

        public static string Sha1(byte[] b) => Convert.ToHexString(SHA1.HashData(b)).ToLowerInvariant();

        // ---- saving ----

        /// <summary>Stores a guideline's scene source (and its V5 JSON twin), returned verbatim by the next load.</summary>
        public void SaveGuidelineSource(string guidelineId, string xml, string json, User user, string endpoint)
        {
            var now = DateTime.UtcNow;
            Sources[guidelineId] = xml ?? "";
            if (json != null) SourceData[guidelineId] = json;
            SourceDates[guidelineId] = now;
            if (Guideline(guidelineId) is JsonObject g)
            {
                var state = g["state"] as JsonObject ?? (JsonObject)(g["state"] = new JsonObject());
                state["updated"] = new JsonObject { ["user"] = new JsonObject { ["id"] = user?.Id }, ["date"] = Iso(now) };
            }
            Saves.Add(new SaveRecord { ElementId = guidelineId, Kind = "guideline", Endpoint = endpoint, UserId = user?.Id, At = now });
        }

        /// <summary>Stores a composite item's scene source and makes sure the item lists it as its `display-source` file.</summary>
        public void SaveCompositeSource(string itemId, string xml, User user, string endpoint)
        {
            CompositeSources[itemId] = xml ?? "";
            if (Item(itemId) is JsonObject item)
            {
                var files = item["files"] as JsonArray ?? (JsonArray)(item["files"] = new JsonArray());
                if (!files.Any(f => Str(f, "type") == "display-source"))
                    files.Add(new JsonObject { ["id"] = itemId + "-src", ["type"] = "display-source", ["fileURL"] = "{base}/files/sources/items/" + itemId + ".xml" });
            }
            Saves.Add(new SaveRecord { ElementId = itemId, Kind = "composite", Endpoint = endpoint, UserId = user?.Id, At = DateTime.UtcNow });
        }

        /// <summary>Creates a composite item (model3dType none) from an exported scene; returns it.</summary>
        public JsonObject CreateComposite(string xml, User user, string fromGuidelineId)
        {
            var id = NewId();
            var g = Guideline(fromGuidelineId);
            var folder = (g?["catalog"]?["itemFolders"] as JsonArray)?.Select(x => Str(x, "id")).FirstOrDefault()
                         ?? Folders.Where(f => Str(f, "type") == "catalog").Select(f => Str(f, "id")).FirstOrDefault();
            var now = Iso(DateTime.UtcNow);
            var item = new JsonObject
            {
                ["id"] = id, ["name"] = "Composite " + id, ["type"] = "compositeObject3D", ["code"] = "CMP-" + id, ["metadatas"] = new JsonObject { ["code3"] = "" },
                ["state"] = new JsonObject { ["created"] = new JsonObject { ["user"] = new JsonObject { ["id"] = user?.Id }, ["date"] = now }, ["enabled"] = "true", ["archived"] = "false" },
                ["display"] = new JsonObject { ["zone"] = "", ["behavior"] = "", ["color"] = "" }, ["stock"] = new JsonObject { ["value"] = "1" },
                ["folder"] = new JsonObject { ["id"] = folder }, ["markets"] = new JsonArray(), ["model3dType"] = "none", ["files"] = new JsonArray(),
                ["fromGuideline"] = fromGuidelineId
            };
            Items.Add(item);
            SaveCompositeSource(id, xml, user, "create");
            return item;
        }

        public static string Iso(DateTime d) => d.ToUniversalTime().ToString("yyyy-MM-dd'T'HH:mm:ss'Z'");
        public static long Unix(string iso) => DateTimeOffset.TryParse(iso, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.AssumeUniversal, out var d) ? d.ToUnixTimeSeconds() : 0;

        // ---- exports ----

        public ExportJob CreateExport(string api, string guidelineId, string format, string endpoint, string request, bool readyNow)
        {
            var job = new ExportJob { Id = "exp" + NewId(), Api = api, GuidelineId = guidelineId, Format = format, Endpoint = endpoint, Request = request, Created = DateTime.UtcNow };
            Exports[job.Id] = job;
            if (readyNow) Finish(job);
            return job;
        }

        /// <summary>One status request: "pending" for the first ExportPollsBeforeDone polls, then the file is made and the job is done.</summary>
        public bool Poll(ExportJob job)
        {
            if (!job.Done && ++job.Polls > ExportPollsBeforeDone) Finish(job);
            return job.Done;
        }

        void Finish(ExportJob job)
        {
            var g = Guideline(job.GuidelineId);
            var title = "LORREDOR export: " + (Str(g, "name") ?? "guideline " + job.GuidelineId);
            var lines = new[] { "Guideline " + job.GuidelineId, "Export " + job.Id + " (" + job.Format + ")", "Items in scene: " + ItemIdsIn(Sources.GetValueOrDefault(job.GuidelineId ?? "")).Count, "Made " + Iso(DateTime.UtcNow) };
            job.Bytes = Placeholders.Make(job.Format, title, lines);
            job.Done = true;
        }
    }
}
