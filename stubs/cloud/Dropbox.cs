// Stands for the Dropbox API v2 (api.dropboxapi.com/2, content.dropboxapi.com/2, notify.dropboxapi.com/2), in
// Dropbox's public JSON shapes: files/list_folder (+/continue, /get_latest_cursor, /longpoll), get_metadata,
// create_folder_v2, delete_v2, permanently_delete, move_v2, copy_v2, search_v2, users/get_current_account,
// users/get_space_usage; content endpoints files/upload, files/download and upload_session/start, append_v2, finish,
// taking their argument from the Dropbox-API-Arg header or the "arg" query parameter. Cursors encode the folder,
// options and the store's change sequence, so list_folder/continue returns what changed since the cursor was made.
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Http;

namespace CloudStandIn;

public sealed class Dropbox
{
    private readonly Services svc;
    private readonly Store store;

    public Dropbox(Services svc)
    {
        this.svc = svc;
        store = new Store(Path.Combine(svc.DataDir, "dropbox"), "root", "", true,
            _ => Convert.ToBase64String(RandomNumberGenerator.GetBytes(16)).TrimEnd('=').Replace('+', '-').Replace('/', '_'));
    }

    private sealed class ApiError : Exception
    {
        public int Status;
        public string Summary;
        public JsonObject Error;
        public ApiError(int status, string summary, JsonObject error) : base(summary) { Status = status; Summary = summary; Error = error; }
    }

    // An error like "path/not_found" as {"error_summary": "path/not_found/..", "error": {".tag": "path", "path": {".tag": "not_found"}}}.
    private static ApiError Err(string tag, string reason, string conflict = null, string reasonField = null)
    {
        var inner = new JsonObject { [".tag"] = reason };
        if (conflict != null) inner["conflict"] = new JsonObject { [".tag"] = conflict };
        var err = new JsonObject { [".tag"] = tag, [reasonField ?? tag] = inner };
        return new ApiError(409, $"{tag}/{reason}/{(conflict != null ? conflict + "/" : "")}..", err);
    }

    public async Task<bool> Handle(HttpContext ctx, string host, string path)
    {
        if (!path.StartsWith("/2/")) return false;
        string ep = path.Substring(3);
        bool notify = host == "notify.dropboxapi.com";
        if (!notify && !svc.OAuth.Authorized(ctx, "dropbox", out bool expired))
        {
            string tag = expired ? "expired_access_token" : "invalid_access_token";
            await Http.Json(ctx, 401, new JsonObject { ["error_summary"] = tag + "/..", ["error"] = new JsonObject { [".tag"] = tag } });
            return true;
        }
        if (!HttpMethods.IsPost(ctx.Request.Method)) return false;
        try
        {
            if (host == "content.dropboxapi.com")
            {
                var arg = Http.ParseJson(ctx.Request.Headers["Dropbox-API-Arg"].FirstOrDefault() ?? ctx.Request.Query["arg"].FirstOrDefault());
                switch (ep)
                {
                    case "files/upload": await Upload(ctx, arg); return true;
                    case "files/download": await Download(ctx, arg); return true;
                    case "files/upload_session/start": await SessionStart(ctx, arg); return true;
                    case "files/upload_session/append_v2": await SessionAppend(ctx, arg); return true;
                    case "files/upload_session/finish": await SessionFinish(ctx, arg); return true;
                }
                return false;
            }
            if (notify)
            {
                if (ep != "files/list_folder/longpoll") return false;
                await Longpoll(ctx, await Http.ReadJson(ctx));
                return true;
            }
            var body = await Http.ReadJson(ctx);
            JsonNode result = ep switch
            {
                "files/list_folder" => ListFolder(body),
                "files/list_folder/continue" => Continue(body),
                "files/list_folder/get_latest_cursor" => LatestCursor(body),
                "files/get_metadata" => GetMetadata(body),
                "files/create_folder_v2" => CreateFolder(body),
                "files/delete_v2" => Delete(body),
                "files/permanently_delete" => PermanentlyDelete(body),
                "files/move_v2" => MoveCopy(body, false),
                "files/copy_v2" => MoveCopy(body, true),
                "files/search_v2" => Search(body),
                "users/get_current_account" => CurrentAccount(),
                "users/get_space_usage" => SpaceUsage(),
                _ => null
            };
            if (result == null && ep != "files/permanently_delete") return false;
            await Http.Json(ctx, 200, result);
        }
        catch (ApiError e)
        {
            await Http.Json(ctx, e.Status, new JsonObject { ["error_summary"] = e.Summary, ["error"] = e.Error });
        }
        catch (StoreException e) when (e.Kind == "bad_name" || e.Kind == "bad_request")
        {
            var x = Err("path", "malformed_path");
            await Http.Json(ctx, 409, new JsonObject { ["error_summary"] = x.Summary, ["error"] = x.Error });
        }
        catch (System.Text.Json.JsonException e)
        {
            ctx.Response.StatusCode = 400;
            await ctx.Response.WriteAsync("Error in call to API function: could not decode input as JSON: " + e.Message);
        }
        return true;
    }

    // "", "/a/b", "id:xyz" or "id:xyz/sub" to the item (null when missing).
    private Item Find(string path)
    {
        path ??= "";
        if (path.StartsWith("id:"))
        {
            int slash = path.IndexOf('/');
            var baseItem = store.Get(slash < 0 ? path.Substring(3) : path.Substring(3, slash - 3));
            if (baseItem == null || slash < 0) return baseItem;
            return store.Resolve(store.PathOf(baseItem) + path.Substring(slash));
        }
        return store.Resolve(path);
    }

    private Item Require(string path, string tag, string reasonField = null) => Find(path) ?? throw Err(tag, "not_found", null, reasonField);

    // The parent folder and last name of a path to be created ("id:x/name" or "/a/name").
    private (Item parent, string name) Target(string path, string tag, string reasonField = null)
    {
        path ??= "";
        int slash = path.LastIndexOf('/');
        if (slash < 0 || slash == path.Length - 1) throw Err(tag, "malformed_path", null, reasonField);
        var parent = Find(path.Substring(0, slash));
        if (parent == null) throw Err(tag, "not_found", null, reasonField);
        if (!parent.Folder) throw Err(tag, "conflict", "file", reasonField);
        return (parent, path.Substring(slash + 1));
    }

    private string FreeName(string parentId, string name)
    {
        if (store.Child(parentId, name) == null) return name;
        string ext = Path.GetExtension(name), stem = name.Substring(0, name.Length - ext.Length);
        for (int i = 1; ; i++)
            if (store.Child(parentId, $"{stem} ({i}){ext}") == null) return $"{stem} ({i}){ext}";
    }

    private JsonObject Meta(Item it)
    {
        string display = store.PathOf(it);
        var o = new JsonObject { [".tag"] = it.Deleted ? "deleted" : it.Folder ? "folder" : "file", ["name"] = it.Name, ["path_lower"] = display.ToLowerInvariant(), ["path_display"] = display };
        if (it.Deleted) return o;
        o["id"] = "id:" + it.Id;
        if (!it.Folder)
        {
            o["client_modified"] = Http.Iso(it.ClientModified ?? it.Modified);
            o["server_modified"] = Http.Iso(it.Modified);
            o["rev"] = it.Rev.ToString("x9");
            o["size"] = it.Size;
            o["is_downloadable"] = true;
            o["content_hash"] = it.DropboxHash;
        }
        return o;
    }

    private sealed class Cursor
    {
        public string F;      // folder id
        public bool R;        // recursive
        public bool D;        // include deleted (first listing)
        public long S;        // change sequence the cursor stands at
        public int O = -1;    // paging offset of the first listing, -1 once it is done
        public int L;         // page size

        public string Encode() => Convert.ToBase64String(Encoding.UTF8.GetBytes($"{F}|{(R ? 1 : 0)}|{(D ? 1 : 0)}|{S}|{O}|{L}")).TrimEnd('=').Replace('+', '-').Replace('/', '_');

        public static Cursor Decode(string text)
        {
            try
            {
                string b = (text ?? "").Replace('-', '+').Replace('_', '/');
                b = b.PadRight(b.Length + (4 - b.Length % 4) % 4, '=');
                var p = Encoding.UTF8.GetString(Convert.FromBase64String(b)).Split('|');
                return new Cursor { F = p[0], R = p[1] == "1", D = p[2] == "1", S = long.Parse(p[3]), O = int.Parse(p[4]), L = int.Parse(p[5]) };
            }
            catch (Exception)
            {
                throw new ApiError(409, "reset/..", new JsonObject { [".tag"] = "reset" });
            }
        }
    }

    private Cursor NewCursor(JsonObject body)
    {
        string path = Http.Str(body, "path") ?? "";
        var folder = Require(path, "path");
        if (!folder.Folder) throw Err("path", "not_folder");
        int limit = (int)Http.Long(body, "limit", 2000);
        return new Cursor { F = folder.Id, R = Http.Bool(body, "recursive"), D = Http.Bool(body, "include_deleted"), S = store.CurrentSeq, O = 0, L = Math.Clamp(limit, 1, 2000) };
    }

    private List<Item> Listing(Cursor c)
    {
        var folder = store.Get(c.F);
        if (folder == null) throw Err("path", "not_found");
        var list = new List<Item>();
        if (c.R && folder.Id != store.RootId) list.Add(folder);
        void Walk(string id)
        {
            foreach (var ch in store.Children(id))
            {
                list.Add(ch);
                if (c.R && ch.Folder) Walk(ch.Id);
            }
        }
        Walk(folder.Id);
        return list;
    }

    private JsonObject Page(Cursor c)
    {
        var all = Listing(c);
        var page = all.Skip(c.O).Take(c.L).ToList();
        int next = c.O + page.Count;
        var cursor = new Cursor { F = c.F, R = c.R, D = c.D, S = c.S, O = next < all.Count ? next : -1, L = c.L };
        return new JsonObject { ["entries"] = new JsonArray(page.Select(i => (JsonNode)Meta(i)).ToArray()), ["cursor"] = cursor.Encode(), ["has_more"] = next < all.Count };
    }

    private bool InScope(Item it, Cursor c) => c.R ? store.IsUnder(it, c.F) || it.Id == c.F : it.ParentId == c.F;

    private JsonObject ListFolder(JsonObject body) => Page(NewCursor(body));

    private JsonObject Continue(JsonObject body)
    {
        var c = Cursor.Decode(Http.Str(body, "cursor"));
        if (c.O >= 0) return Page(c);
        if (store.GetAny(c.F) is not { Deleted: false }) throw new ApiError(409, "reset/..", new JsonObject { [".tag"] = "reset" });
        var changes = store.ChangesSince(c.S).Where(i => InScope(i, c)).ToList();
        var page = changes.Take(c.L).ToList();
        bool more = changes.Count > page.Count;
        var cursor = new Cursor { F = c.F, R = c.R, D = c.D, S = more ? page[^1].Seq : Math.Max(c.S, store.CurrentSeq), O = -1, L = c.L };
        return new JsonObject { ["entries"] = new JsonArray(page.Select(i => (JsonNode)Meta(i)).ToArray()), ["cursor"] = cursor.Encode(), ["has_more"] = more };
    }

    private JsonObject LatestCursor(JsonObject body)
    {
        var c = NewCursor(body);
        c.O = -1;
        return new JsonObject { ["cursor"] = c.Encode() };
    }

    private async Task Longpoll(HttpContext ctx, JsonObject body)
    {
        var c = Cursor.Decode(Http.Str(body, "cursor"));
        int timeout = Math.Clamp((int)Http.Long(body, "timeout", 30), 30, 480);
        var until = DateTime.UtcNow.AddSeconds(timeout);
        bool changes = false;
        while (DateTime.UtcNow < until && !ctx.RequestAborted.IsCancellationRequested)
        {
            if (store.ChangesSince(c.S).Any(i => InScope(i, c))) { changes = true; break; }
            await Task.Delay(500);
        }
        await Http.Json(ctx, 200, new JsonObject { ["changes"] = changes });
    }

    private JsonObject GetMetadata(JsonObject body)
    {
        string path = Http.Str(body, "path") ?? "";
        if (path == "" ) throw new ApiError(400, "path/unsupported_for_root/..", new JsonObject { [".tag"] = "path" });
        var it = Find(path);
        if (it == null)
        {
            // With include_deleted, a path whose last item was deleted gives deleted metadata.
            if (Http.Bool(body, "include_deleted") && !path.StartsWith("id:"))
            {
                var gone = store.ChangesSince(0).LastOrDefault(i => i.Deleted && string.Equals(store.PathOf(i), path, StringComparison.OrdinalIgnoreCase));
                if (gone != null) return Meta(gone);
            }
            throw Err("path", "not_found");
        }
        return Meta(it);
    }

    private JsonObject CreateFolder(JsonObject body)
    {
        var (parent, name) = Target(Http.Str(body, "path"), "path");
        var clash = store.Child(parent.Id, name);
        if (clash != null && !Http.Bool(body, "autorename")) throw Err("path", "conflict", clash.Folder ? "folder" : "file");
        var it = store.CreateFolder(parent.Id, FreeName(parent.Id, name));
        return new JsonObject { ["metadata"] = Meta(it) };
    }

    private JsonObject Delete(JsonObject body)
    {
        var it = Require(Http.Str(body, "path"), "path_lookup");
        if (it.Id == store.RootId) throw Err("path_lookup", "malformed_path");
        string parentRev = Http.Str(body, "parent_rev");
        if (!string.IsNullOrEmpty(parentRev) && !it.Folder && parentRev != it.Rev.ToString("x9")) throw Err("path_lookup", "not_found");
        var meta = Meta(it);
        store.Delete(it.Id);
        return new JsonObject { ["metadata"] = meta };
    }

    private JsonNode PermanentlyDelete(JsonObject body)
    {
        Delete(body);
        return null;
    }

    private JsonObject MoveCopy(JsonObject body, bool copy)
    {
        var src = Require(Http.Str(body, "from_path"), "from_lookup");
        if (src.Id == store.RootId) throw Err("from_lookup", "malformed_path");
        var (parent, name) = Target(Http.Str(body, "to_path"), "to");
        var clash = store.Child(parent.Id, name);
        if (clash != null && clash.Id != src.Id)
        {
            if (!Http.Bool(body, "autorename")) throw Err("to", "conflict", clash.Folder ? "folder" : "file");
            name = FreeName(parent.Id, name);
        }
        if (src.Folder && (parent.Id == src.Id || store.IsUnder(parent, src.Id))) throw new ApiError(409, "cant_move_folder_into_itself/..", new JsonObject { [".tag"] = "cant_move_folder_into_itself" });
        var it = copy ? store.Copy(src.Id, parent.Id, name) : store.Move(src.Id, parent.Id, name);
        return new JsonObject { ["metadata"] = Meta(it) };
    }

    private JsonObject Search(JsonObject body)
    {
        string query = Http.Str(body, "query") ?? "";
        var opts = body["options"] as JsonObject;
        var scope = Find(Http.Str(opts, "path") ?? "") ?? throw Err("path", "not_found");
        int max = (int)Http.Long(opts, "max_results", 100);
        var words = query.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        var hits = store.All().Where(i => (scope.Id == store.RootId || store.IsUnder(i, scope.Id))
                                          && words.All(w => i.Name.Contains(w, StringComparison.OrdinalIgnoreCase))).Take(max).ToList();
        return new JsonObject
        {
            ["matches"] = new JsonArray(hits.Select(i => (JsonNode)new JsonObject { ["match_type"] = new JsonObject { [".tag"] = "filename" }, ["metadata"] = new JsonObject { [".tag"] = "metadata", ["metadata"] = Meta(i) } }).ToArray()),
            ["has_more"] = false
        };
    }

    private JsonObject CurrentAccount()
    {
        var a = svc.Account("dropbox");
        return new JsonObject
        {
            ["account_id"] = "dbid:" + Convert.ToBase64String(SHA256.HashData(Encoding.UTF8.GetBytes(a.Id)))[..40].Replace('+', '-').Replace('/', '_'),
            ["name"] = new JsonObject { ["given_name"] = a.GivenName, ["surname"] = a.Surname, ["familiar_name"] = a.GivenName, ["display_name"] = a.Name, ["abbreviated_name"] = string.Concat(a.Name.Split(' ').Select(w => w[0])) },
            ["email"] = a.Email, ["email_verified"] = true, ["disabled"] = false, ["country"] = "US", ["locale"] = "en", ["is_paired"] = false,
            ["account_type"] = new JsonObject { [".tag"] = "basic" },
            ["root_info"] = new JsonObject { [".tag"] = "user", ["root_namespace_id"] = a.Id, ["home_namespace_id"] = a.Id }
        };
    }

    private JsonObject SpaceUsage() => new()
    {
        ["used"] = store.UsedBytes(),
        ["allocation"] = new JsonObject { [".tag"] = "individual", ["allocated"] = svc.Quota }
    };

    // Stores staged bytes at commit.path in commit.mode ("add", "overwrite", {"update": rev}), with autorename.
    private JsonObject Commit(JsonObject commit, string staged)
    {
        try
        {
            var (parent, name) = Target(Http.Str(commit, "path"), "path", "reason");
            var mode = commit["mode"];
            string modeTag = mode is JsonObject mo ? Http.Str(mo, ".tag") : mode?.GetValue<string>() ?? "add";
            var clash = store.Child(parent.Id, name);
            string existing = null;
            if (clash != null)
            {
                bool same = modeTag == "update" && !clash.Folder && Http.Str(mode, "update") == clash.Rev.ToString("x9");
                if (clash.Folder || modeTag == "add" || modeTag == "update" && !same)
                {
                    if (!Http.Bool(commit, "autorename")) throw Err("path", "conflict", clash.Folder ? "folder" : "file", "reason");
                    name = FreeName(parent.Id, name);
                }
                else existing = clash.Id;
            }
            var it = store.PutFile(parent.Id, name, staged, Http.Time(Http.Str(commit, "client_modified")), null, existing, false);
            return Meta(it);
        }
        finally
        {
            if (File.Exists(staged)) File.Delete(staged);
        }
    }

    private async Task Upload(HttpContext ctx, JsonObject arg)
    {
        var (staged, _) = await store.Stage(ctx.Request.Body);
        await Http.Json(ctx, 200, Commit(arg, staged));
    }

    private async Task Download(HttpContext ctx, JsonObject arg)
    {
        var it = Require(Http.Str(arg, "path"), "path");
        if (it.Folder) throw Err("path", "not_file");
        ctx.Response.Headers["Dropbox-API-Result"] = Meta(it).ToJsonString();
        await Http.SendFile(ctx, store.BlobPath(it.Id));
    }

    private async Task SessionStart(HttpContext ctx, JsonObject arg)
    {
        var s = svc.Sessions.Create("dropbox", -1, new JsonObject { ["closed"] = false });
        await svc.Sessions.Write(s, 0, ctx.Request.Body);
        if (Http.Bool(arg, "close")) s.Info = new JsonObject { ["closed"] = true }.ToJsonString();
        svc.Sessions.Save(s);
        await Http.Json(ctx, 200, new JsonObject { ["session_id"] = s.Id });
    }

    private UploadSession SessionAt(JsonObject cursor)
    {
        var s = svc.Sessions.Get("dropbox", Http.Str(cursor, "session_id"));
        if (s == null) throw Err("lookup_failed", "not_found");
        long offset = Http.Long(cursor, "offset");
        if (offset != s.Received)
            throw new ApiError(409, "lookup_failed/incorrect_offset/..", new JsonObject
            {
                [".tag"] = "lookup_failed", ["lookup_failed"] = new JsonObject { [".tag"] = "incorrect_offset", ["correct_offset"] = s.Received }
            });
        return s;
    }

    private async Task SessionAppend(HttpContext ctx, JsonObject arg)
    {
        var s = SessionAt(arg["cursor"] as JsonObject);
        if (Http.Bool(s.InfoJson(), "closed")) throw Err("lookup_failed", "closed");
        await svc.Sessions.Write(s, s.Received, ctx.Request.Body);
        if (Http.Bool(arg, "close")) s.Info = new JsonObject { ["closed"] = true }.ToJsonString();
        svc.Sessions.Save(s);
        await Http.Json(ctx, 200, null);
    }

    private async Task SessionFinish(HttpContext ctx, JsonObject arg)
    {
        var s = SessionAt(arg["cursor"] as JsonObject);
        await svc.Sessions.Write(s, s.Received, ctx.Request.Body);
        string staged = svc.Sessions.Finish(s);
        await Http.Json(ctx, 200, Commit(arg["commit"] as JsonObject ?? new JsonObject(), staged));
    }
}
