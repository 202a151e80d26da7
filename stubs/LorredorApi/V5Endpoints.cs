// Stand-in for the LORREDOR web API: the V5 endpoints (JSON and multipart, Bearer JWT with `exp`), mapped under the apiUrl prefix.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.Json.Nodes;
using static LorredorApi.Store;

namespace LorredorApi
{
    static class V5Endpoints
    {
        public static void Map(Server s, string p)
        {
            s.Route("POST", p + "/auth/token", Auth.None, IssueToken);
            s.Route("POST", p + "/auth/token/refresh", Auth.Bearer, c => Reply.Json(new JsonObject { ["token"] = c.Store.IssueToken(c.User, c.Session.Instance) }));
            s.Route("DELETE", p + "/auth/token", Auth.Bearer, c => { c.Store.EndSession(c.Session); return Reply.Json(new JsonObject()); });
            s.Route("GET", p + "/privates/user/acl", Auth.Bearer, Acl);
            s.Route("GET", p + "/privates/me", Auth.Bearer, Me);
            s.Route("GET", p + "/privates/instance/translation/legacy", Auth.Bearer, Translations);
            s.Route("GET", p + "/items/types", Auth.Bearer, c => Reply.Json(c.Store.ItemTypes.DeepClone()));
            s.Route("GET", p + "/privates/guidelines/{gid}/itemTypes", Auth.Bearer, GuidelineItemTypes);
            s.Route("GET", p + "/items/types/used", Auth.Bearer, c => UsedTypes(c, c.Store.Items));
            s.Route("GET", p + "/guidelines", Auth.Bearer, Guidelines);
            s.Route("GET", p + "/guidelines/personalfolders", Auth.Bearer, PersonalFolders);
            s.Route("GET", p + "/guidelines/campaigns/{cid}", Auth.Bearer, Campaign);
            s.Route("GET", p + "/guidelines/{gid}", Auth.Bearer, c => WithGuideline(c, g => Reply.Json(GuidelineJson(c.Store, g))));
            s.Route("GET", p + "/guidelines/{gid}/files/source", Auth.Bearer, SourceFile);
            s.Route("POST", p + "/privates/guidelines/{gid}/items", Auth.Bearer, GuidelineItems);
            s.Route("POST", p + "/privates/composite3D/{cid}/items", Auth.Bearer, CompositeItems);
            s.Route("POST", p + "/privates/items/search", Auth.Bearer, c => Items(c, Query(c)));
            s.Route("POST", p + "/model3ds/files/assetbundles", Auth.Bearer, AssetBundles);
            s.Route("GET", p + "/model3ds/{id}/files/assetbundle", Auth.Bearer, c => c.Store.Assets.ContainsKey(c.Route("id")) ? Reply.Json(AssetJson(c.Store, c.Route("id"))) : Reply.Status(404, "no such model3d"));
            s.Route("POST", p + "/privates/items/variant/search", Auth.Bearer, Variants);
            s.Route("GET", p + "/privates/guidelines/{gid}/catalog/tree", Auth.Bearer, c => WithGuideline(c, g => Tree(c, c.Store.CatalogOf(g))));
            s.Route("GET", p + "/privates/composite3D/{cid}/catalog/tree", Auth.Bearer, c => Tree(c, null));
            s.Route("POST", p + "/privates/guidelines/{gid}/files/source", Auth.Bearer, SaveGuidelineSource);
            s.Route("POST", p + "/items/{itemId}/files/source", Auth.Bearer, SaveItemSource);
            s.Route("POST", p + "/privates/composite3D/fromGuideline", Auth.Bearer, CompositeFromGuideline);
            s.Route("POST", p + "/privates/logs/display3d/actionlogs", Auth.Bearer, ActionLogs);
            s.Route("DELETE", p + "/privates/logs/display3d/actionlogs/{type}/{id}", Auth.Bearer, c =>
            {
                c.Store.ActionLogs.RemoveAll(a => a.ElementId == c.Route("id"));
                return Reply.Json(new JsonObject());
            });
            s.Route("POST", p + "/privates/logs/display3d/techlogs", Auth.Bearer, TechLogs);
            s.Route("POST", p + "/privates/guidelines/{gid}/export3dViews", Auth.Bearer, c => WithGuideline(c, g =>
            {
                var job = c.Store.CreateExport("v5", Str(g, "id"), "png", "export3dViews", c.Body, readyNow: false);
                return Reply.Json(new JsonObject { ["jobId"] = job.Id });
            }));
            s.Route("GET", p + "/privates/guidelines/{gid}/export3dViews/{jobId}", Auth.Bearer, ExportStatus);
            s.Route("GET", p + "/privates/migration/guidelines3d/{gid}/sourcev5ready", Auth.Bearer, c => WithGuideline(c, g => Reply.Raw(c.Store.Sources.ContainsKey(Str(g, "id")) ? "true" : "false", "text/plain")));
        }

        static Reply WithGuideline(Call c, Func<JsonObject, Reply> then) =>
            c.Store.Guideline(c.Route("gid")) is JsonObject g ? then(g) : Reply.Json(new JsonObject { ["error"] = "no such guideline" }, 404);

        // ---- authentication and user ----

        static Reply IssueToken(Call c)
        {
            var h = c.Header("authorization");
            string email = null, password = null;
            if (h.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase))
            {
                try
                {
                    var pair = Encoding.UTF8.GetString(Convert.FromBase64String(h.Substring(6).Trim()));
                    var colon = pair.IndexOf(':');
                    if (colon > 0) { email = pair.Substring(0, colon); password = pair.Substring(colon + 1); }
                }
                catch (FormatException) { }
            }
            var user = c.Store.CheckPassword(email, password);
            var instance = c.Header("x-lorredor-instance");
            var usurped = c.Header("x-lorredor-usurpedemail");
            var actAs = user;
            if (user != null && usurped.Length > 0 && !string.Equals(usurped, user.Email, StringComparison.OrdinalIgnoreCase))
                actAs = user.CanUsurp ? c.Store.FindUser(usurped) : null;
            if (user == null || actAs == null || !user.Allows("v5"))
                return Reply.Json(new JsonObject { ["error"] = "bad credentials" }, 401);
            if (instance.Length > 0 && actAs.Instance != null && !string.Equals(instance, actAs.Instance, StringComparison.OrdinalIgnoreCase))
                return Reply.Json(new JsonObject { ["error"] = "user is not in instance " + instance }, 401);
            return Reply.Json(new JsonObject { ["token"] = c.Store.IssueToken(actAs, instance.Length > 0 ? instance : actAs.Instance) });
        }

        static Reply Acl(Call c) => Reply.Json(new JsonObject
        {
            ["guidelines"] = new JsonObject { ["guideline"] = new JsonObject { ["editOthersGuidelines"] = c.User.Can("editOthersGuidelines") } },
            ["catalog"] = new JsonObject { ["item"] = new JsonObject { ["create"] = c.User.Can("itemCreate"), ["update"] = c.User.Can("itemUpdate") } }
        });

        static Reply Me(Call c) => Reply.Json(new JsonObject
        {
            ["id"] = c.User.Id, ["email"] = c.User.Email, ["firstName"] = c.User.FirstName, ["lastName"] = c.User.LastName,
            ["settings"] = new JsonObject { ["unitOfLength"] = c.User.Unit, ["locale"] = c.User.Locale }
        });

        static Reply Translations(Call c) => Reply.Json(new JsonArray(c.Store.Locales().Select(l => (JsonNode)new JsonObject
        {
            ["locale"] = l.Key, ["applicationFile"] = "{base}/files/locales/" + l.Value.App,
            ["instanceFile"] = l.Value.Instance == null ? null : "{base}/files/locales/" + l.Value.Instance
        }).ToArray()));

        static Reply UsedTypes(Call c, IEnumerable<JsonObject> items)
        {
            var asked = c.QueryList("type[]");
            var used = items.Select(i => Str(i, "type")).Where(t => !string.IsNullOrEmpty(t)).Distinct().Where(t => asked == null || asked.Contains(t)).OrderBy(t => t, StringComparer.Ordinal);
            return Reply.Json(new JsonArray(used.Select(t => (JsonNode)t).ToArray()));
        }

        static Reply GuidelineItemTypes(Call c) => WithGuideline(c, g => UsedTypes(c, c.Store.FilterItems(new ItemQuery { WithinFolders = c.Store.CatalogOf(g) })));

        // ---- guidelines, campaigns, folders ----

        /// <summary>A guideline as V5 JSON; its `files` list gains the `source` entry (URL + last save date) once a source is stored.</summary>
        static JsonObject GuidelineJson(Store s, JsonObject g)
        {
            var j = (JsonObject)g.DeepClone();
            var id = Str(g, "id");
            j.Remove("personalFolderId");
            var files = j["files"] as JsonArray ?? (JsonArray)(j["files"] = new JsonArray());
            if (s.Sources.ContainsKey(id))
                files.Add(SourceJson(s, id));
            return j;
        }

        static JsonObject SourceJson(Store s, string id) => new JsonObject
        {
            ["id"] = id + "-source", ["type"] = "source", ["fileURL"] = "{base}/files/sources/" + id + ".xml?rev=" + s.Saves.Count(x => x.ElementId == id),
            ["dimensions"] = null, ["state"] = new JsonObject { ["updated"] = new JsonObject { ["date"] = Iso(s.SourceDates.GetValueOrDefault(id, DateTime.UtcNow)) } }
        };

        static Reply Guidelines(Call c)
        {
            var list = c.Store.FilterGuidelines(c.Query("personalFolderId"), c.QueryList("type[]"), null, null, null, null);
            return Reply.Json(new JsonArray(list.Select(g => (JsonNode)GuidelineJson(c.Store, g)).ToArray()));
        }

        static Reply SourceFile(Call c) => WithGuideline(c, g =>
            c.Store.Sources.ContainsKey(Str(g, "id")) ? Reply.Json(SourceJson(c.Store, Str(g, "id"))) : Reply.Json(new JsonObject { ["error"] = "guideline has no source" }, 404));

        static Reply Campaign(Call c)
        {
            var k = c.Store.Campaign(c.Route("cid"));
            return k == null ? Reply.Json(new JsonObject { ["error"] = "no such campaign" }, 404) : Reply.Json(k.DeepClone());
        }

        static Reply PersonalFolders(Call c) => Reply.Json(new JsonArray(c.Store.Folders
            .Where(f => Str(f, "type") == "personal" && string.Equals(Str(f, "state", "created", "user", "id"), c.User.Id, StringComparison.OrdinalIgnoreCase))
            .Select(f => f.DeepClone()).ToArray()));

        /// <summary>`{"brands":[{"brand","itemCount"}],"folders":[{"folder","itemCount"}]}` of the catalog (`within` = a guideline's folders, null = all).</summary>
        static Reply Tree(Call c, HashSet<string> within)
        {
            var s = c.Store;
            var types = c.QueryList("type[]");
            var folders = s.Folders.Where(f => Str(f, "type") != "personal" && (within == null || within.Contains(Str(f, "id")))).ToList();
            int Count(JsonObject f) => s.FilterItems(new ItemQuery { Types = types, FolderIds = new List<string> { Str(f, "id") } }).Count;
            return Reply.Json(new JsonObject
            {
                ["brands"] = new JsonArray(folders.Where(s.IsBrand).Select(f => (JsonNode)new JsonObject { ["brand"] = f.DeepClone(), ["itemCount"] = Count(f) }).ToArray()),
                ["folders"] = new JsonArray(folders.Where(f => !s.IsBrand(f)).Select(f => (JsonNode)new JsonObject { ["folder"] = f.DeepClone(), ["itemCount"] = Count(f) }).ToArray())
            });
        }

        // ---- items ----

        /// <summary>The CatalogItemFilter body: `id, q, code, sort, order, folderId, guidelineId, "composite3dId ", rootFolderId, brandId, type, marketId, enabled, archived` (+ page, per_page).</summary>
        static ItemQuery Query(Call c)
        {
            var b = c.JsonBody() as JsonObject ?? new JsonObject();
            var folders = new[] { "folderId", "rootFolderId", "brandId" }.SelectMany(k => Strings(b[k]) ?? new List<string>()).ToList();
            return new ItemQuery
            {
                Ids = Strings(b["id"]), Text = Str(b, "q"), Codes = Strings(b["code"]), Sort = Str(b, "sort"), Order = Str(b, "order"),
                FolderIds = folders.Count > 0 ? folders : null, Types = Strings(b["type"]), MarketIds = Strings(b["marketId"]),
                Enabled = Bool(b["enabled"]), Archived = Bool(b["archived"])
            };
        }

        static Reply Items(Call c, ItemQuery q)
        {
            var items = c.Store.FilterItems(q);
            var body = c.JsonBody();
            if (int.TryParse(Str(body, "page"), out var page) && page > 0)   // SEARCH pages; the other requests get everything at once
            {
                var perPage = int.TryParse(Str(body, "per_page"), out var n) && n > 0 ? n : 50;
                var r = Reply.Json(new JsonArray(items.Skip((page - 1) * perPage).Take(perPage).Select(i => i.DeepClone()).ToArray()));
                r.Headers["X-Total-Count"] = items.Count.ToString();
                return r;
            }
            return Reply.Json(new JsonArray(items.Select(i => i.DeepClone()).ToArray()));
        }

        static Reply GuidelineItems(Call c) => WithGuideline(c, g =>
        {
            var q = Query(c);
            if (q.Ids == null) q.WithinFolders = c.Store.CatalogOf(g);   // scene loads ask by id; browsing stays in the guideline's catalog
            return Items(c, q);
        });

        static Reply CompositeItems(Call c)
        {
            var id = c.Route("cid");
            if (c.Store.Item(id) == null) return Reply.Json(new JsonObject { ["error"] = "no such composite" }, 404);
            var q = Query(c);
            if (q.Ids == null) q.WithinItems = ItemIdsIn(c.Store.CompositeSources.GetValueOrDefault(id));
            return Items(c, q);
        }

        static JsonObject AssetJson(Store s, string id) => new JsonObject
        {
            ["model3d"] = new JsonObject { ["id"] = id, ["url"] = "{base}/api/model3ds/" + id + "/files/assetbundle" },
            ["fileURL"] = "{base}/files/assets/" + id + ".json", ["checksum"] = Sha1(s.Assets[id])
        };

        static Reply AssetBundles(Call c)
        {
            var ids = Strings(c.JsonBody()["model3dIds"]) ?? new List<string>();
            return Reply.Json(new JsonArray(ids.Distinct().Where(c.Store.Assets.ContainsKey).Select(id => (JsonNode)AssetJson(c.Store, id)).ToArray()));
        }

        static Reply Variants(Call c)
        {
            var ids = Strings(c.JsonBody()["id"]) ?? new List<string>();
            return Reply.Json(new JsonArray(c.Store.Variants.Where(v => ids.Contains(Str(v, "itemId"))).Select(v => v.DeepClone()).ToArray()));
        }

        // ---- saving ----

        static Reply SaveGuidelineSource(Call c) => WithGuideline(c, g =>
        {
            var xml = c.Part("guidelineFile");
            var data = c.Part("guidelineData");
            if (xml == null || data == null) return Reply.Json(new JsonObject { ["error"] = "multipart needs guidelineFile and guidelineData" }, 400);
            var id = Str(g, "id");
            c.Store.SaveGuidelineSource(id, xml, data, c.User, "/privates/guidelines/" + id + "/files/source");
            return Reply.Json(SourceJson(c.Store, id));
        });

        static Reply SaveItemSource(Call c)
        {
            var id = c.Route("itemId");
            var xml = c.Part("itemFile");
            if (c.Store.Item(id) == null) return Reply.Json(new JsonObject { ["error"] = "no such item" }, 404);
            if (xml == null) return Reply.Json(new JsonObject { ["error"] = "multipart needs itemFile" }, 400);
            c.Store.SaveCompositeSource(id, xml, c.User, "/items/" + id + "/files/source");
            return Reply.Json(c.Store.Item(id).DeepClone());
        }

        static Reply CompositeFromGuideline(Call c)
        {
            var xml = c.Part("itemFile");
            if (xml == null) return Reply.Json(new JsonObject { ["error"] = "multipart needs itemFile" }, 400);
            return Reply.Json(c.Store.CreateComposite(xml, c.User, c.Part("guidelineId")).DeepClone(), 201);
        }

        // ---- logs ----

        static Reply ActionLogs(Call c)
        {
            var b = c.JsonBody();
            c.Store.ActionLogs.Add(new ActionLog
            {
                Api = "v5", ElementId = Str(b, "elementId"), Type = Str(b, "type"), At = DateTime.UtcNow,
                Actions = (b["actions"] as JsonArray ?? new JsonArray()).Select(a => a is JsonObject ? Str(a, "action") : Str(a)).ToList()
            });
            return Reply.Json(new JsonObject(), 201);
        }

        static Reply TechLogs(Call c)
        {
            var b = c.JsonBody();
            foreach (var l in b["logs"] as JsonArray ?? new JsonArray())
                c.Store.TechLogs.Add(new TechLog { Api = "v5", ElementId = Str(b, "elementId"), Type = Str(b, "type"), Level = Str(l, "level"), Message = Str(l, "message"), StackTrace = Str(l, "stackTrace"), At = DateTime.UtcNow });
            return Reply.Json(new JsonObject(), 201);
        }

        // ---- exports ----

        static Reply ExportStatus(Call c)
        {
            if (!c.Store.Exports.TryGetValue(c.Route("jobId"), out var job) || job.GuidelineId != c.Route("gid"))
                return Reply.Json(new JsonObject { ["error"] = "no such export job" }, 404);
            var done = c.Store.Poll(job);
            return Reply.Json(new JsonObject
            {
                ["jobId"] = job.Id, ["status"] = done ? "SUCCESSFUL" : job.Polls <= 1 ? "PENDING" : "PROCESSING",
                ["fileURL"] = done ? "{base}/files/exports/" + job.FileName : null
            });
        }
    }
}
