// Stand-in for the LORREDOR web API: the V4 endpoints (XML, form-encoded `parameters=`, `session` / `lorredor-login` cookies).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using static LorredorApi.Store;

namespace LorredorApi
{
    static class V4Endpoints
    {
        public static void Map(Server s)
        {
            s.Route("POST", "/data/auth/login", Auth.None, Login);
            s.Route("GET", "/data/auth/logout", Auth.None, Logout);
            s.Route("POST", "/data/auth/logout", Auth.None, Logout);
            s.Route("GET", "/data/auth/isloggedin", Auth.None, IsLoggedIn);
            s.Route("GET", "/data/config/getconfig3d", Auth.Cookie, Config);
            s.Route("GET", "/data/guideline/get", Auth.Cookie, GetGuideline);
            s.Route("POST", "/data/guideline/getchangelist", Auth.Cookie, ChangeList);
            s.Route("GET", "/data/campaign/get", Auth.Cookie, GetCampaign);
            s.Route("GET", "/data/document/getdocumentxml", Auth.Cookie, DocumentXml);
            s.Route("POST", "/data/content/get", Auth.Cookie, ContentByIds);
            s.Route("GET", "/data/content/get", Auth.Cookie, CompositeContent);
            s.Route("POST", "/data/search/getlist", Auth.Cookie, Search);
            s.Route("POST", "/data/category/getuserfolder", Auth.Cookie, c => Folders(c, personal: true));
            s.Route("POST", "/data/search/getcategorysubtree", Auth.Cookie, c => Folders(c, personal: false));
            s.Route("POST", "/data/guideline/savedocument", Auth.Cookie, SaveDocument);
            s.Route("POST", "/data/composite3d/savexml", Auth.Cookie, SaveCompositeXml);
            s.Route("POST", "/data/composite3d/generateUrl", Auth.Cookie, GenerateCompositeUrl);
            s.Route("POST", "/data/guideline/logactions", Auth.Cookie, LogActions);
            s.Route("POST", "/data/log/log3d", Auth.Cookie, Log3d);
            s.Route("GET", "/data/guideline/clearactions", Auth.Cookie, ClearActions);
            foreach (var (path, format) in new[] { ("exportpdf3dpreview", "pdf"), ("exportpng3d", "png"), ("export", "office"), ("exportblueprint", "pdf"), ("export3D", "dae") })
                s.Route("POST", "/data/guideline/" + path, Auth.Cookie, c => Export(c, path, format));
            s.Route("POST", "/data/file/ping", Auth.Cookie, Ping);
            s.Route("GET", "/data/visualelementtheme/getlist", Auth.Cookie, Themes);
            s.Route("GET", "/data/market/getall", Auth.Cookie, c => Envelope(c.Store.Markets.Select((m, i) => Entry(i, "VO_Market", E("id", Str(m, "id")), E("type", "market"), E("name", Str(m, "name")), E("groupName", Str(m, "groupName"))))));
            s.Route("POST", "/data/turnover/getpercentagebyzone", Auth.Cookie, TurnoverByZone);
            s.Route("POST", "/data/turnover/getgradient", Auth.Cookie, TurnoverGradient);
            s.Route("GET", "/data/turnover/getsegmentationvalues", Auth.Cookie, TurnoverSegmentationValues);
            s.Route("POST", "/data/turnover/getfilteredperiods", Auth.Cookie, TurnoverPeriods);
            s.Route("GET", "/data/turnover/getfilteredperiods", Auth.Cookie, TurnoverPeriods);
            s.Route("GET", "/data/turnover/getgranularities", Auth.Cookie, c => Envelope(c.Store.Turnover.SelectMany(d => Strings(d["granularity"]) ?? new List<string>()).Distinct()
                .Select((v, i) => new XElement("item", new XAttribute("key", i), v))));
            s.Route("GET", "/data/whatsnew/getdisplay3dposts", Auth.Cookie, WhatsNew);
        }

        // ---- XML helpers ----

        static XElement E(string name, object content = null) => new XElement(name, content);
        static XElement Entry(object key, string type, params object[] content) =>
            new XElement("item", new XAttribute("key", key), type == null ? null : new XAttribute("type", type), content);
        static Reply Envelope(IEnumerable<XElement> items) => Reply.Xml(new XElement("root", items));
        static Reply Done() => Envelope(new[] { new XElement("item", new XAttribute("type", "bool"), "true") });
        static string Id(Call c) => (string)c.V4Xml().DescendantsAndSelf("id").FirstOrDefault();
        static string B(string v) => v == "true" ? "true" : "false";

        /// <summary>A V4 filter list field: `<name><item key="0">v</item>…</name>` (or plain text); null when absent.</summary>
        static List<string> List(XElement filter, string name)
        {
            var e = filter?.Element(name);
            if (e == null) return null;
            var values = e.Elements("item").Any() ? e.Elements("item").Select(x => x.Value.Trim()) : new[] { e.Value.Trim() };
            return values.Where(v => v.Length > 0 && v != "null").ToList() is { Count: > 0 } l ? l : null;
        }

        static bool? Flag(XElement filter, string name) => bool.TryParse((string)filter?.Element(name), out var b) ? b : null;

        static string EmailOf(Store s, string userId) => s.FindUser(userId)?.Email ?? userId;

        static XElement Image(string tag, JsonNode file) => file == null ? null :
            E(tag, new object[] { E("id", Str(file, "id")), E("type", "image"), E("lodefURL", Str(file, "fileURL")), E("hidefURL", Str(file, "fileURL")), E("state", "ready") });

        static JsonNode FileOf(JsonObject element, string type) => (element?["files"] as JsonArray)?.FirstOrDefault(f => Str(f, "type") == type);

        static string V4Class(string type) => type switch
        {
            "pointOfSaleRepresentation" => "VO_Reference_POSRepresentation",
            "furniture" => "VO_Furniture",
            "fixture" or "storeComponent" or "object3D" => "VO_Reference_Object3D",
            null or "" => "VO_Reference_Product",
            _ => "VO_Reference_" + char.ToUpperInvariant(type[0]) + type.Substring(1)
        };

        /// <summary>A catalog item as a V4 VO_Reference_* (content of an `item` entry, or of a named root).</summary>
        static object[] ItemFields(Store s, JsonObject it)
        {
            var type = Str(it, "type");
            var model = Str(it, "display", "model3d", "id");
            var modelType = Str(it, "model3dType");
            var facing = FileOf(it, "facing");
            var fields = new List<object>
            {
                E("id", Str(it, "id")), E("type", type), E("name", Str(it, "name")), E("creatorEmail", EmailOf(s, Str(it, "state", "created", "user", "id"))),
                E("isEnabled", B(Str(it, "state", "enabled"))), E("isArchived", B(Str(it, "state", "archived"))), Image("image", FileOf(it, "thumbnail")),
                E("marketIdList", string.Join(",", (it["markets"] as JsonArray ?? new JsonArray()).Select(m => Str(m, "id")))),
                E("categoryIdList", Str(it, "folder", "id")), E("code1", Str(it, "code")), E("code3", Str(it, "metadatas", "code3")),
                E("stock", int.TryParse(Str(it, "stock", "value"), out var stock) ? stock : 0), E("isBlister", "false")
            };
            if (Str(it, "display", "color") is { Length: > 0 } color) fields.Add(E("color", new object[] { E("id", Str(it, "id") + "-color"), E("value", color) }));
            if (!string.IsNullOrEmpty(model) && modelType != "none")
            {
                var asset = s.Assets.TryGetValue(model, out var bytes)
                    ? E("asset", new object[] { E("id", model + "-bundle"), E("url", "{base}/files/assets/" + model + ".json"), E("checksum", Sha1(bytes)), E("state", "ready") }) : null;
                fields.Add(E("model3D", new object[] { E("id", model), E("type", "model3D"), E("name", modelType == "auto" ? "cage" : Str(it, "name")), E("uuid", model),
                    E("isShared", modelType == "auto" ? "true" : "false"), E("isEnabled", "true"), E("isArchived", "false"), asset }));
            }
            var texture = FileOf(it, modelType == "auto" ? "facing" : "texture");
            if (texture != null) fields.Add(E("texture", new object[] { E("id", Str(texture, "id")), Image("image", texture) }));
            if (facing?["dimensions"] is JsonObject dims)
                foreach (var d in new[] { "width", "height", "depth" })
                    if (Str(dims, d, "mm") is { } mm) fields.Add(E(d, new XElement("item", new XAttribute("key", "mm"), mm)));
            if (type == "accessory") { fields.Add(E("zone", Str(it, "display", "zone"))); fields.Add(E("behaviour", Str(it, "display", "behavior"))); }
            if (type == "compositeObject3D") fields.Add(E("xmlComposition", s.CompositeSources.GetValueOrDefault(Str(it, "id")) ?? ""));
            return fields.ToArray();
        }

        static XElement ItemEntry(Store s, JsonObject it, int key) => Entry(key, V4Class(Str(it, "type")), ItemFields(s, it));

        static object[] GuidelineFields(Store s, JsonObject g)
        {
            var linked = new[] { "brands", "itemFolders" }.SelectMany(l => g["catalog"]?[l] as JsonArray ?? new JsonArray()).Select(x => Str(x, "id"));
            var fields = new List<object>
            {
                E("id", Str(g, "id")), E("type", "guideline"), E("name", Str(g, "name")), E("creatorEmail", EmailOf(s, Str(g, "state", "created", "user", "id"))),
                E("isEnabled", B(Str(g, "state", "enabled"))), E("isArchived", B(Str(g, "state", "archived"))), Image("image", FileOf(g, "thumbnail")),
                E("marketIdList", string.Join(",", (g["markets"] as JsonArray ?? new JsonArray()).Select(m => Str(m, "id")))),
                E("categoryIdList", Str(g, "personalFolderId")), E("linkedCategoryIdList", string.Join(",", linked)),
                E("guidelineType", Str(g, "type") == "GUIDELINE_2D" ? "Guideline_2d" : "Guideline_3d"),
                E("startDate", Unix(Str(g, "startDate"))), E("endDate", Unix(Str(g, "endDate")))
            };
            if (Str(g, "campaign", "id") is { Length: > 0 } campaign) fields.Add(E("campaignId", campaign));
            return fields.ToArray();
        }

        static XElement FolderEntry(Store s, JsonObject f, int key) => Entry(key, "Category_VO", E("id", Str(f, "id")), E("type", Str(f, "type")), E("name", Str(f, "name")),
            E("creatorEmail", EmailOf(s, Str(f, "state", "created", "user", "id"))), E("parentId", ParentOf(f)), E("color", Str(f, "color")));

        // ---- authentication ----

        static Reply Login(Call c)
        {
            var p = c.V4Xml();
            var login = (string)p.Element("login") ?? "";
            var password = (string)p.Element("pwd") ?? "";
            var colon = login.IndexOf(':');
            var user = c.Store.CheckPassword(colon < 0 ? login : login.Substring(0, colon), password);
            var actAs = user;
            if (user != null && colon >= 0) actAs = user.CanUsurp ? c.Store.FindUser(login.Substring(colon + 1)) : null;
            var failed = Reply.Xml(E("security_auth_result", new object[] { E("success", "false"), E("message", "bad credentials") }), 401);
            if (user == null || actAs == null || !user.Allows("v4")) return failed;
            var session = c.Store.OpenCookieSession(actAs);
            var r = Reply.Xml(E("security_auth_result", new object[] { E("success", "true"), E("user", actAs.Email) }));
            r.Cookies.Add(("session", session.Key, false));
            r.Cookies.Add(("lorredor-login", session.LoginKey, false));
            return r;
        }

        static Reply Logout(Call c)
        {
            var s = c.Store.CheckCookies(c.Http.Request.Cookies["session"], c.Http.Request.Cookies["lorredor-login"]);
            c.Store.EndSession(s);
            var r = Reply.Xml(E("security_logout_result", E("success", s != null ? "true" : "false")));
            r.Cookies.Add(("session", null, true));
            r.Cookies.Add(("lorredor-login", null, true));
            return r;
        }

        static Reply IsLoggedIn(Call c)
        {
            var s = c.Store.CheckCookies(c.Http.Request.Cookies["session"], c.Http.Request.Cookies["lorredor-login"]);
            return Reply.Xml(new XElement("item", new XAttribute("type", "bool"), s != null ? "true" : "false"));
        }

        // ---- configuration, guideline, campaign, sources ----

        static Reply Config(Call c)
        {
            var s = c.Store;
            var u = c.User;
            var acl = (s.Config3d["acl"] as JsonArray ?? new JsonArray()).Select((rule, i) => Entry("r" + (i + 1), "ACL_Rule",
                E("type", Str(rule, "type")), E("resource", Str(rule, "resource")), E("role", Str(rule, "role")),
                E("privileges", (Strings(rule["privileges"]) ?? new List<string>()).Select((p, j) => new XElement("item", new XAttribute("key", j), p))), E("assert")));
            var locales = s.Locales().Select(l => new XElement("item", new XAttribute("key", l.Key),
                new XElement("item", new XAttribute("key", "application"), "{base}/files/locales/" + l.Value.App),
                l.Value.Instance == null ? null : new XElement("item", new XAttribute("key", "instance"), "{base}/files/locales/" + l.Value.Instance)));
            XElement UserItem(string key, string value) => new XElement("item", new XAttribute("key", key), value);
            return Reply.Xml(E("vo_config_3d", new object[]
            {
                E("application", E("hidef", B(Str(s.Config3d, "hidef")))), E("acl", acl), E("locales", locales),
                E("user", new object[] { UserItem("email", u.Email), UserItem("firstname", u.FirstName), UserItem("lastname", u.LastName), UserItem("role", u.Role), UserItem("unit", u.Unit), UserItem("locale", u.Locale) })
            }));
        }

        static Reply GetGuideline(Call c)
        {
            var g = c.Store.Guideline(Id(c));
            return g == null ? Reply.Status(404, "no such guideline") : Reply.Xml(E("guideline_vo", GuidelineFields(c.Store, g)));
        }

        static Reply ChangeList(Call c)
        {
            var id = Id(c);
            return Envelope(c.Store.Saves.Where(x => x.ElementId == id && x.Kind == "guideline").Select((x, i) => Entry(i, "VO_History",
                E("id", i + 1), E("type", "history"), E("name", "save"), E("creatorEmail", EmailOf(c.Store, x.UserId)),
                E("date", new DateTimeOffset(x.At).ToUnixTimeSeconds()), E("endpoint", "{base}" + x.Endpoint))));
        }

        static Reply GetCampaign(Call c)
        {
            var k = c.Store.Campaign(Id(c));
            return k == null ? Reply.Status(404, "no such campaign") : Reply.Xml(E("campaign_vo", new object[] { E("id", Str(k, "id")), E("name", Str(k, "name")) }));
        }

        static Reply DocumentXml(Call c)
        {
            var id = Id(c);
            if (c.Store.Guideline(id) == null) return Reply.Status(404, "no such guideline");
            return Reply.Raw(c.Store.Sources.GetValueOrDefault(id) ?? "", "text/xml; charset=utf-8");   // empty body = empty guideline
        }

        static Reply SaveDocument(Call c)
        {
            var (id, data) = IdAndData(c, "data");
            if (c.Store.Guideline(id) == null) return Reply.Status(404, "no such guideline");
            c.Store.SaveGuidelineSource(id, data, null, c.User, "/data/guideline/savedocument");
            return Done();
        }

        static Reply SaveCompositeXml(Call c)
        {
            var (id, data) = IdAndData(c, "data");
            if (c.Store.Item(id) == null) return Reply.Status(404, "no such item");
            c.Store.SaveCompositeSource(id, data, c.User, "/data/composite3d/savexml");
            return Done();
        }

        static (string Id, string Data) IdAndData(Call c, string dataKey)
        {
            var p = c.V4Xml();
            string Value(string key) => p.Elements("item").FirstOrDefault(e => (string)e.Attribute("key") == key)?.Value;
            return (Value("id")?.Trim(), Value(dataKey));
        }

        static Reply GenerateCompositeUrl(Call c)
        {
            var xml = c.V4Xml().Elements("item").FirstOrDefault(e => (string)e.Attribute("key") == "xml")?.Value;
            if (string.IsNullOrEmpty(xml)) throw new BadRequest("missing xml");
            var item = c.Store.CreateComposite(xml, c.User, null);
            return Envelope(new[] { new XElement("item", new XAttribute("key", "url"), "{base}/#/item/edit?itemId=" + Str(item, "id")) });
        }

        // ---- catalog ----

        static Reply ContentByIds(Call c)
        {
            var p = c.V4Xml();
            var ids = p.Descendants("idList").Elements("id").Select(e => e.Value.Trim()).ToList();
            var items = c.Store.FilterItems(new ItemQuery { Ids = ids });
            return Envelope(items.Select((it, i) => ItemEntry(c.Store, it, i)));
        }

        static Reply CompositeContent(Call c)
        {
            var it = c.Store.Item(Id(c));
            return it == null ? Reply.Status(404, "no such item") : Reply.Xml(E("vo_reference_compositeobject3d", ItemFields(c.Store, it)));
        }

        /// <summary>The filter entry of a `<search type="VO_Search"><filter><item type="…" key="0">…</item></filter></search>` body.</summary>
        static XElement Filter(Call c) => c.V4Xml().DescendantsAndSelf("filter").Elements("item").FirstOrDefault();

        static ItemQuery ItemQueryOf(XElement f) => new ItemQuery
        {
            Ids = List(f, "id"), Names = List(f, "name"), Types = List(f, "type"), FolderIds = List(f, "categoryId"), MarketIds = List(f, "marketId"),
            Codes = List(f, "code1"), Text = (string)f?.Element("fullText"), Enabled = Flag(f, "isEnabled"), Archived = Flag(f, "isArchived")
        };

        static Reply Search(Call c)
        {
            var f = Filter(c);
            var type = (string)f?.Attribute("type") ?? "";
            if (type == "Guideline_Filter_VO")
            {
                var types = List(f, "guidelineType")?.Select(t => t.StartsWith("Guideline_2", StringComparison.OrdinalIgnoreCase) ? "GUIDELINE_2D" : "GUIDELINE_3D").ToList();
                var list = c.Store.FilterGuidelines(List(f, "categoryId")?.FirstOrDefault(), types, List(f, "id"), List(f, "name"), Flag(f, "isEnabled"), Flag(f, "isArchived"));
                return Envelope(list.Select((g, i) => Entry(i, "Guideline_VO", GuidelineFields(c.Store, g))));
            }
            if (type.StartsWith("VO_Reference", StringComparison.Ordinal))
            {
                var q = ItemQueryOf(f);
                if (type == "VO_Reference_Object3D_Filter") q.Types = new List<string> { "object3D", "storeComponent", "fixture" };
                return Envelope(c.Store.FilterItems(q).Select((it, i) => ItemEntry(c.Store, it, i)));
            }
            if (type == "Turnover_Dataset_Filter_VO")   // the sales datasets (turnover.json) of the asked state, ids, markets
            {
                var (enabled, archived, ids, markets) = (Flag(f, "isEnabled"), Flag(f, "isArchived"), List(f, "id"), List(f, "marketId"));
                return Envelope(c.Store.Turnover.Where(d => (enabled == null || enabled == (Str(d, "enabled") == "true")) && (archived == null || archived == (Str(d, "archived") == "true"))
                        && (ids == null || ids.Contains(Str(d, "id"))) && (markets == null || markets.Intersect(Strings(d["markets"]) ?? new List<string>()).Any()))
                    .Select((d, i) => Entry(i, "Turnover_Dataset_VO", E("id", Str(d, "id")), E("type", "turnoverDataset"), E("name", Str(d, "name")), E("isEnabled", B(Str(d, "enabled"))),
                        E("isArchived", B(Str(d, "archived"))), new XElement("filter", E("info", Str(d, "info")), E("referenceCode"),
                            new XElement("granularity", (Strings(d["granularity"]) ?? new List<string>()).Select((g, j) => Entry(j, null, g))), E("segmentation")))));
            }
            return Envelope(Enumerable.Empty<XElement>());   // other searches: none in the stand-in
        }

        static Reply Folders(Call c, bool personal)
        {
            var s = c.Store;
            IEnumerable<JsonObject> folders;
            if (personal)
                folders = s.Folders.Where(f => Str(f, "type") == "personal" && string.Equals(Str(f, "state", "created", "user", "id"), c.User.Id, StringComparison.OrdinalIgnoreCase));
            else
            {
                var f = Filter(c);
                var roots = List(f, "categoryId");
                var within = roots == null ? null : s.Subtree(roots);
                folders = s.Folders.Where(x => Str(x, "type") != "personal" && (within == null || within.Contains(Str(x, "id"))));
                var types = List(f, "type");
                if ((string)f?.Attribute("type") == "VO_Reference_Object3D_Filter") types = new List<string> { "object3D", "storeComponent", "fixture" };
                if (types != null)   // keep the folders that hold items of the asked types
                    folders = folders.Where(x => s.FilterItems(new ItemQuery { Types = types, FolderIds = new List<string> { Str(x, "id") } }).Count > 0);
            }
            return Envelope(folders.Select((f, i) => FolderEntry(s, f, i)));
        }

        static Reply Themes(Call c)
        {
            var ids = c.V4Xml().DescendantsAndSelf("id").Select(e => e.Value.Trim()).ToList();
            return Envelope(c.Store.Themes.Where(t => ids.Count == 0 || ids.Contains(Str(t, "id"))).Select((t, i) => Entry(i, "VO_VisualElementTheme",
                E("id", Str(t, "id")), E("type", "visualElementTheme"), E("name", Str(t, "name")), E("url", "{base}/files/themes/" + Str(t, "id")),
                E("uuid", Str(t, "uuid")), E("modificationDate", Str(t, "modificationDate")))));
        }

        // ---- logs ----

        static Reply LogActions(Call c)
        {
            var p = c.V4Xml();
            c.Store.ActionLogs.Add(new ActionLog
            {
                Api = "v4", ElementId = ((string)p.Element("guidelineId"))?.Trim(), Type = "guideline", At = DateTime.UtcNow,
                Actions = p.Descendants("action").Select(a => a.Value).ToList()
            });
            return Done();
        }

        static Reply Log3d(Call c)
        {
            var p = c.V4Xml();
            var id = ((string)p.Element("itemId"))?.Trim();
            foreach (var l in p.Descendants("log"))
                c.Store.TechLogs.Add(new TechLog { Api = "v4", ElementId = id, Type = "guideline", Level = (string)l.Element("level"), Message = (string)l.Element("message"), StackTrace = (string)l.Element("stackTrace"), At = DateTime.UtcNow });
            return Done();
        }

        static Reply ClearActions(Call c)
        {
            var id = Id(c);
            c.Store.ActionLogs.RemoveAll(a => a.ElementId == id);
            return Done();
        }

        // ---- exports ----

        static Reply Export(Call c, string endpoint, string format)
        {
            var p = c.V4Params() ?? "";
            var gid = Regex.Match(p, "<item[^>]*\\bkey=\"0\"[^>]*>\\s*([^<\\s]+)\\s*</item>").Groups[1].Value;
            if (c.Store.Guideline(gid) == null) return Reply.Status(404, "no such guideline: " + gid);
            if (format == "office") format = p.Contains("Excel", StringComparison.OrdinalIgnoreCase) ? "xlsx" : "pptx";
            var job = c.Store.CreateExport("v4", gid, format, "/data/guideline/" + endpoint, p, readyNow: endpoint == "export");
            return Reply.Xml(new XElement("item", "{base}/files/exports/" + job.FileName));
        }

        static Reply Ping(Call c)
        {
            var url = ((string)c.V4Xml().DescendantsAndSelf("url").FirstOrDefault() ?? "").Trim();
            var name = url.Split('?')[0].TrimEnd('/');
            name = name.Substring(name.LastIndexOf('/') + 1);
            if (!c.Store.Exports.TryGetValue(System.IO.Path.GetFileNameWithoutExtension(name), out var job)) return Reply.Status(404, "no such export");
            return Reply.Xml(new XElement("item", c.Store.Poll(job) ? "true" : "false"));
        }

        // ---- turnover: computed from the datasets of turnover.json (periods; sales rows of a code and segment values, one amount a period) ----

        /// <summary>A Turnover_Data_Filter_VO (`<filter>`, `<Turnover_Data_Filter_VO>` or a zone's `<item>`): its dataset (by `info`) and the
        /// sales rows' amounts that it selects (codes, segment values, periods within dateStart..dateEnd); `free` leaves that segment
        /// unchosen, `allCodes` ignores the codes.</summary>
        static IEnumerable<(JsonNode Row, int Period, double Amount)> Sales(Store s, XElement f, string free = null, bool allCodes = false)
        {
            var set = Dataset(s, f);
            if (set == null) return Enumerable.Empty<(JsonNode, int, double)>();
            var codes = allCodes ? null : List(f, "referenceCode");
            var chosen = (f.Element("segmentation")?.Elements() ?? Enumerable.Empty<XElement>())
                .Select(e => (Name: (string)e.Attribute("key") ?? e.Name.LocalName, Values: e.Elements("item").Select(i => i.Value.Trim()).ToList()))
                .Where(x => x.Name != free && x.Values.Count > 0).ToList();
            double Date(string name, double otherwise) => double.TryParse((string)f.Element(name), NumberStyles.Float, CultureInfo.InvariantCulture, out var d) ? d : otherwise;
            var periods = Periods(set);
            var (from, to) = (Date("dateStart", double.MinValue), Date("dateEnd", double.MaxValue));
            return (set["sales"] as JsonArray ?? new JsonArray()).Where(r => (codes == null || codes.Contains(Str(r, "code"))) && chosen.All(x => x.Values.Contains(Str(r, x.Name))))
                .SelectMany(r => periods.Select((p, i) => (Row: r, Period: i, Amount: r["amounts"]?[i] is JsonValue v && p.Start >= from && p.End <= to ? v.GetValue<double>() : (double?)null)))
                .Where(x => x.Amount != null).Select(x => (x.Row, x.Period, x.Amount.Value)).ToList();
        }

        static List<(long Start, long End)> Periods(JsonNode set) =>
            (set["periods"] as JsonArray ?? new JsonArray()).Select(p => (Unix(Str(p[0])), Unix(Str(p[1])))).ToList();

        static JsonObject Dataset(Store s, XElement f) => s.Turnover.FirstOrDefault(d => Str(d, "info") == ((string)f?.Element("info"))?.Trim());

        /// <summary>The filter inside `<data>` (next to `<segmentation>S</segmentation>` or `<field>G</field>`), or the root itself.</summary>
        static XElement DataFilter(XElement p) => p.Name == "data" ? p.Elements().FirstOrDefault(e => e.Name != "segmentation" && e.Name != "field") : p;

        // each zone's share (%) of the sales under its filter: its codes' sales over all the codes' sales
        static Reply TurnoverByZone(Call c) => Envelope(c.V4Xml().Elements("item").Where(z => z.Attribute("key") != null).Select(z =>
        {
            var total = Sales(c.Store, z, allCodes: true).Sum(x => x.Amount);
            var share = total == 0 ? 0 : 100 * Sales(c.Store, z).Sum(x => x.Amount) / total;
            return new XElement("item", new XAttribute("key", (string)z.Attribute("key")), share.ToString("0.##", CultureInfo.InvariantCulture));
        }));

        // each sold requested code's colour, from green (0) to red (the best seller among the codes) by its sales over the best seller's
        static Reply TurnoverGradient(Call c)
        {
            var sums = Sales(c.Store, c.V4Xml()).GroupBy(x => Str(x.Row, "code")).Select(g => (Code: g.Key, Sum: g.Sum(x => x.Amount))).ToList();
            var max = sums.Count == 0 ? 0 : sums.Max(x => x.Sum);
            var map = sums.Select(x => (x.Code, Red: max <= 0 ? 0 : (uint)Math.Round(255 * x.Sum / max))).Select(x => new XElement("item", new XAttribute("key", x.Code),
                new XElement("item", new XAttribute("key", "value"), x.Red << 16 | (255 - x.Red) << 8)));
            return Reply.Xml(new XElement("root", E("size", sums.Count), E("map", map)));
        }

        // the dataset's values of segment S that have sales under the rest of the filter
        static Reply TurnoverSegmentationValues(Call c)
        {
            var p = c.V4Xml();
            var name = ((string)p.Element("segmentation") ?? (string)p.Element("field"))?.Trim();
            var f = DataFilter(p);
            var sold = Sales(c.Store, f, free: name).Select(x => Str(x.Row, name)).ToHashSet();
            var set = Dataset(c.Store, f);
            return Envelope((Strings(set?["segmentation"]?[name ?? ""]) ?? new List<string>()).Where(sold.Contains).Select(v => new XElement("item", new XAttribute("key", v), v)));
        }

        static Reply TurnoverPeriods(Call c)
        {
            // the client reads SerializableDictionary<int, SerializableDictionary<int, double>>: n -> { 0: start, 1: end } (unix s),
            // as its three readers (TurnoverImportBuilder, ExcelExportModelBuilder, TurnoverController.Form) take it: the dataset's periods with sales under the filter
            var f = DataFilter(c.V4Xml());
            f.Elements().Where(e => e.Name == "dateStart" || e.Name == "dateEnd").Remove();   // the periods to pick from: the dates already picked don't narrow them
            var set = Dataset(c.Store, f);
            var periods = set == null ? new List<(long Start, long End)>() : Periods(set);
            return Envelope(Sales(c.Store, f).Select(x => x.Period).Distinct().OrderBy(i => i).Select((i, n) => new XElement("item", new XAttribute("key", n),
                new XElement("item", new XAttribute("key", 0), periods[i].Start), new XElement("item", new XAttribute("key", 1), periods[i].End))));
        }

        static Reply WhatsNew(Call c)
        {
            XElement Kv(string key, object v) => new XElement("item", new XAttribute("key", key), v);
            var posts = c.Store.WhatsNew.Select((p, i) => new XElement("item", new XAttribute("key", i), new XAttribute("type", ""),
                Kv("timestamp", Str(p, "timestamp")), Kv("title", Str(p, "title")),
                Kv("content", (p["content"] as JsonArray ?? new JsonArray()).Select((b, j) => Kv(j.ToString(), new object[]
                {
                    Kv("paragraph", Str(b, "paragraph")),
                    Kv("list", (Strings(b["list"]) ?? new List<string>()).Select(x => new XElement("item", x))),
                    Str(b, "img") is { } img ? Kv("img", img) : null
                })))));
            return Reply.Xml(new XElement("array", new XAttribute("type", ""), posts));
        }
    }
}
