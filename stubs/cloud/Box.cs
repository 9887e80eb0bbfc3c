// Stands for the Box Content API (api.box.com/2.0 and upload.box.com/api/2.0), in Box's public JSON shapes:
// users/me, folders/{id}[/items], files/{id}, create folder, update (rename/move), copy, delete, search, download
// content, simple multipart upload (new file and new version) and chunked upload sessions (create, upload part,
// list parts, status, commit, abort). Requires a Bearer token issued by the stand-in's Box token endpoint.
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Http;

namespace CloudStandIn;

public sealed class Box
{
    private const long PartSize = 8 * 1024 * 1024;
    private readonly Services svc;
    private readonly Store store;

    public Box(Services svc)
    {
        this.svc = svc;
        store = new Store(Path.Combine(svc.DataDir, "box"), "0", "All Files", true, s => (100000 + s.NextCounter()).ToString());
    }

    private static string T(DateTime t) => t.ToUniversalTime().ToString("yyyy-MM-dd'T'HH:mm:ss'+00:00'");

    private static async Task Error(HttpContext ctx, int status, string code, string message, JsonObject contextInfo = null)
    {
        var o = new JsonObject { ["type"] = "error", ["status"] = status, ["code"] = code, ["message"] = message, ["request_id"] = Guid.NewGuid().ToString("N")[..12] };
        if (contextInfo != null) o["context_info"] = contextInfo;
        await Http.Json(ctx, status, o);
    }

    // A clashing file upload answers `conflicts` as the one conflicting file; other clashes answer an array.
    private Task StoreError(HttpContext ctx, StoreException e, Item conflictWith = null, bool upload = false) => e.Kind switch
    {
        "not_found" => Error(ctx, 404, "not_found", "Not Found"),
        "conflict" => Error(ctx, 409, "item_name_in_use", "Item with the same name already exists",
            conflictWith == null ? null : new JsonObject { ["conflicts"] = upload ? Mini(conflictWith) : new JsonArray(Mini(conflictWith)) }),
        "bad_name" => Error(ctx, 400, "item_name_invalid", e.Message),
        _ => Error(ctx, 400, "bad_request", e.Message)
    };

    private JsonObject User()
    {
        var a = svc.Account("box");
        return new JsonObject { ["type"] = "user", ["id"] = a.Id, ["name"] = a.Name, ["login"] = a.Email };
    }

    private JsonObject Mini(Item it)
    {
        var o = new JsonObject { ["type"] = it.Folder ? "folder" : "file", ["id"] = it.Id, ["sequence_id"] = it.Id == "0" ? null : it.Version.ToString(), ["etag"] = it.Id == "0" ? null : it.Version.ToString(), ["name"] = it.Name };
        if (!it.Folder)
        {
            o["sha1"] = it.Sha1;
            o["file_version"] = new JsonObject { ["type"] = "file_version", ["id"] = it.Rev.ToString(), ["sha1"] = it.Sha1 };
        }
        return o;
    }

    private JsonObject Full(Item it)
    {
        var o = Mini(it);
        var path = new JsonArray();
        if (it.Id != "0")
            for (var p = store.Get(it.ParentId); p != null; p = store.Get(p.ParentId)) path.Insert(0, Mini(p));
        var user = User();
        o["description"] = it.Description ?? "";
        o["size"] = it.Folder ? store.FolderSize(it.Id) : it.Size;
        o["path_collection"] = new JsonObject { ["total_count"] = path.Count, ["entries"] = path };
        o["created_at"] = it.Id == "0" ? null : T(it.Created);
        o["modified_at"] = it.Id == "0" ? null : T(it.Modified);
        o["trashed_at"] = null;
        o["purged_at"] = null;
        o["content_created_at"] = it.Id == "0" ? null : T(it.ClientCreated ?? it.Created);
        o["content_modified_at"] = it.Id == "0" ? null : T(it.ClientModified ?? it.Modified);
        o["created_by"] = user.DeepClone();
        o["modified_by"] = user.DeepClone();
        o["owned_by"] = user.DeepClone();
        o["shared_link"] = null;
        o["parent"] = it.Id == "0" ? null : Mini(store.Get(it.ParentId));
        o["item_status"] = "active";
        o["tags"] = new JsonArray();
        if (it.Folder) o["sync_state"] = "synced";
        return o;
    }

    public async Task<bool> Handle(HttpContext ctx, string host, string path)
    {
        string prefix = host == "upload.box.com" ? "/api/2.0/" : "/2.0/";
        if (!path.StartsWith(prefix)) return false;
        if (!svc.OAuth.Authorized(ctx, "box", out _))
        {
            ctx.Response.Headers.WWWAuthenticate = "Bearer realm=\"Service\", error=\"invalid_token\", error_description=\"The access token provided is invalid.\"";
            await Error(ctx, 401, "unauthorized", "Unauthorized");
            return true;
        }
        var seg = path.Substring(prefix.Length).Split('/', StringSplitOptions.RemoveEmptyEntries);
        string m = ctx.Request.Method;
        try
        {
            if (host == "upload.box.com") return await Upload(ctx, m, seg);
            switch (seg.Length > 0 ? seg[0] : "")
            {
                case "users" when seg.Length == 2 && seg[1] == "me" && m == "GET":
                    await Me(ctx);
                    return true;
                case "search" when seg.Length == 1 && m == "GET":
                    await Search(ctx);
                    return true;
                case "folders" when seg.Length == 1 && m == "POST":
                    await CreateFolder(ctx);
                    return true;
                case "folders" or "files" when seg.Length >= 2:
                    return await OnItem(ctx, m, seg[0] == "folders", seg[1], seg.Length > 2 ? seg[2] : null);
            }
        }
        catch (StoreException e)
        {
            await StoreError(ctx, e);
            return true;
        }
        return false;
    }

    private async Task Me(HttpContext ctx)
    {
        var a = svc.Account("box");
        var o = new JsonObject
        {
            ["type"] = "user", ["id"] = a.Id, ["name"] = a.Name, ["login"] = a.Email, ["created_at"] = T(a.Created), ["modified_at"] = T(a.Created),
            ["language"] = "en", ["timezone"] = "UTC", ["space_amount"] = svc.Quota, ["space_used"] = store.UsedBytes(), ["max_upload_size"] = 5L << 30,
            ["status"] = "active", ["job_title"] = "", ["phone"] = "", ["address"] = "", ["role"] = "user", ["my_tags"] = new JsonArray()
        };
        await Http.Json(ctx, 200, o);
    }

    private Item Typed(string id, bool folder)
    {
        var it = store.Get(id);
        if (it == null || it.Folder != folder) throw new StoreException("not_found", "Not Found");
        return it;
    }

    private async Task<bool> IfMatchFails(HttpContext ctx, Item it)
    {
        string want = ctx.Request.Headers.IfMatch.ToString().Trim('"');
        if (want.Length == 0 || want == it.Version.ToString()) return false;
        await Error(ctx, 412, "precondition_failed", "The resource has been modified. Please retrieve the resource again and retry");
        return true;
    }

    private async Task<bool> OnItem(HttpContext ctx, string m, bool folder, string id, string sub)
    {
        var it = Typed(id, folder);
        switch (sub)
        {
            case null when m == "GET":
                await Http.Json(ctx, 200, Full(it));
                return true;
            case "items" when folder && m == "GET":
                await ListItems(ctx, it);
                return true;
            case "content" when !folder && (m == "GET" || m == "HEAD"):
                await Http.SendFile(ctx, store.BlobPath(it.Id));
                return true;
            case "copy" when m == "POST":
            {
                var body = await Http.ReadJson(ctx);
                string parent = Http.Str(body["parent"], "id");
                if (parent == null) { await Error(ctx, 400, "bad_request", "parent.id is required"); return true; }
                Typed(parent, true);
                string name = Http.Str(body, "name") ?? it.Name;
                var clash = store.Child(parent, name);
                if (clash != null) { await StoreError(ctx, new StoreException("conflict", ""), clash); return true; }
                await Http.Json(ctx, 201, Full(store.Copy(it.Id, parent, name)));
                return true;
            }
            case null when m == "PUT":
            {
                if (await IfMatchFails(ctx, it)) return true;
                var body = await Http.ReadJson(ctx);
                string parent = Http.Str(body["parent"], "id");
                string name = Http.Str(body, "name");
                if (parent != null) Typed(parent, true);
                if (parent != null || name != null)
                {
                    var clash = store.Child(parent ?? it.ParentId, name ?? it.Name);
                    if (clash != null && clash.Id != it.Id) { await StoreError(ctx, new StoreException("conflict", ""), clash); return true; }
                    store.Move(it.Id, parent, name);
                }
                if (body.ContainsKey("description")) store.Update(it.Id, x => x.Description = Http.Str(body, "description"));
                await Http.Json(ctx, 200, Full(store.Require(it.Id)));
                return true;
            }
            case null when m == "DELETE":
            {
                if (await IfMatchFails(ctx, it)) return true;
                if (folder && store.Children(it.Id).Count > 0 && ctx.Request.Query["recursive"] != "true")
                {
                    await Error(ctx, 400, "folder_not_empty", "Cannot delete - folder not empty");
                    return true;
                }
                store.Delete(it.Id);
                Http.Empty(ctx, 204);
                return true;
            }
        }
        return false;
    }

    private static int IntQuery(HttpContext ctx, string name, int dflt) => int.TryParse(ctx.Request.Query[name], out var v) ? v : dflt;

    private async Task ListItems(HttpContext ctx, Item folder)
    {
        var all = store.Children(folder.Id);
        int limit = Math.Clamp(IntQuery(ctx, "limit", 100), 1, 1000);
        var o = new JsonObject();
        int offset;
        if (ctx.Request.Query["usemarker"] == "true")
        {
            string marker = ctx.Request.Query["marker"];
            offset = string.IsNullOrEmpty(marker) ? 0 : int.Parse(Encoding.ASCII.GetString(Convert.FromBase64String(marker)));
            int next = offset + limit;
            o["next_marker"] = next < all.Count ? Convert.ToBase64String(Encoding.ASCII.GetBytes(next.ToString())) : null;
        }
        else
        {
            offset = IntQuery(ctx, "offset", 0);
            o["total_count"] = all.Count;
            o["offset"] = offset;
        }
        o["limit"] = limit;
        o["entries"] = new JsonArray(all.Skip(offset).Take(limit).Select(i => (JsonNode)Full(i)).ToArray());
        o["order"] = new JsonArray(new JsonObject { ["by"] = "type", ["direction"] = "ASC" }, new JsonObject { ["by"] = "name", ["direction"] = "ASC" });
        await Http.Json(ctx, 200, o);
    }

    private async Task Search(HttpContext ctx)
    {
        string q = ctx.Request.Query["query"];
        if (string.IsNullOrEmpty(q)) { await Error(ctx, 400, "bad_request", "query is required"); return; }
        var ancestors = ((string)ctx.Request.Query["ancestor_folder_ids"] ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries);
        var hits = store.All().Where(i => i.Name.Contains(q, StringComparison.OrdinalIgnoreCase)
                                          && (ancestors.Length == 0 || ancestors.Any(a => store.IsUnder(i, a)))).ToList();
        int limit = Math.Clamp(IntQuery(ctx, "limit", 30), 1, 200), offset = IntQuery(ctx, "offset", 0);
        await Http.Json(ctx, 200, new JsonObject
        {
            ["total_count"] = hits.Count, ["limit"] = limit, ["offset"] = offset,
            ["entries"] = new JsonArray(hits.Skip(offset).Take(limit).Select(i => (JsonNode)Full(i)).ToArray())
        });
    }

    private async Task CreateFolder(HttpContext ctx)
    {
        var body = await Http.ReadJson(ctx);
        string name = Http.Str(body, "name");
        string parent = Http.Str(body["parent"], "id");
        if (name == null || parent == null) { await Error(ctx, 400, "bad_request", "name and parent.id are required"); return; }
        Typed(parent, true);
        var clash = store.Child(parent, name);
        if (clash != null) { await StoreError(ctx, new StoreException("conflict", ""), clash); return; }
        await Http.Json(ctx, 201, Full(store.CreateFolder(parent, name)));
    }

    // upload.box.com/api/2.0/files/...
    private async Task<bool> Upload(HttpContext ctx, string m, string[] seg)
    {
        if (seg.Length < 2 || seg[0] != "files") return false;
        if (seg.Length == 2 && seg[1] == "content" && m == "POST") { await Simple(ctx, null); return true; }
        if (seg.Length == 3 && seg[2] == "content" && m == "POST") { await Simple(ctx, Typed(seg[1], false)); return true; }
        if (seg.Length == 2 && seg[1] == "upload_sessions" && m == "POST") { await NewSession(ctx, null); return true; }
        if (seg.Length == 3 && seg[2] == "upload_sessions" && m == "POST") { await NewSession(ctx, Typed(seg[1], false)); return true; }
        if (seg.Length >= 3 && seg[1] == "upload_sessions")
        {
            var s = svc.Sessions.Get("box", seg[2]);
            if (s == null) { await Error(ctx, 404, "not_found", "Upload session not found"); return true; }
            string sub = seg.Length > 3 ? seg[3] : null;
            switch (sub)
            {
                case null when m == "PUT": await PutPart(ctx, s); return true;
                case null when m == "GET": await Http.Json(ctx, 200, SessionJson(ctx, s)); return true;
                case null when m == "DELETE": svc.Sessions.Delete(s); Http.Empty(ctx, 204); return true;
                case "parts" when m == "GET": await ListParts(ctx, s); return true;
                case "commit" when m == "POST": await Commit(ctx, s); return true;
            }
        }
        return false;
    }

    private async Task Simple(HttpContext ctx, Item existing)
    {
        if (!ctx.Request.HasFormContentType) { await Error(ctx, 400, "bad_request", "multipart/form-data expected"); return; }
        if (existing != null && await IfMatchFails(ctx, existing)) return;
        var form = await ctx.Request.ReadFormAsync();
        var attrs = Http.ParseJson(form["attributes"]);
        var file = form.Files.GetFile("file") ?? form.Files.FirstOrDefault();
        if (file == null) { await Error(ctx, 400, "bad_request", "the file part is missing"); return; }
        string name = Http.Str(attrs, "name") ?? (existing == null ? file.FileName : null);
        string parent = Http.Str(attrs["parent"], "id");
        if (existing == null && (string.IsNullOrEmpty(name) || parent == null)) { await Error(ctx, 400, "bad_request", "attributes name and parent.id are required"); return; }
        if (existing == null)
        {
            Typed(parent, true);
            var clash = store.Child(parent, name);
            if (clash != null) { await StoreError(ctx, new StoreException("conflict", ""), clash, true); return; }
        }
        string staged;
        await using (var s = file.OpenReadStream()) staged = (await store.Stage(s)).path;
        var it = store.PutFile(parent, name, staged, Http.Time(Http.Str(attrs, "content_modified_at")), Http.Time(Http.Str(attrs, "content_created_at")), existing?.Id, false);
        if (existing != null && name != null && name != it.Name) it = store.Move(it.Id, null, name);
        await Http.Json(ctx, existing == null ? 201 : 200, new JsonObject { ["total_count"] = 1, ["entries"] = new JsonArray(Full(it)) });
    }

    private JsonObject SessionJson(HttpContext ctx, UploadSession s)
    {
        string url = $"{ctx.Request.Scheme}://{ctx.Request.Host}/api/2.0/files/upload_sessions/{s.Id}";
        return new JsonObject
        {
            ["id"] = s.Id, ["type"] = "upload_session", ["session_expires_at"] = T(s.Expires), ["part_size"] = PartSize,
            ["total_parts"] = (int)((s.Total + PartSize - 1) / PartSize), ["num_parts_processed"] = s.Parts.Count,
            ["session_endpoints"] = new JsonObject
            {
                ["upload_part"] = url, ["commit"] = url + "/commit", ["abort"] = url, ["list_parts"] = url + "/parts", ["status"] = url, ["log_event"] = url + "/log"
            }
        };
    }

    private async Task NewSession(HttpContext ctx, Item existing)
    {
        var body = await Http.ReadJson(ctx);
        long size = Http.Long(body, "file_size");
        string name = Http.Str(body, "file_name");
        string folder = Http.Str(body, "folder_id");
        if (size < 0 || existing == null && (name == null || folder == null)) { await Error(ctx, 400, "bad_request", "file_size, file_name and folder_id are required"); return; }
        if (existing == null)
        {
            Typed(folder, true);
            var clash = store.Child(folder, name);
            if (clash != null) { await StoreError(ctx, new StoreException("conflict", ""), clash, true); return; }
        }
        var info = new JsonObject { ["folder_id"] = folder, ["file_name"] = name ?? existing?.Name, ["file_id"] = existing?.Id };
        var s = svc.Sessions.Create("box", size, info);
        await Http.Json(ctx, 201, SessionJson(ctx, s));
    }

    private async Task PutPart(HttpContext ctx, UploadSession s)
    {
        var range = System.Text.RegularExpressions.Regex.Match(ctx.Request.Headers.ContentRange.ToString(), @"bytes (\d+)-(\d+)/(\d+)");
        if (!range.Success) { await Error(ctx, 400, "bad_request", "Content-Range is required"); return; }
        long from = long.Parse(range.Groups[1].Value), to = long.Parse(range.Groups[2].Value), total = long.Parse(range.Groups[3].Value);
        if (total != s.Total || to < from || to >= total) { await Error(ctx, 416, "range_not_satisfiable", "The Content-Range does not fit the upload session"); return; }
        var (length, sha1) = await svc.Sessions.Write(s, from, ctx.Request.Body);
        if (length != to - from + 1) { await Error(ctx, 400, "bad_request", "The part's length does not match its Content-Range"); return; }
        string digest = ctx.Request.Headers["Digest"].ToString();
        if (digest.StartsWith("sha=", StringComparison.OrdinalIgnoreCase) && digest.Substring(4) != Convert.ToBase64String(sha1))
        {
            await Error(ctx, 412, "precondition_failed", "The digest of the part does not match its bytes");
            return;
        }
        string partId = Convert.ToHexString(SHA1.HashData(Encoding.ASCII.GetBytes(s.Id + ":" + from)))[..8];
        s.Parts.RemoveAll(p => p.Offset == from);
        var part = new UploadSession.Part { PartId = partId, Offset = from, Size = length, Sha1 = Convert.ToHexStringLower(sha1) };
        s.Parts.Add(part);
        s.Parts.Sort((a, b) => a.Offset.CompareTo(b.Offset));
        svc.Sessions.Save(s);
        await Http.Json(ctx, 200, new JsonObject { ["part"] = PartJson(part) });
    }

    private static JsonObject PartJson(UploadSession.Part p) =>
        new() { ["part_id"] = p.PartId, ["offset"] = p.Offset, ["size"] = p.Size, ["sha1"] = p.Sha1 };

    private async Task ListParts(HttpContext ctx, UploadSession s)
    {
        int limit = Math.Clamp(IntQuery(ctx, "limit", 1000), 1, 1000), offset = IntQuery(ctx, "offset", 0);
        await Http.Json(ctx, 200, new JsonObject
        {
            ["entries"] = new JsonArray(s.Parts.Skip(offset).Take(limit).Select(p => (JsonNode)PartJson(p)).ToArray()),
            ["offset"] = offset, ["limit"] = limit, ["total_count"] = s.Parts.Count
        });
    }

    private async Task Commit(HttpContext ctx, UploadSession s)
    {
        var body = await Http.ReadJson(ctx);
        var sent = (body["parts"] as JsonArray ?? new JsonArray()).Select(p => Http.Str(p, "part_id")).ToList();
        long covered = 0;
        foreach (var p in s.Parts)
        {
            if (p.Offset != covered) break;
            covered += p.Size;
        }
        if (covered != s.Total || !s.Parts.Select(p => p.PartId).SequenceEqual(sent))
        {
            await Error(ctx, 400, "bad_request", "The parts sent do not cover the file or do not match the uploaded parts");
            return;
        }
        var info = s.InfoJson();
        string fileId = Http.Str(info, "file_id");
        Item existing = fileId == null ? null : store.Get(fileId);
        if (existing != null && await IfMatchFails(ctx, existing)) return;
        byte[] whole;
        await using (var fs = File.OpenRead(svc.Sessions.DataPath(s.Id))) whole = await SHA1.HashDataAsync(fs);
        string digest = ctx.Request.Headers["Digest"].ToString();
        if (digest.StartsWith("sha=", StringComparison.OrdinalIgnoreCase) && digest.Substring(4) != Convert.ToBase64String(whole))
        {
            await Error(ctx, 422, "unprocessable_entity", "The digest of the file does not match the uploaded parts");
            return;
        }
        string staged = svc.Sessions.Finish(s);
        var attrs = body["attributes"];
        var it = store.PutFile(Http.Str(info, "folder_id"), Http.Str(info, "file_name"), staged, Http.Time(Http.Str(attrs, "content_modified_at")), null, existing?.Id, false);
        await Http.Json(ctx, 201, new JsonObject { ["total_count"] = 1, ["entries"] = new JsonArray(Full(it)) });
    }
}
