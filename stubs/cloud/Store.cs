// Stands for the storage behind each cloud service (Box, Dropbox, OneDrive, Google Drive): files and folders kept
// in a folder on disk, items.json holding the tree (ids, names, parents, times, versions, hashes, a change sequence)
// and blobs/<id> holding each file's bytes. Deleted and moved items leave tombstones so change lists can be computed.
using System.Security.Cryptography;
using System.Text.Json;

namespace CloudStandIn;

public sealed class Item
{
    public string Id { get; set; }
    public string ParentId { get; set; }
    public string Name { get; set; }
    public bool Folder { get; set; }
    public long Size { get; set; }
    public DateTime Created { get; set; }
    public DateTime Modified { get; set; }
    public DateTime? ClientCreated { get; set; }
    public DateTime? ClientModified { get; set; }
    public int Version { get; set; }
    public long Rev { get; set; }
    public long Seq { get; set; }
    public bool Deleted { get; set; }
    // A tombstone left at the old place by a move (path-based change lists report it; id-based ones skip it).
    public bool MovedAway { get; set; }
    public string Sha1 { get; set; }
    public string Md5 { get; set; }
    public string Sha256 { get; set; }
    public string DropboxHash { get; set; }
    public string MimeType { get; set; }
    public string Description { get; set; }
    public bool Trashed { get; set; }
    public bool CheckedOut { get; set; }
}

public sealed class StoreException : Exception
{
    public string Kind { get; }
    public StoreException(string kind, string message) : base(message) { Kind = kind; }
}

public sealed class Store
{
    private readonly string dir;
    private readonly object gate = new();
    private readonly Dictionary<string, Item> items = new();
    private readonly Func<string> newId;
    private long seq;
    private long idCounter;
    public string RootId { get; }
    public bool IgnoreCase { get; }
    // False where the service keeps several items of one name in a folder (Google Drive): creates and moves don't clash.
    public bool UniqueNames { get; init; } = true;
    public object Gate => gate;

    public Store(string dir, string rootId, string rootName, bool ignoreCase, Func<Store, string> idMaker)
    {
        this.dir = dir;
        RootId = rootId;
        IgnoreCase = ignoreCase;
        newId = () => idMaker(this);
        Directory.CreateDirectory(Path.Combine(dir, "blobs"));
        Directory.CreateDirectory(Path.Combine(dir, "tmp"));
        string meta = Path.Combine(dir, "items.json");
        if (File.Exists(meta))
        {
            var saved = JsonSerializer.Deserialize<Saved>(File.ReadAllText(meta));
            seq = saved.Seq;
            idCounter = saved.IdCounter;
            foreach (var it in saved.Items) items[it.Id] = it;
        }
        if (!items.ContainsKey(rootId))
        {
            var now = DateTime.UtcNow;
            items[rootId] = new Item { Id = rootId, Name = rootName, Folder = true, Created = now, Modified = now, Version = 1, Seq = ++seq };
            Save();
        }
    }

    private sealed class Saved
    {
        public long Seq { get; set; }
        public long IdCounter { get; set; }
        public List<Item> Items { get; set; }
    }

    private void Save()
    {
        string meta = Path.Combine(dir, "items.json");
        string tmp = meta + ".tmp";
        File.WriteAllText(tmp, JsonSerializer.Serialize(new Saved { Seq = seq, IdCounter = idCounter, Items = items.Values.ToList() }));
        File.Move(tmp, meta, true);
    }

    public long NextCounter() => ++idCounter;
    public long CurrentSeq { get { lock (gate) return seq; } }
    public string TempFile() => Path.Combine(dir, "tmp", Guid.NewGuid().ToString("N"));
    public string BlobPath(string id) => Path.Combine(dir, "blobs", id);
    private StringComparison Cmp => IgnoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;

    public Item Get(string id)
    {
        lock (gate) return id != null && items.TryGetValue(id, out var it) && !it.Deleted ? it : null;
    }

    public Item GetAny(string id)
    {
        lock (gate) return id != null && items.TryGetValue(id, out var it) ? it : null;
    }

    public Item Require(string id) => Get(id) ?? throw new StoreException("not_found", $"Item {id} not found.");

    public List<Item> Children(string parentId)
    {
        lock (gate)
            return items.Values.Where(i => !i.Deleted && i.ParentId == parentId).OrderBy(i => i.Folder ? 0 : 1).ThenBy(i => i.Name, StringComparer.OrdinalIgnoreCase).ToList();
    }

    public List<Item> All()
    {
        lock (gate) return items.Values.Where(i => !i.Deleted && i.Id != RootId).OrderBy(i => i.Seq).ToList();
    }

    // The live item of that name in the folder; trashed items hold no name.
    public Item Child(string parentId, string name)
    {
        lock (gate) return items.Values.FirstOrDefault(i => !i.Deleted && !i.Trashed && i.ParentId == parentId && string.Equals(i.Name, name, Cmp));
    }

    // "/a/b" (or "a/b"; "" and "/" are the root) to the item, or null.
    public Item Resolve(string path)
    {
        lock (gate)
        {
            var cur = items[RootId];
            foreach (var part in (path ?? "").Split('/', StringSplitOptions.RemoveEmptyEntries))
            {
                if (!cur.Folder) return null;
                cur = Child(cur.Id, part);
                if (cur == null) return null;
            }
            return cur;
        }
    }

    // Path from the root, "/a/b"; the root is "".
    public string PathOf(Item it)
    {
        lock (gate)
        {
            var parts = new List<string>();
            for (var cur = it; cur != null && cur.Id != RootId; cur = cur.ParentId != null && items.TryGetValue(cur.ParentId, out var p) ? p : null)
                parts.Insert(0, cur.Name);
            return parts.Count == 0 ? "" : "/" + string.Join("/", parts);
        }
    }

    public bool IsUnder(Item it, string folderId)
    {
        lock (gate)
        {
            for (var cur = it.ParentId; cur != null; cur = items.TryGetValue(cur, out var p) ? p.ParentId : null)
                if (cur == folderId) return true;
            return false;
        }
    }

    public long UsedBytes()
    {
        lock (gate) return items.Values.Where(i => !i.Deleted && !i.Folder).Sum(i => i.Size);
    }

    public long FolderSize(string id)
    {
        lock (gate) return items.Values.Where(i => !i.Deleted && !i.Folder && IsUnder(i, id)).Sum(i => i.Size);
    }

    private Item RequireFolder(string parentId)
    {
        var parent = Get(parentId) ?? throw new StoreException("not_found", $"Folder {parentId} not found.");
        if (!parent.Folder) throw new StoreException("not_folder", $"{parent.Name} is not a folder.");
        return parent;
    }

    private static void CheckName(string name)
    {
        if (string.IsNullOrEmpty(name) || name.Contains('/') || name == "." || name == "..")
            throw new StoreException("bad_name", $"Invalid name '{name}'.");
    }

    public Item CreateFolder(string parentId, string name, DateTime? created = null)
    {
        lock (gate)
        {
            CheckName(name);
            var parent = RequireFolder(parentId);
            if (UniqueNames && Child(parent.Id, name) != null) throw new StoreException("conflict", $"An item named '{name}' already exists.");
            var now = DateTime.UtcNow;
            var it = new Item { Id = newId(), ParentId = parent.Id, Name = name, Folder = true, Created = now, Modified = now, ClientCreated = created, Version = 1, Seq = ++seq };
            items[it.Id] = it;
            Touch(parent);
            Save();
            return it;
        }
    }

    // Reads a request body (or any stream) into a temp file in this store, returning its path and length.
    public async Task<(string path, long length)> Stage(Stream body)
    {
        string tmp = TempFile();
        await using (var fs = File.Create(tmp)) await body.CopyToAsync(fs);
        return (tmp, new FileInfo(tmp).Length);
    }

    // Puts the staged file's bytes under parentId/name: a new file, or a new version of existingId (or of the file of
    // that name when replace is set). The staged file is moved into the store.
    public Item PutFile(string parentId, string name, string stagedPath, DateTime? clientModified, DateTime? clientCreated, string existingId, bool replace, string mimeType = null)
    {
        var hashes = Hashes(stagedPath);
        lock (gate)
        {
            Item it;
            var now = DateTime.UtcNow;
            if (existingId != null)
            {
                it = Require(existingId);
                if (it.Folder) throw new StoreException("is_folder", $"{it.Name} is a folder.");
            }
            else
            {
                CheckName(name);
                var parent = RequireFolder(parentId);
                it = UniqueNames ? Child(parent.Id, name) : null;
                if (it != null && (!replace || it.Folder)) throw new StoreException("conflict", $"An item named '{name}' already exists.");
                if (it == null)
                {
                    it = new Item { Id = newId(), ParentId = parent.Id, Name = name, Created = now, ClientCreated = clientCreated };
                    items[it.Id] = it;
                }
            }
            File.Move(stagedPath, BlobPath(it.Id), true);
            it.Size = new FileInfo(BlobPath(it.Id)).Length;
            (it.Sha1, it.Md5, it.Sha256, it.DropboxHash) = hashes;
            it.Modified = now;
            it.ClientModified = clientModified ?? it.ClientModified;
            if (clientCreated != null) it.ClientCreated = clientCreated;
            if (mimeType != null) it.MimeType = mimeType;
            it.Version++;
            it.Seq = ++seq;
            it.Rev = it.Seq;
            if (items.TryGetValue(it.ParentId, out var p)) Touch(p);
            Save();
            return it;
        }
    }

    private void Touch(Item folder)
    {
        folder.Modified = DateTime.UtcNow;
    }

    // Moves and/or renames; null keeps the parent or name. Leaves a tombstone at the old place.
    public Item Move(string id, string newParentId, string newName, bool replace = false)
    {
        lock (gate)
        {
            var it = Require(id);
            if (it.Id == RootId) throw new StoreException("bad_request", "The root cannot be moved.");
            newParentId ??= it.ParentId;
            newName ??= it.Name;
            CheckName(newName);
            var parent = RequireFolder(newParentId);
            if (parent.Id == it.Id || IsUnder(parent, it.Id)) throw new StoreException("bad_request", "A folder cannot be moved into itself.");
            var other = Child(parent.Id, newName);
            if (UniqueNames && other != null && other.Id != it.Id)
            {
                if (!replace || other.Folder) throw new StoreException("conflict", $"An item named '{newName}' already exists.");
                DeleteLocked(other);
            }
            if (newParentId == it.ParentId && newName == it.Name) return it;
            var ghost = new Item { Id = "moved-" + Guid.NewGuid().ToString("N"), ParentId = it.ParentId, Name = it.Name, Folder = it.Folder, Deleted = true, MovedAway = true, Seq = ++seq, Modified = DateTime.UtcNow };
            items[ghost.Id] = ghost;
            if (items.TryGetValue(it.ParentId, out var oldParent)) Touch(oldParent);
            it.ParentId = parent.Id;
            it.Name = newName;
            it.Seq = ++seq;
            Touch(parent);
            foreach (var d in items.Values.Where(d => !d.Deleted && IsUnder(d, it.Id)).ToList()) d.Seq = ++seq;
            Save();
            return it;
        }
    }

    public Item Copy(string id, string newParentId, string newName)
    {
        lock (gate)
        {
            var src = Require(id);
            newName ??= src.Name;
            CheckName(newName);
            var parent = RequireFolder(newParentId ?? src.ParentId);
            if (Child(parent.Id, newName) != null) throw new StoreException("conflict", $"An item named '{newName}' already exists.");
            if (src.Folder && (parent.Id == src.Id || IsUnder(parent, src.Id))) throw new StoreException("bad_request", "A folder cannot be copied into itself.");
            var copy = CopyLocked(src, parent.Id, newName);
            Touch(parent);
            Save();
            return copy;
        }
    }

    private Item CopyLocked(Item src, string parentId, string name)
    {
        var now = DateTime.UtcNow;
        var c = new Item
        {
            Id = newId(), ParentId = parentId, Name = name, Folder = src.Folder, Size = src.Size, Created = now, Modified = now,
            ClientCreated = src.ClientCreated, ClientModified = src.ClientModified, Version = 1, Seq = ++seq,
            Sha1 = src.Sha1, Md5 = src.Md5, Sha256 = src.Sha256, DropboxHash = src.DropboxHash, MimeType = src.MimeType, Description = src.Description
        };
        c.Rev = c.Seq;
        items[c.Id] = c;
        if (!src.Folder) File.Copy(BlobPath(src.Id), BlobPath(c.Id), true);
        else foreach (var child in items.Values.Where(i => !i.Deleted && i.ParentId == src.Id).ToList()) CopyLocked(child, c.Id, child.Name);
        return c;
    }

    public void Delete(string id)
    {
        lock (gate)
        {
            var it = Require(id);
            if (it.Id == RootId) throw new StoreException("bad_request", "The root cannot be deleted.");
            DeleteLocked(it);
            Save();
        }
    }

    private void DeleteLocked(Item it)
    {
        foreach (var child in items.Values.Where(i => !i.Deleted && i.ParentId == it.Id).ToList()) DeleteLocked(child);
        it.Deleted = true;
        it.Seq = ++seq;
        if (!it.Folder) File.Delete(BlobPath(it.Id));
        if (items.TryGetValue(it.ParentId, out var p)) Touch(p);
    }

    public Item Update(string id, Action<Item> change)
    {
        lock (gate)
        {
            var it = Require(id);
            change(it);
            it.Seq = ++seq;
            Save();
            return it;
        }
    }

    // Items (live and tombstones) changed after the given sequence number, oldest first.
    public List<Item> ChangesSince(long since)
    {
        lock (gate) return items.Values.Where(i => i.Seq > since && i.Id != RootId).OrderBy(i => i.Seq).ToList();
    }

    private static (string sha1, string md5, string sha256, string dropbox) Hashes(string path)
    {
        using var fs = File.OpenRead(path);
        using var sha1 = IncrementalHash.CreateHash(HashAlgorithmName.SHA1);
        using var md5 = IncrementalHash.CreateHash(HashAlgorithmName.MD5);
        using var sha256 = IncrementalHash.CreateHash(HashAlgorithmName.SHA256);
        using var blocks = IncrementalHash.CreateHash(HashAlgorithmName.SHA256);
        // Dropbox content hash: SHA-256 over the concatenated SHA-256 of each 4 MiB block.
        var buf = new byte[4 * 1024 * 1024];
        int n;
        while ((n = ReadBlock(fs, buf)) > 0)
        {
            sha1.AppendData(buf, 0, n);
            md5.AppendData(buf, 0, n);
            sha256.AppendData(buf, 0, n);
            blocks.AppendData(SHA256.HashData(buf.AsSpan(0, n)));
        }
        return (Convert.ToHexStringLower(sha1.GetHashAndReset()), Convert.ToHexStringLower(md5.GetHashAndReset()),
            Convert.ToHexStringLower(sha256.GetHashAndReset()), Convert.ToHexStringLower(blocks.GetHashAndReset()));
    }

    private static int ReadBlock(Stream s, byte[] buf)
    {
        int total = 0, n;
        while (total < buf.Length && (n = s.Read(buf, total, buf.Length - total)) > 0) total += n;
        return total;
    }
}
