// Stands for Microsoft Graph's OneDrive and SharePoint API (graph.microsoft.com/v1.0), in Graph's public JSON
// shapes: /me/drive, /me/drives, /drives/{id}, /sites/root, /sites?search=, /sites/{host}:/{path}, /sites/{id}[/sites,
// /drive, /drives], and on a drive's items (root, items/{id}, root:/path:, items/{id}:/path:): get, children (list,
// create folder), content (download, simple upload), createUploadSession (+ the upload URL it returns), PATCH
// (rename/move), copy (with its monitor URL), DELETE, delta (token = the drive's change sequence), checkout/checkin (a
// checked-out item refuses another checkout, and one not checked out refuses checkin, with 409).
// Each drive's files live in <data>/graph/drives/<driveId>/; the SharePoint sites are <data>/graph/sites.json, made
// on first start from CLOUD_STANDIN_SHAREPOINT_SITES (comma list of site names; "Parent/Sub" makes a subsite).
using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Http;

namespace CloudStandIn;

public sealed class Graph
{
    private readonly Services svc;
    private readonly string dir;
    private readonly string spHost;
    private readonly ConcurrentDictionary<string, Store> drives = new();
    private readonly ConcurrentDictionary<string, string> copies = new();
    private readonly List<Site> sites;

    public sealed class Site
    {
        public string Id { get; set; }          // "host,collectionGuid,webGuid"
        public string Name { get; set; }
        public string DisplayName { get; set; }
        public string Path { get; set; }        // "" for the tenant root, "/sites/Name", "/sites/Name/Sub"
        public bool Root { get; set; }          // root web of a site collection
        public string ParentId { get; set; }
        public string DriveId { get; set; }
        public DateTime Created { get; set; }
    }

    private sealed class GraphError : Exception
    {
        public int Status; public string Code;
        public GraphError(int status, string code, string message) : base(message) { Status = status; Code = code; }
    }

    public Graph(Services svc)
    {
        this.svc = svc;
        dir = Path.Combine(svc.DataDir, "graph");
        Directory.CreateDirectory(dir);
        spHost = Environment.GetEnvironmentVariable("CLOUD_STANDIN_SHAREPOINT_HOST") ?? "standin.sharepoint.com";
        string file = Path.Combine(dir, "sites.json");
        if (File.Exists(file)) sites = JsonSerializer.Deserialize<List<Site>>(File.ReadAllText(file));
        else
        {
            sites = new List<Site> { NewSite("Communication site", "", true, null) };
            foreach (var n in (Environment.GetEnvironmentVariable("CLOUD_STANDIN_SHAREPOINT_SITES") ?? "Team Site,Projects,Projects/Archive")
                         .Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
            {
                var parts = n.Split('/');
                var parent = parts.Length > 1 ? sites.FirstOrDefault(s => s.Path == "/sites/" + parts[0]) : null;
                sites.Add(NewSite(parts[^1], (parent == null ? "/sites/" : parent.Path + "/") + parts[^1].Replace(" ", ""), parent == null, parent?.Id));
            }
            File.WriteAllText(file, JsonSerializer.Serialize(sites));
        }
    }

    private Site NewSite(string display, string path, bool root, string parentId) => new()
    {
        Id = $"{spHost},{Guid.NewGuid()},{Guid.NewGuid()}", Name = path == "" ? "" : path.Substring(path.LastIndexOf('/') + 1), DisplayName = display,
        Path = path, Root = root, ParentId = parentId, DriveId = NewDriveId(), Created = DateTime.UtcNow
    };

    private static string NewDriveId() => "b!" + Convert.ToBase64String(RandomNumberGenerator.GetBytes(30)).Replace('+', '-').Replace('/', '_');

    private string PersonalDriveId()
    {
        string file = Path.Combine(dir, "personal-drive-id");
        lock (drives)
        {
            if (!File.Exists(file)) File.WriteAllText(file, NewDriveId());
            return File.ReadAllText(file).Trim();
        }
    }

    private Store Drive(string driveId)
    {
        if (driveId != PersonalDriveId() && sites.All(s => s.DriveId != driveId)) throw new GraphError(404, "itemNotFound", "The drive could not be found.");
        return drives.GetOrAdd(driveId, id =>
        {
            string rootId = "01" + Convert.ToHexString(SHA1.HashData(Encoding.UTF8.GetBytes(id)))[..32];
            return new Store(Path.Combine(dir, "drives", id.Replace('/', '_')), rootId, "root", true,
                _ => "01" + Convert.ToHexString(RandomNumberGenerator.GetBytes(16)));
        });
    }

    private string Base(HttpContext ctx) => $"{ctx.Request.Scheme}://{ctx.Request.Host}/v1.0";

    private JsonObject User()
    {
        var a = svc.Account("microsoft");
        return new JsonObject { ["user"] = new JsonObject { ["displayName"] = a.Name, ["id"] = a.Id, ["email"] = a.Email } };
    }

    private JsonObject DriveJson(HttpContext ctx, string driveId)
    {
        var store = Drive(driveId);
        var site = sites.FirstOrDefault(s => s.DriveId == driveId);
        long used = store.UsedBytes();
        return new JsonObject
        {
            ["id"] = driveId, ["driveType"] = site == null ? "business" : "documentLibrary", ["name"] = site == null ? "OneDrive" : "Documents",
            ["createdDateTime"] = Http.Iso(store.Require(store.RootId).Created), ["lastModifiedDateTime"] = Http.Iso(store.Require(store.RootId).Modified),
            ["webUrl"] = site == null ? $"https://{spHost}/personal/me/Documents" : $"https://{spHost}{site.Path}/Shared%20Documents",
            ["owner"] = User(),
            ["quota"] = new JsonObject { ["total"] = svc.Quota, ["used"] = used, ["remaining"] = svc.Quota - used, ["deleted"] = 0, ["state"] = "normal" }
        };
    }

    private JsonObject SiteJson(Site s)
    {
        var o = new JsonObject
        {
            ["id"] = s.Id, ["name"] = s.Name, ["displayName"] = s.DisplayName, ["webUrl"] = $"https://{spHost}{s.Path}",
            ["createdDateTime"] = Http.Iso(s.Created), ["lastModifiedDateTime"] = Http.Iso(s.Created),
            ["siteCollection"] = new JsonObject { ["hostname"] = spHost }
        };
        if (s.Root) o["root"] = new JsonObject();
        return o;
    }

    private JsonObject ItemJson(HttpContext ctx, string driveId, Store store, Item it)
    {
        var o = new JsonObject
        {
            ["id"] = it.Id, ["name"] = it.Name, ["eTag"] = $"\"{{{it.Id}}},{it.Version}\"", ["cTag"] = $"\"c:{{{it.Id}}},{it.Rev}\"",
            ["createdDateTime"] = Http.Iso(it.Created), ["lastModifiedDateTime"] = Http.Iso(it.Modified),
            ["size"] = it.Folder ? store.FolderSize(it.Id) : it.Size,
            ["webUrl"] = $"https://{spHost}/drive{Uri.EscapeUriString(store.PathOf(it))}",
            ["createdBy"] = User(), ["lastModifiedBy"] = User(),
            ["fileSystemInfo"] = new JsonObject { ["createdDateTime"] = Http.Iso(it.ClientCreated ?? it.Created), ["lastModifiedDateTime"] = Http.Iso(it.ClientModified ?? it.Modified) }
        };
        var pr = new JsonObject { ["driveId"] = driveId, ["driveType"] = sites.Any(s => s.DriveId == driveId) ? "documentLibrary" : "business" };
        if (it.Id == store.RootId) o["root"] = new JsonObject();
        else
        {
            var parent = store.GetAny(it.ParentId);
            pr["id"] = it.ParentId;
            pr["path"] = "/drive/root:" + (parent == null ? "" : store.PathOf(parent));
        }
        o["parentReference"] = pr;
        if (it.Deleted)
        {
            o["deleted"] = new JsonObject { ["state"] = "deleted" };
            o.Remove("size");
        }
        else if (it.Folder) o["folder"] = new JsonObject { ["childCount"] = store.Children(it.Id).Count };
        else
        {
            o["file"] = new JsonObject { ["mimeType"] = it.MimeType ?? "application/octet-stream", ["hashes"] = new JsonObject { ["sha1Hash"] = it.Sha1?.ToUpperInvariant(), ["sha256Hash"] = it.Sha256?.ToUpperInvariant() } };
            o["@microsoft.graph.downloadUrl"] = $"{Base(ctx)}/drives/{driveId}/items/{it.Id}/content";
        }
        return o;
    }

    public async Task<bool> Handle(HttpContext ctx, string path)
    {
        try
        {
            if (path.StartsWith("/standin/graph/upload/")) return await UploadPart(ctx, path.Substring("/standin/graph/upload/".Length));
            if (!path.StartsWith("/v1.0/")) return false;
            if (path.StartsWith("/v1.0/standin/monitor/")) return await Monitor(ctx, path.Substring("/v1.0/standin/monitor/".Length));
            if (!svc.OAuth.Authorized(ctx, "microsoft", out bool expired))
                throw new GraphError(401, "InvalidAuthenticationToken", expired ? "Lifetime validation failed, the token is expired." : "Access token validation failure. Invalid audience.");
            return await Route(ctx, path.Substring(6));
        }
        catch (GraphError e)
        {
            await Http.Json(ctx, e.Status, new JsonObject { ["error"] = new JsonObject { ["code"] = e.Code, ["message"] = e.Message, ["innerError"] = new JsonObject { ["date"] = Http.Iso(DateTime.UtcNow), ["request-id"] = Guid.NewGuid().ToString() } } });
            return true;
        }
        catch (StoreException e)
        {
            var (status, code) = e.Kind switch { "not_found" => (404, "itemNotFound"), "conflict" => (409, "nameAlreadyExists"), _ => (400, "invalidRequest") };
            await Http.Json(ctx, status, new JsonObject { ["error"] = new JsonObject { ["code"] = code, ["message"] = e.Message } });
            return true;
        }
    }

    private Site FindSite(string reference)
    {
        // "host,coll,web", "coll,web", "root" or "host:/sites/Name[:]".
        if (reference == "root") return sites.First(s => s.Path == "");
        int colon = reference.IndexOf(':');
        if (colon >= 0)
        {
            string p = reference.Substring(colon + 1).TrimEnd(':').TrimEnd('/');
            return sites.FirstOrDefault(s => string.Equals(s.Path, p, StringComparison.OrdinalIgnoreCase)) ?? throw new GraphError(404, "itemNotFound", "Requested site could not be found");
        }
        return sites.FirstOrDefault(s => s.Id == reference || s.Id.EndsWith("," + reference) || s.Id.Split(',')[1] == reference)
               ?? throw new GraphError(404, "itemNotFound", "Requested site could not be found");
    }

    private async Task<bool> Route(HttpContext ctx, string p)
    {
        string m = ctx.Request.Method;
        string driveId, rest;
        if (p == "me/drives" && m == "GET") { await Http.Json(ctx, 200, new JsonObject { ["value"] = new JsonArray(DriveJson(ctx, PersonalDriveId())) }); return true; }
        if (p == "me/drive/sharedWithMe" && m == "GET") { await Http.Json(ctx, 200, new JsonObject { ["value"] = new JsonArray() }); return true; }
        if (p == "me/drive" || p.StartsWith("me/drive/")) { driveId = PersonalDriveId(); rest = p.Substring(8); }
        else if (p.StartsWith("drives/"))
        {
            int slash = p.IndexOf('/', 7);
            driveId = slash < 0 ? p.Substring(7) : p.Substring(7, slash - 7);
            rest = slash < 0 ? "" : p.Substring(slash);
        }
        else if (p == "sites" && m == "GET")
        {
            string q = ctx.Request.Query["search"];
            var found = sites.Where(s => string.IsNullOrEmpty(q) || q == "*" || s.DisplayName.Contains(q, StringComparison.OrdinalIgnoreCase) || s.Name.Contains(q, StringComparison.OrdinalIgnoreCase));
            await Http.Json(ctx, 200, new JsonObject { ["value"] = new JsonArray(found.Select(s => (JsonNode)SiteJson(s)).ToArray()) });
            return true;
        }
        else if (p.StartsWith("sites/"))
        {
            string after = p.Substring(6);
            string reference = after;
            string tail = "";
            int colon = after.IndexOf(':');
            int cut = colon >= 0 ? after.IndexOf(":/", colon + 1) : after.IndexOf('/');
            if (colon >= 0 && cut < 0) reference = after;
            else if (cut >= 0) { reference = after.Substring(0, colon >= 0 ? cut + 1 : cut); tail = after.Substring(colon >= 0 ? cut + 1 : cut); }
            var site = FindSite(reference);
            if (tail == "" && m == "GET") { await Http.Json(ctx, 200, SiteJson(site)); return true; }
            if (tail == "/sites" && m == "GET")
            {
                await Http.Json(ctx, 200, new JsonObject { ["value"] = new JsonArray(sites.Where(s => s.ParentId == site.Id).Select(s => (JsonNode)SiteJson(s)).ToArray()) });
                return true;
            }
            if (tail == "/drives" && m == "GET") { await Http.Json(ctx, 200, new JsonObject { ["value"] = new JsonArray(DriveJson(ctx, site.DriveId)) }); return true; }
            if (tail != "/drive" && !tail.StartsWith("/drive/")) return false;
            driveId = site.DriveId;
            rest = tail.Substring(6);
        }
        else return false;

        var store = Drive(driveId);
        if (rest == "" && m == "GET") { await Http.Json(ctx, 200, DriveJson(ctx, driveId)); return true; }

        // Item address: /root or /items/{id}, then an optional ":/relative/path:" and an action.
        Item baseItem;
        string after2;
        if (rest.StartsWith("/root")) { baseItem = store.Require(store.RootId); after2 = rest.Substring(5); }
        else if (rest.StartsWith("/items/"))
        {
            int end = rest.IndexOfAny(new[] { '/', ':' }, 7);
            string id = end < 0 ? rest.Substring(7) : rest.Substring(7, end - 7);
            baseItem = id == "root" ? store.Require(store.RootId) : store.Get(id) ?? throw new GraphError(404, "itemNotFound", "The resource could not be found.");
            after2 = end < 0 ? "" : rest.Substring(end);
        }
        else return false;
        string relPath = null;
        if (after2.StartsWith(":"))
        {
            int close = after2.IndexOf(':', 1);
            relPath = close < 0 ? after2.Substring(1) : after2.Substring(1, close - 1);
            after2 = close < 0 ? "" : after2.Substring(close + 1);
        }
        string action = after2.TrimEnd('/');
        Item target = relPath == null ? baseItem : store.Resolve(store.PathOf(baseItem) + "/" + relPath.Trim('/'));
        return await OnItem(ctx, m, driveId, store, baseItem, relPath, target, action);
    }

    private static string Behavior(HttpContext ctx, JsonObject body, string dflt) =>
        (string)ctx.Request.Query["@microsoft.graph.conflictBehavior"] ?? Http.Str(body, "@microsoft.graph.conflictBehavior") ?? dflt;

    // Parent and name of a path-addressed item that may not exist yet.
    private (Item parent, string name) NewTarget(Store store, Item baseItem, string relPath)
    {
        var parts = relPath.Trim('/').Split('/');
        var parent = parts.Length == 1 ? baseItem : store.Resolve(store.PathOf(baseItem) + "/" + string.Join("/", parts[..^1]));
        if (parent == null || !parent.Folder) throw new GraphError(404, "itemNotFound", "The parent folder could not be found.");
        return (parent, parts[^1]);
    }

    private async Task<bool> OnItem(HttpContext ctx, string m, string driveId, Store store, Item baseItem, string relPath, Item it, string action)
    {
        Item Need() => it ?? throw new GraphError(404, "itemNotFound", "The resource could not be found.");
        switch (action)
        {
            case "" when m == "GET":
                await Http.Json(ctx, 200, ItemJson(ctx, driveId, store, Need()));
                return true;
            case "" when m == "DELETE":
                CheckIfMatch(ctx, Need());
                store.Delete(it.Id);
                Http.Empty(ctx, 204);
                return true;
            case "" when m == "PATCH":
            {
                CheckIfMatch(ctx, Need());
                var body = await Http.ReadJson(ctx);
                string name = Http.Str(body, "name");
                string parent = Http.Str(body["parentReference"], "id");
                string parentPath = Http.Str(body["parentReference"], "path");
                if (parent == null && parentPath != null) parent = store.Resolve(parentPath.Substring(parentPath.IndexOf(':') + 1))?.Id;
                if (name != null || parent != null)
                    store.Move(it.Id, parent == "root" ? store.RootId : parent, name, Behavior(ctx, body, "fail") == "replace");
                if (body["fileSystemInfo"] is JsonObject fsi)
                    store.Update(it.Id, x =>
                    {
                        x.ClientModified = Http.Time(Http.Str(fsi, "lastModifiedDateTime")) ?? x.ClientModified;
                        x.ClientCreated = Http.Time(Http.Str(fsi, "createdDateTime")) ?? x.ClientCreated;
                    });
                await Http.Json(ctx, 200, ItemJson(ctx, driveId, store, store.Require(it.Id)));
                return true;
            }
            case "/children" when m == "GET":
            {
                if (!Need().Folder) throw new GraphError(400, "invalidRequest", "The item is not a folder.");
                var all = store.Children(it.Id);
                int top = int.TryParse(ctx.Request.Query["$top"], out var t) ? Math.Clamp(t, 1, 1000) : 200;
                int skip = int.TryParse(ctx.Request.Query["$skiptoken"], out var s) ? s : 0;
                var o = new JsonObject { ["value"] = new JsonArray(all.Skip(skip).Take(top).Select(i => (JsonNode)ItemJson(ctx, driveId, store, i)).ToArray()) };
                if (skip + top < all.Count) o["@odata.nextLink"] = $"{Base(ctx)}/drives/{driveId}/items/{it.Id}/children?$top={top}&$skiptoken={skip + top}";
                await Http.Json(ctx, 200, o);
                return true;
            }
            case "/children" when m == "POST":
            {
                var body = await Http.ReadJson(ctx);
                string name = Http.Str(body, "name");
                if (string.IsNullOrEmpty(name)) throw new GraphError(400, "invalidRequest", "A name is required.");
                if (!Need().Folder) throw new GraphError(400, "invalidRequest", "The item is not a folder.");
                var clash = store.Child(it.Id, name);
                string behavior = Behavior(ctx, body, "fail");
                if (clash != null && behavior == "rename") name = FreeName(store, it.Id, name);
                else if (clash != null && behavior == "replace") store.Delete(clash.Id);
                var created = store.CreateFolder(it.Id, name, Http.Time(Http.Str(body["fileSystemInfo"], "createdDateTime")));
                await Http.Json(ctx, 201, ItemJson(ctx, driveId, store, created));
                return true;
            }
            case "/content" when m == "GET" || m == "HEAD":
                if (Need().Folder) throw new GraphError(400, "invalidRequest", "A folder has no content.");
                await Http.SendFile(ctx, store.BlobPath(it.Id), it.MimeType ?? "application/octet-stream");
                return true;
            case "/content" when m == "PUT":
            {
                var (staged, _) = await store.Stage(ctx.Request.Body);
                string behavior = Behavior(ctx, null, "replace");
                Item result;
                if (it != null)
                {
                    if (it.Folder) { File.Delete(staged); throw new GraphError(409, "nameAlreadyExists", "A folder with that name exists."); }
                    if (relPath != null && behavior == "fail") { File.Delete(staged); throw new GraphError(409, "nameAlreadyExists", "The item already exists."); }
                    if (relPath != null && behavior == "rename") result = store.PutFile(it.ParentId, FreeName(store, it.ParentId, it.Name), staged, null, null, null, false, ctx.Request.ContentType);
                    else result = store.PutFile(null, null, staged, null, null, it.Id, false, ctx.Request.ContentType);
                }
                else
                {
                    if (relPath == null) { File.Delete(staged); throw new GraphError(404, "itemNotFound", "The resource could not be found."); }
                    var (parent, name) = NewTarget(store, baseItem, relPath);
                    result = store.PutFile(parent.Id, name, staged, null, null, null, false, ctx.Request.ContentType);
                }
                await Http.Json(ctx, it == null ? 201 : 200, ItemJson(ctx, driveId, store, result));
                return true;
            }
            case "/createUploadSession" when m == "POST":
            {
                var body = await Http.ReadJson(ctx);
                var item = body["item"] as JsonObject;
                string behavior = Behavior(ctx, item, "replace");
                var info = new JsonObject { ["driveId"] = driveId, ["behavior"] = behavior, ["fsi"] = item?["fileSystemInfo"]?.DeepClone() };
                if (it != null && relPath == null) info["fileId"] = it.Id;
                else
                {
                    var (parent, name) = NewTarget(store, baseItem, relPath ?? "");
                    if (it != null && behavior == "fail") throw new GraphError(409, "nameAlreadyExists", "The item already exists.");
                    info["parentId"] = parent.Id;
                    info["name"] = Http.Str(item, "name") ?? name;
                }
                var session = svc.Sessions.Create("graph", -1, info);
                await Http.Json(ctx, 200, new JsonObject
                {
                    ["uploadUrl"] = $"{ctx.Request.Scheme}://{ctx.Request.Host}/standin/graph/upload/{session.Id}",
                    ["expirationDateTime"] = Http.Iso(session.Expires), ["nextExpectedRanges"] = new JsonArray("0-")
                });
                return true;
            }
            case "/copy" when m == "POST":
            {
                var body = await Http.ReadJson(ctx);
                var pr = body["parentReference"] as JsonObject;
                string toDrive = Http.Str(pr, "driveId") ?? driveId;
                var toStore = Drive(toDrive);
                string toParent = Http.Str(pr, "id") ?? Need().ParentId;
                if (toParent == "root") toParent = toStore.RootId;
                string name = Http.Str(body, "name") ?? Need().Name;
                if (toStore.Child(toParent, name) != null) throw new GraphError(409, "nameAlreadyExists", "An item with that name already exists.");
                var copy = toStore == store ? store.Copy(it.Id, toParent, name) : CopyAcross(store, it, toStore, toParent, name);
                string monitor = Guid.NewGuid().ToString("N");
                copies[monitor] = toDrive + "|" + copy.Id;
                ctx.Response.Headers.Location = $"{Base(ctx)}/standin/monitor/{monitor}";
                ctx.Response.StatusCode = 202;
                return true;
            }
            case "/delta" when m == "GET":
                await Delta(ctx, driveId, store, Need());
                return true;
            case "/checkout" or "/checkin" when m == "POST":
                if (Need().CheckedOut == (action == "/checkout"))
                    throw new GraphError(409, it.CheckedOut ? "resourceLocked" : "invalidRequest", it.CheckedOut ? $"The file {it.Name} is checked out for editing." : $"The file {it.Name} is not checked out.");
                store.Update(it.Id, x => x.CheckedOut = action == "/checkout");
                Http.Empty(ctx, 204);
                return true;
        }
        return false;
    }

    private static void CheckIfMatch(HttpContext ctx, Item it)
    {
        string want = ctx.Request.Headers.IfMatch.ToString();
        if (want.Length > 0 && want != "*" && want != $"\"{{{it.Id}}},{it.Version}\"" && want != $"\"c:{{{it.Id}}},{it.Rev}\"")
            throw new GraphError(412, "preconditionFailed", "The resource has changed since the caller last read it.");
    }

    private static string FreeName(Store store, string parentId, string name)
    {
        string ext = Path.GetExtension(name), stem = name.Substring(0, name.Length - ext.Length);
        for (int i = 1; ; i++)
            if (store.Child(parentId, $"{stem} {i}{ext}") == null) return $"{stem} {i}{ext}";
    }

    private static Item CopyAcross(Store from, Item src, Store to, string parentId, string name)
    {
        if (src.Folder)
        {
            var folder = to.CreateFolder(parentId, name);
            foreach (var child in from.Children(src.Id)) CopyAcross(from, child, to, folder.Id, child.Name);
            return folder;
        }
        string staged = to.TempFile();
        File.Copy(from.BlobPath(src.Id), staged);
        return to.PutFile(parentId, name, staged, src.ClientModified, src.ClientCreated, null, false, src.MimeType);
    }

    private async Task<bool> Monitor(HttpContext ctx, string id)
    {
        if (!copies.TryGetValue(id, out var r)) throw new GraphError(404, "itemNotFound", "No such operation.");
        await Http.Json(ctx, 200, new JsonObject { ["operation"] = "itemCopy", ["status"] = "completed", ["percentageComplete"] = 100.0, ["resourceId"] = r.Split('|')[1] });
        return true;
    }

    // delta: with no token every item under the folder; token=latest nothing; token=N what changed after sequence N.
    private async Task Delta(HttpContext ctx, string driveId, Store store, Item folder)
    {
        string token = ctx.Request.Query["token"];
        int skip = int.TryParse(ctx.Request.Query["$skiptoken"], out var s) ? s : 0;
        long now = store.CurrentSeq;
        List<Item> items;
        if (token == "latest") items = new List<Item>();
        else if (string.IsNullOrEmpty(token)) { items = store.All().Where(i => store.IsUnder(i, folder.Id)).ToList(); items.Insert(0, folder); }
        else if (long.TryParse(token, out var since))
        {
            if (since > now) throw new GraphError(410, "resyncRequired", "The delta token is no longer valid.");
            items = store.ChangesSince(since).Where(i => !i.MovedAway && store.IsUnder(i, folder.Id)).ToList();
        }
        else throw new GraphError(400, "invalidRequest", "Invalid delta token.");
        const int page = 200;
        var o = new JsonObject { ["value"] = new JsonArray(items.Skip(skip).Take(page).Select(i => (JsonNode)ItemJson(ctx, driveId, store, i)).ToArray()) };
        string self = $"{Base(ctx)}/drives/{driveId}/items/{(folder.Id == store.RootId ? "root" : folder.Id)}/delta";
        if (skip + page < items.Count) o["@odata.nextLink"] = $"{self}?token={token}&$skiptoken={skip + page}";
        else o["@odata.deltaLink"] = $"{self}?token={now}";
        await Http.Json(ctx, 200, o);
    }

    // PUT <uploadUrl> with Content-Range "bytes a-b/total"; 202 with nextExpectedRanges until the last byte, then the item.
    private async Task<bool> UploadPart(HttpContext ctx, string id)
    {
        var session = svc.Sessions.Get("graph", id) ?? throw new GraphError(404, "itemNotFound", "The upload session was not found.");
        if (HttpMethods.IsDelete(ctx.Request.Method)) { svc.Sessions.Delete(session); Http.Empty(ctx, 204); return true; }
        if (HttpMethods.IsGet(ctx.Request.Method))
        {
            await Http.Json(ctx, 200, new JsonObject { ["expirationDateTime"] = Http.Iso(session.Expires), ["nextExpectedRanges"] = new JsonArray($"{session.Received}-") });
            return true;
        }
        if (!HttpMethods.IsPut(ctx.Request.Method)) return false;
        var range = System.Text.RegularExpressions.Regex.Match(ctx.Request.Headers.ContentRange.ToString(), @"bytes (\d+)-(\d+)/(\d+)");
        if (!range.Success) throw new GraphError(400, "invalidRequest", "Content-Range is required.");
        long from = long.Parse(range.Groups[1].Value), to = long.Parse(range.Groups[2].Value), total = long.Parse(range.Groups[3].Value);
        if (session.Total < 0) session.Total = total;
        if (from != session.Received || total != session.Total || to < from || to >= total)
            throw new GraphError(416, "invalidRange", $"The uploaded fragment overlaps or does not follow the received bytes; expected {session.Received}-.");
        var (length, _) = await svc.Sessions.Write(session, from, ctx.Request.Body);
        if (length != to - from + 1) throw new GraphError(400, "invalidRequest", "The fragment's length does not match its Content-Range.");
        svc.Sessions.Save(session);
        if (session.Received < session.Total)
        {
            await Http.Json(ctx, 202, new JsonObject { ["expirationDateTime"] = Http.Iso(session.Expires), ["nextExpectedRanges"] = new JsonArray($"{session.Received}-") });
            return true;
        }
        var info = session.InfoJson();
        string driveId = Http.Str(info, "driveId");
        var store = Drive(driveId);
        var fsi = info["fsi"] as JsonObject;
        DateTime? modified = Http.Time(Http.Str(fsi, "lastModifiedDateTime")), created = Http.Time(Http.Str(fsi, "createdDateTime"));
        string fileId = Http.Str(info, "fileId");
        string parentId = Http.Str(info, "parentId"), name = Http.Str(info, "name");
        string staged = svc.Sessions.Finish(session);
        Item result;
        bool isNew = fileId == null && store.Child(parentId, name) == null;
        if (fileId != null) result = store.PutFile(null, null, staged, modified, created, fileId, false);
        else if (Http.Str(info, "behavior") == "rename" && !isNew) result = store.PutFile(parentId, FreeName(store, parentId, name), staged, modified, created, null, false);
        else result = store.PutFile(parentId, name, staged, modified, created, null, Http.Str(info, "behavior") != "fail");
        await Http.Json(ctx, isNew ? 201 : 200, ItemJson(ctx, driveId, store, result));
        return true;
    }
}
