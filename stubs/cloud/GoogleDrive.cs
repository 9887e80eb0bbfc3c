// Stands for the Google Drive API v3 (www.googleapis.com/drive/v3 and /upload/drive/v3), in Drive's public JSON
// shapes: about, files.list (q with "'id' in parents", "name = / contains", "mimeType = / !=", "trashed = ",
// "sharedWithMe"; paging), files.get (metadata or alt=media), files.create (folders and metadata), uploads
// (uploadType=media, multipart and resumable, new files and new content), files.update (rename, move with
// addParents/removeParents, trash, times), files.copy, files.delete, changes.getStartPageToken and changes.list
// (page tokens are the store's change sequence), drives.list (no shared drives); files carry a webViewLink. Files in <data>/google/.
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.Net.Http.Headers;

namespace CloudStandIn;

public sealed class GoogleDrive
{
    private const string FolderMime = "application/vnd.google-apps.folder";
    private readonly Services svc;
    private readonly Store store;

    public GoogleDrive(Services svc)
    {
        this.svc = svc;
        store = new Store(Path.Combine(svc.DataDir, "google"), "0AStandInRootUk9PVA", "My Drive", false,
            _ => "1" + Convert.ToBase64String(RandomNumberGenerator.GetBytes(24)).Replace('+', '-').Replace('/', '_')[..32]) { UniqueNames = false };
    }

    private sealed class ApiError : Exception
    {
        public int Status; public string Reason;
        public ApiError(int status, string reason, string message) : base(message) { Status = status; Reason = reason; }
    }

    private static ApiError NotFound(string id) => new(404, "notFound", $"File not found: {id}.");

    private JsonObject User()
    {
        var a = svc.Account("google");
        return new JsonObject { ["kind"] = "drive#user", ["displayName"] = a.Name, ["emailAddress"] = a.Email, ["permissionId"] = a.Id, ["me"] = true };
    }

    private JsonObject FileJson(Item it)
    {
        var o = new JsonObject
        {
            ["kind"] = "drive#file", ["id"] = it.Id, ["name"] = it.Name, ["mimeType"] = it.Folder ? FolderMime : it.MimeType ?? "application/octet-stream",
            ["parents"] = it.Id == store.RootId ? new JsonArray() : new JsonArray(it.ParentId),
            ["createdTime"] = Http.IsoMs(it.ClientCreated ?? it.Created), ["modifiedTime"] = Http.IsoMs(it.ClientModified ?? it.Modified),
            ["trashed"] = it.Trashed, ["explicitlyTrashed"] = it.Trashed, ["version"] = it.Seq.ToString(), ["ownedByMe"] = true,
            ["owners"] = new JsonArray(User()), ["description"] = it.Description,
            ["webViewLink"] = it.Folder ? $"https://drive.google.com/drive/folders/{it.Id}" : $"https://drive.google.com/file/d/{it.Id}/view?usp=drivesdk"
        };
        if (!it.Folder)
        {
            o["size"] = it.Size.ToString();
            o["md5Checksum"] = it.Md5;
            o["sha1Checksum"] = it.Sha1;
            o["sha256Checksum"] = it.Sha256;
            o["headRevisionId"] = it.Rev.ToString();
            o["fileExtension"] = Path.GetExtension(it.Name).TrimStart('.');
        }
        return o;
    }

    private Item Get(string id) => (id == "root" ? store.Get(store.RootId) : store.Get(id)) ?? throw NotFound(id);

    public async Task<bool> Handle(HttpContext ctx, string path)
    {
        bool upload = path.StartsWith("/upload/drive/v3/");
        if (!upload && !path.StartsWith("/drive/v3/")) return false;
        try
        {
            if (!svc.OAuth.Authorized(ctx, "google", out _)) throw new ApiError(401, "authError", "Request had invalid authentication credentials.");
            var seg = path.Substring(upload ? 17 : 10).Split('/', StringSplitOptions.RemoveEmptyEntries);
            string m = ctx.Request.Method;
            if (upload) return seg.Length >= 1 && seg[0] == "files" && await Upload(ctx, m, seg.Length > 1 ? seg[1] : null);
            switch (seg.Length > 0 ? seg[0] : "")
            {
                case "about" when m == "GET":
                    long used = store.UsedBytes();
                    await Http.Json(ctx, 200, new JsonObject
                    {
                        ["kind"] = "drive#about", ["user"] = User(),
                        ["storageQuota"] = new JsonObject { ["limit"] = svc.Quota.ToString(), ["usage"] = used.ToString(), ["usageInDrive"] = used.ToString(), ["usageInDriveTrash"] = store.All().Where(i => i.Trashed).Sum(i => i.Size).ToString() }
                    });
                    return true;
                case "drives" when m == "GET" && seg.Length == 1:
                    await Http.Json(ctx, 200, new JsonObject { ["kind"] = "drive#driveList", ["drives"] = new JsonArray() });
                    return true;
                case "changes" when m == "GET":
                    if (seg.Length == 2 && seg[1] == "startPageToken")
                        await Http.Json(ctx, 200, new JsonObject { ["kind"] = "drive#startPageToken", ["startPageToken"] = store.CurrentSeq.ToString() });
                    else await Changes(ctx);
                    return true;
                case "files" when seg.Length == 1 && m == "GET":
                    await List(ctx);
                    return true;
                case "files" when seg.Length == 1 && m == "POST":
                    await Http.Json(ctx, 200, FileJson(Create(await Http.ReadJson(ctx), null, null)));
                    return true;
                case "files" when seg.Length == 2 && (m == "GET" || m == "HEAD"):
                {
                    var it = Get(seg[1]);
                    if (ctx.Request.Query["alt"] == "media")
                    {
                        if (it.Folder) throw new ApiError(403, "fileNotDownloadable", "Only files with binary content can be downloaded.");
                        await Http.SendFile(ctx, store.BlobPath(it.Id), it.MimeType ?? "application/octet-stream");
                    }
                    else await Http.Json(ctx, 200, FileJson(it));
                    return true;
                }
                case "files" when seg.Length == 2 && m == "PATCH":
                    await Http.Json(ctx, 200, FileJson(Update(ctx, Get(seg[1]), await Http.ReadJson(ctx))));
                    return true;
                case "files" when seg.Length == 2 && m == "DELETE":
                    store.Delete(Get(seg[1]).Id);
                    Http.Empty(ctx, 204);
                    return true;
                case "files" when seg.Length == 3 && seg[2] == "copy" && m == "POST":
                {
                    var src = Get(seg[1]);
                    if (src.Folder) throw new ApiError(403, "fileNotCopyable", "Folders cannot be copied.");
                    var body = await Http.ReadJson(ctx);
                    string parent = (body["parents"] as JsonArray)?.FirstOrDefault()?.GetValue<string>();
                    var copy = store.Copy(src.Id, parent == null ? src.ParentId : Get(parent).Id, Http.Str(body, "name") ?? "Copy of " + src.Name);
                    await Http.Json(ctx, 200, FileJson(copy));
                    return true;
                }
            }
            return false;
        }
        catch (ApiError e)
        {
            await Error(ctx, e.Status, e.Reason, e.Message);
            return true;
        }
        catch (StoreException e)
        {
            await Error(ctx, e.Kind == "not_found" ? 404 : e.Kind == "conflict" ? 409 : 400, e.Kind == "not_found" ? "notFound" : e.Kind == "conflict" ? "duplicate" : "invalid", e.Message);
            return true;
        }
    }

    private static Task Error(HttpContext ctx, int status, string reason, string message) =>
        Http.Json(ctx, status, new JsonObject
        {
            ["error"] = new JsonObject
            {
                ["code"] = status, ["message"] = message,
                ["errors"] = new JsonArray(new JsonObject { ["domain"] = "global", ["reason"] = reason, ["message"] = message })
            }
        });

    // The "q" search language, for the clauses joined by "and" that the connectors use.
    private Func<Item, bool> Query(string q)
    {
        var tests = new List<Func<Item, bool>>();
        if (string.IsNullOrWhiteSpace(q)) return _ => true;
        var clauses = new List<string>();
        var cur = new StringBuilder();
        bool quoted = false;
        for (int i = 0; i < q.Length; i++)
        {
            char c = q[i];
            if (c == '\\' && quoted && i + 1 < q.Length) { cur.Append(c).Append(q[++i]); continue; }
            if (c == '\'') quoted = !quoted;
            if (!quoted && string.Compare(q, i, " and ", 0, 5, StringComparison.OrdinalIgnoreCase) == 0) { clauses.Add(cur.ToString()); cur.Clear(); i += 4; continue; }
            cur.Append(c);
        }
        clauses.Add(cur.ToString());
        static string Lit(string s)
        {
            int a = s.IndexOf('\''), b = s.LastIndexOf('\'');
            return a < 0 || b <= a ? s.Trim() : s.Substring(a + 1, b - a - 1).Replace("\\'", "'").Replace("\\\\", "\\");
        }
        foreach (var raw in clauses)
        {
            string c = raw.Trim();
            var mm = System.Text.RegularExpressions.Regex.Match(c, @"^'(.*)'\s+in\s+(parents|owners)$", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            if (mm.Success)
            {
                string v = Lit("'" + mm.Groups[1].Value + "'");
                if (mm.Groups[2].Value.ToLowerInvariant() == "owners") { tests.Add(_ => v == "me" || v == svc.Account("google").Email); continue; }
                string pid = v == "root" ? store.RootId : v;
                tests.Add(i => i.ParentId == pid);
            }
            else if (c.Equals("sharedWithMe", StringComparison.OrdinalIgnoreCase)) tests.Add(_ => false);
            else if ((mm = System.Text.RegularExpressions.Regex.Match(c, @"^(name|mimeType|trashed|fullText)\s*(=|!=|contains)\s*(.+)$", System.Text.RegularExpressions.RegexOptions.IgnoreCase)).Success)
            {
                string field = mm.Groups[1].Value.ToLowerInvariant(), op = mm.Groups[2].Value.ToLowerInvariant(), v = Lit(mm.Groups[3].Value);
                Func<Item, string> get = field switch
                {
                    "mimetype" => i => i.Folder ? FolderMime : i.MimeType ?? "application/octet-stream",
                    "trashed" => i => i.Trashed ? "true" : "false",
                    _ => i => i.Name
                };
                tests.Add(op switch
                {
                    "=" => i => get(i) == v,
                    "!=" => i => get(i) != v,
                    _ => i => get(i).Contains(v, StringComparison.OrdinalIgnoreCase)
                });
            }
            else throw new ApiError(400, "invalid", $"Invalid Value: unsupported query clause '{c}'.");
        }
        return i => tests.All(t => t(i));
    }

    private async Task List(HttpContext ctx)
    {
        var test = Query(ctx.Request.Query["q"]);
        var all = store.All().Where(test).OrderBy(i => i.Folder ? 0 : 1).ThenBy(i => i.Name, StringComparer.OrdinalIgnoreCase).ToList();
        int size = int.TryParse(ctx.Request.Query["pageSize"], out var ps) ? Math.Clamp(ps, 1, 1000) : 100;
        int from = int.TryParse(ctx.Request.Query["pageToken"], out var pt) ? pt : 0;
        var o = new JsonObject { ["kind"] = "drive#fileList", ["incompleteSearch"] = false, ["files"] = new JsonArray(all.Skip(from).Take(size).Select(i => (JsonNode)FileJson(i)).ToArray()) };
        if (from + size < all.Count) o["nextPageToken"] = (from + size).ToString();
        await Http.Json(ctx, 200, o);
    }

    private async Task Changes(HttpContext ctx)
    {
        if (!long.TryParse(ctx.Request.Query["pageToken"], out var since)) throw new ApiError(400, "invalid", "Invalid Value: pageToken");
        int size = int.TryParse(ctx.Request.Query["pageSize"], out var ps) ? Math.Clamp(ps, 1, 1000) : 100;
        var changes = store.ChangesSince(since).Where(i => !i.MovedAway).ToList();
        var page = changes.Take(size).ToList();
        var o = new JsonObject
        {
            ["kind"] = "drive#changeList",
            ["changes"] = new JsonArray(page.Select(i =>
            {
                var c = new JsonObject { ["kind"] = "drive#change", ["changeType"] = "file", ["time"] = Http.IsoMs(i.Modified), ["removed"] = i.Deleted, ["fileId"] = i.Id };
                if (!i.Deleted) c["file"] = FileJson(i);
                return (JsonNode)c;
            }).ToArray())
        };
        if (changes.Count > page.Count) o["nextPageToken"] = page[^1].Seq.ToString();
        else o["newStartPageToken"] = Math.Max(since, store.CurrentSeq).ToString();
        await Http.Json(ctx, 200, o);
    }

    // files.create with metadata only (a folder, or an empty file), or with staged content.
    private Item Create(JsonObject meta, string staged, string contentType)
    {
        string name = Http.Str(meta, "name") ?? "Untitled";
        string parent = (meta["parents"] as JsonArray)?.FirstOrDefault()?.GetValue<string>();
        string parentId = parent == null ? store.RootId : Get(parent).Id;
        string mime = Http.Str(meta, "mimeType") ?? contentType;
        DateTime? created = Http.Time(Http.Str(meta, "createdTime")), modified = Http.Time(Http.Str(meta, "modifiedTime"));
        if (mime == FolderMime)
        {
            var f = store.CreateFolder(parentId, name, created);
            return modified == null ? f : store.Update(f.Id, x => x.ClientModified = modified);
        }
        if (staged == null)
        {
            staged = store.TempFile();
            File.WriteAllBytes(staged, Array.Empty<byte>());
        }
        var it = store.PutFile(parentId, name, staged, modified, created, null, false, mime ?? "application/octet-stream");
        string desc = Http.Str(meta, "description");
        return desc == null ? it : store.Update(it.Id, x => x.Description = desc);
    }

    private Item Update(HttpContext ctx, Item it, JsonObject meta)
    {
        string add = ctx.Request.Query["addParents"], remove = ctx.Request.Query["removeParents"];
        string name = Http.Str(meta, "name");
        string newParent = string.IsNullOrEmpty(add) ? null : Get(add.Split(',')[0]).Id;
        if (!string.IsNullOrEmpty(remove) && newParent == null) throw new ApiError(403, "cannotRemoveParents", "A file must keep a parent.");
        if ((name != null && name != it.Name) || newParent != null) it = store.Move(it.Id, newParent, name);
        return store.Update(it.Id, x =>
        {
            x.ClientModified = Http.Time(Http.Str(meta, "modifiedTime")) ?? x.ClientModified;
            x.ClientCreated = Http.Time(Http.Str(meta, "createdTime")) ?? x.ClientCreated;
            if (meta.ContainsKey("trashed")) x.Trashed = Http.Bool(meta, "trashed");
            if (meta.ContainsKey("description")) x.Description = Http.Str(meta, "description");
        });
    }

    // /upload/drive/v3/files[/{id}]?uploadType=media|multipart|resumable (POST creates, PATCH replaces content).
    private async Task<bool> Upload(HttpContext ctx, string m, string id)
    {
        string type = ctx.Request.Query["uploadType"];
        string sessionId = ctx.Request.Query["upload_id"];
        if (!string.IsNullOrEmpty(sessionId) && (m == "PUT" || m == "POST")) return await Resume(ctx, sessionId);
        if (m != "POST" && !(m == "PATCH" && id != null)) return false;
        Item existing = id == null ? null : Get(id);
        switch (type)
        {
            case "media":
            {
                var (staged, _) = await store.Stage(ctx.Request.Body);
                await Done(ctx, existing, new JsonObject(), staged, ctx.Request.ContentType);
                return true;
            }
            case "multipart":
            {
                var boundary = HeaderUtilities.RemoveQuotes(MediaTypeHeaderValue.Parse(ctx.Request.ContentType).Boundary).Value;
                var reader = new MultipartReader(boundary, ctx.Request.Body);
                var metaSection = await reader.ReadNextSectionAsync() ?? throw new ApiError(400, "badContent", "The metadata part is missing.");
                var meta = Http.ParseJson(await new StreamReader(metaSection.Body).ReadToEndAsync());
                var media = await reader.ReadNextSectionAsync() ?? throw new ApiError(400, "badContent", "The media part is missing.");
                var (staged, _) = await store.Stage(media.Body);
                await Done(ctx, existing, meta, staged, media.ContentType);
                return true;
            }
            case "resumable":
            {
                var meta = await Http.ReadJson(ctx);
                long total = long.TryParse(ctx.Request.Headers["X-Upload-Content-Length"], out var t) ? t : -1;
                var info = new JsonObject { ["meta"] = meta, ["fileId"] = existing?.Id, ["type"] = (string)ctx.Request.Headers["X-Upload-Content-Type"] };
                var s = svc.Sessions.Create("google", total, info);
                ctx.Response.Headers.Location = $"{ctx.Request.Scheme}://{ctx.Request.Host}/upload/drive/v3/files{(existing == null ? "" : "/" + existing.Id)}?uploadType=resumable&upload_id={s.Id}";
                Http.Empty(ctx, 200);
                return true;
            }
        }
        throw new ApiError(400, "invalid", "Invalid Value: uploadType");
    }

    private async Task Done(HttpContext ctx, Item existing, JsonObject meta, string staged, string contentType)
    {
        if (existing == null)
        {
            await Http.Json(ctx, 200, FileJson(Create(meta, staged, contentType)));
            return;
        }
        var it = store.PutFile(null, null, staged, Http.Time(Http.Str(meta, "modifiedTime")), null, existing.Id, false, Http.Str(meta, "mimeType") ?? contentType);
        await Http.Json(ctx, 200, FileJson(Update(ctx, it, meta)));
    }

    // PUT to the session URL: "Content-Range: bytes a-b/total" for a chunk, "bytes */total" (or no body) to ask the status.
    private async Task<bool> Resume(HttpContext ctx, string sessionId)
    {
        var s = svc.Sessions.Get("google", sessionId) ?? throw new ApiError(404, "notFound", "The upload session was not found.");
        string cr = ctx.Request.Headers.ContentRange.ToString();
        var range = System.Text.RegularExpressions.Regex.Match(cr, @"bytes (\d+)-(\d+)/(\d+|\*)");
        var status = System.Text.RegularExpressions.Regex.Match(cr, @"bytes \*/(\d+|\*)");
        if (range.Success)
        {
            long from = long.Parse(range.Groups[1].Value);
            if (range.Groups[3].Value != "*") s.Total = long.Parse(range.Groups[3].Value);
            if (from != s.Received) throw new ApiError(400, "badRequest", $"Invalid request. Expected the upload to continue at byte {s.Received}.");
            await svc.Sessions.Write(s, from, ctx.Request.Body);
            svc.Sessions.Save(s);
        }
        else if (!status.Success)
        {
            // A whole body in one PUT.
            await svc.Sessions.Write(s, 0, ctx.Request.Body);
            s.Total = s.Received;
            svc.Sessions.Save(s);
        }
        else if (status.Groups[1].Value != "*") s.Total = long.Parse(status.Groups[1].Value);
        if (s.Total < 0 || s.Received < s.Total)
        {
            if (s.Received > 0) ctx.Response.Headers["Range"] = $"bytes=0-{s.Received - 1}";
            ctx.Response.StatusCode = 308;
            return true;
        }
        var info = s.InfoJson();
        string staged = svc.Sessions.Finish(s);
        string fileId = Http.Str(info, "fileId");
        await Done(ctx, fileId == null ? null : Get(fileId), info["meta"] as JsonObject ?? new JsonObject(), staged, Http.Str(info, "type"));
        return true;
    }
}
