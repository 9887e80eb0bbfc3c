// Stands for Google Cloud Storage's XML API (storage.googleapis.com, path-style /<bucket>/<object>), in its public
// XML shapes: list buckets (those of the x-goog-project-id project), create, head and delete a bucket, its location
// (?location), list objects (prefix, delimiter, marker, max-keys; CommonPrefixes), put, get (with Range), head and
// delete an object, copy (x-goog-copy-source, x-goog-metadata-directive) and user metadata (x-goog-meta-*).
// A request is signed "GOOG1 <access>:<signature>" (HMAC-SHA1 over the string to sign with the x-goog- headers),
// checked against the key pairs of <data>/gcs/hmac_keys.txt ("access secret" lines, read on every request), or
// carries "Bearer <token>" issued by the stand-in's Google token endpoint. Buckets are <data>/gcs/buckets/<bucket>/
// (bucket.json with the bucket and its objects, blobs/<generation> with each object's bytes).
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Features;

namespace CloudStandIn;

public sealed class GoogleStorage
{
    private static readonly XNamespace Ns = "http://doc.s3.amazonaws.com/2006-03-01";
    // The sub-resources that the string to sign covers.
    private static readonly string[] SubResources = { "acl", "billing", "compose", "cors", "encryption", "lifecycle", "location", "logging", "partNumber", "storageClass", "torrent", "uploadId", "uploads", "versionId", "versioning", "versions", "website" };
    private readonly Services svc;
    private readonly string dir;
    private readonly string keysFile;
    private readonly object gate = new();
    private readonly Dictionary<string, Bucket> buckets = new();

    public sealed class Obj
    {
        public string Key { get; set; }
        public long Size { get; set; }
        public string Md5 { get; set; }
        public long Generation { get; set; }
        public DateTime Modified { get; set; }
        public string ContentType { get; set; }
        public string ContentDisposition { get; set; }
        public Dictionary<string, string> Meta { get; set; } = new();
    }

    public sealed class Bucket
    {
        public string Name { get; set; }
        public string Project { get; set; }
        public string Location { get; set; }
        public string StorageClass { get; set; }
        public DateTime Created { get; set; }
        public SortedDictionary<string, Obj> Objects { get; set; } = new(StringComparer.Ordinal);
    }

    private sealed class GcsError : Exception
    {
        public int Status; public string Code;
        public GcsError(int status, string code, string message) : base(message) { Status = status; Code = code; }
    }

    public GoogleStorage(Services svc)
    {
        this.svc = svc;
        dir = Path.Combine(svc.DataDir, "gcs");
        keysFile = Path.Combine(dir, "hmac_keys.txt");
        Directory.CreateDirectory(Path.Combine(dir, "buckets"));
        if (!File.Exists(keysFile)) File.WriteAllText(keysFile, "# HMAC keys this stand-in accepts: \"access secret\"\n");
        foreach (var f in Directory.GetDirectories(Path.Combine(dir, "buckets")).Select(d => Path.Combine(d, "bucket.json")).Where(File.Exists))
        {
            var b = JsonSerializer.Deserialize<Bucket>(File.ReadAllText(f));
            b.Objects = new SortedDictionary<string, Obj>(b.Objects, StringComparer.Ordinal);
            buckets[b.Name] = b;
        }
    }

    private string BucketDir(string name) => Path.Combine(dir, "buckets", name);
    private string BlobPath(string bucket, long generation) => Path.Combine(BucketDir(bucket), "blobs", generation.ToString(CultureInfo.InvariantCulture));

    private void Save(Bucket b)
    {
        string file = Path.Combine(BucketDir(b.Name), "bucket.json");
        File.WriteAllText(file + ".tmp", JsonSerializer.Serialize(b));
        File.Move(file + ".tmp", file, true);
    }

    private long NewGeneration() => DateTime.UtcNow.Ticks / 10 + RandomNumberGenerator.GetInt32(1000);

    public async Task<bool> Handle(HttpContext ctx)
    {
        // The path as sent (still encoded): the signature covers it so.
        string raw = ctx.Features.Get<IHttpRequestFeature>()?.RawTarget ?? ctx.Request.Path.Value;
        if (raw.IndexOf('?') is var qm and >= 0) raw = raw.Substring(0, qm);
        raw = raw.TrimStart('/');
        int slash = raw.IndexOf('/');
        string bucket = Uri.UnescapeDataString(slash < 0 ? raw : raw.Substring(0, slash));
        string rawKey = slash < 0 ? "" : raw.Substring(slash + 1);
        string key = Uri.UnescapeDataString(rawKey);
        string m = ctx.Request.Method;
        try
        {
            Authenticate(ctx, bucket, rawKey);
            string sub = SubResources.FirstOrDefault(s => ctx.Request.Query.ContainsKey(s));
            if (bucket.Length == 0)
            {
                if (m != "GET") throw new GcsError(405, "MethodNotAllowed", "The specified method is not allowed against this resource.");
                await ListBuckets(ctx);
            }
            else if (key.Length == 0)
            {
                if (sub == "location" && m == "GET") await Xml(ctx, 200, new XElement(Ns + "LocationConstraint", Require(bucket).Location));
                else if (sub != null) throw NotImplemented(sub);
                else if (m == "PUT") await CreateBucket(ctx, bucket);
                else if (m == "DELETE") DeleteBucket(ctx, bucket);
                else if (m == "HEAD") { Require(bucket); ctx.Response.StatusCode = 200; }
                else if (m == "GET") await ListObjects(ctx, Require(bucket));
                else throw new GcsError(405, "MethodNotAllowed", "The specified method is not allowed against this resource.");
            }
            else
            {
                if (sub != null) throw NotImplemented(sub);
                if (m == "PUT" && ctx.Request.Headers.ContainsKey("x-goog-copy-source")) await Copy(ctx, bucket, key);
                else if (m == "PUT") await Put(ctx, bucket, key);
                else if (m == "GET" || m == "HEAD") await Get(ctx, bucket, key);
                else if (m == "DELETE") DeleteObject(ctx, bucket, key);
                else throw new GcsError(405, "MethodNotAllowed", "The specified method is not allowed against this resource.");
            }
        }
        catch (GcsError e) when (!ctx.Response.HasStarted)
        {
            ctx.Response.Headers.Clear();
            ctx.Response.StatusCode = e.Status;
            if (!HttpMethods.IsHead(m))
                await Xml(ctx, e.Status, new XElement("Error", new XElement("Code", e.Code), new XElement("Message", e.Message), e.Data["StringToSign"] is string s ? new XElement("StringToSign", s) : null));
        }
        return true;
    }

    private static GcsError NotImplemented(string sub) => new(501, "NotImplemented", $"The '{sub}' sub-resource is not implemented by this stand-in.");

    private static async Task Xml(HttpContext ctx, int status, XElement root)
    {
        ctx.Response.StatusCode = status;
        ctx.Response.ContentType = "application/xml; charset=UTF-8";
        await ctx.Response.WriteAsync("<?xml version='1.0' encoding='UTF-8'?>" + root.ToString(SaveOptions.DisableFormatting));
    }

    // ---- authentication ----

    private void Authenticate(HttpContext ctx, string bucket, string rawKey)
    {
        string auth = ctx.Request.Headers.Authorization.ToString();
        if (auth.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase))
        {
            if (!svc.OAuth.Authorized(ctx, "google", out bool expired))
                throw new GcsError(401, "AuthenticationRequired", expired ? "The access token has expired." : "Invalid Credentials");
            return;
        }
        int colon = auth.LastIndexOf(':');
        if (!auth.StartsWith("GOOG1 ") || colon < 6)
            throw new GcsError(401, "AuthenticationRequired", "Anonymous caller does not have access to the resource.");
        string access = auth.Substring(6, colon - 6).Trim(), signature = auth.Substring(colon + 1).Trim();
        string secret = Secret(access) ?? throw new GcsError(403, "InvalidSecurity", "The provided security credentials are not valid.");

        var h = ctx.Request.Headers;
        var sb = new StringBuilder();
        sb.Append(ctx.Request.Method).Append('\n').Append(h["Content-MD5"].ToString()).Append('\n').Append(h.ContentType.ToString()).Append('\n');
        sb.Append(h.ContainsKey("x-goog-date") ? "" : h.Date.ToString()).Append('\n');
        foreach (var g in h.Where(x => x.Key.StartsWith("x-goog-", StringComparison.OrdinalIgnoreCase))
                     .Select(x => (name: x.Key.ToLowerInvariant(), value: string.Join(",", x.Value.Select(v => v.Trim()))))
                     .OrderBy(x => x.name, StringComparer.Ordinal))
            sb.Append(g.name).Append(':').Append(g.value).Append('\n');
        sb.Append('/');
        if (bucket.Length > 0) sb.Append(bucket).Append('/').Append(rawKey);
        var subs = ctx.Request.Query.Where(q => SubResources.Contains(q.Key)).Select(q => q.Value.ToString().Length > 0 ? q.Key + "=" + q.Value : q.Key).OrderBy(s => s, StringComparer.Ordinal).ToList();
        if (subs.Count > 0) sb.Append('?').Append(string.Join("&", subs));
        string expected = Convert.ToBase64String(HMACSHA1.HashData(Encoding.UTF8.GetBytes(secret), Encoding.UTF8.GetBytes(sb.ToString())));
        if (!CryptographicOperations.FixedTimeEquals(Encoding.ASCII.GetBytes(expected), Encoding.ASCII.GetBytes(signature)))
        {
            var e = new GcsError(403, "SignatureDoesNotMatch", "The request signature we calculated does not match the signature you provided. Check your Google secret key and signing method.");
            e.Data["StringToSign"] = sb.ToString();
            throw e;
        }
    }

    private string Secret(string access)
    {
        if (!File.Exists(keysFile)) return null;
        foreach (var line in File.ReadAllLines(keysFile))
        {
            var p = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (p.Length == 2 && !p[0].StartsWith('#') && p[0] == access) return p[1];
        }
        return null;
    }

    // ---- buckets ----

    private Bucket Require(string name)
    {
        lock (gate) return buckets.TryGetValue(name, out var b) ? b : throw new GcsError(404, "NoSuchBucket", "The specified bucket does not exist.");
    }

    private XElement Owner()
    {
        var a = svc.Account("gcs");
        return new XElement(Ns + "Owner", new XElement(Ns + "ID", a.Id), new XElement(Ns + "DisplayName", a.Name));
    }

    private async Task ListBuckets(HttpContext ctx)
    {
        string project = ctx.Request.Headers["x-goog-project-id"].ToString();
        List<Bucket> list;
        lock (gate) list = buckets.Values.Where(b => b.Project == project).OrderBy(b => b.Name, StringComparer.Ordinal).ToList();
        await Xml(ctx, 200, new XElement(Ns + "ListAllMyBucketsResult", Owner(),
            new XElement(Ns + "Buckets", list.Select(b => new XElement(Ns + "Bucket", new XElement(Ns + "Name", b.Name), new XElement(Ns + "CreationDate", Http.IsoMs(b.Created)))))));
    }

    private async Task CreateBucket(HttpContext ctx, string name)
    {
        if (!Regex.IsMatch(name, "^[a-z0-9][a-z0-9._-]{1,61}[a-z0-9]$"))
            throw new GcsError(400, "InvalidBucketName", "The specified bucket is not valid.");
        string body = await new StreamReader(ctx.Request.Body).ReadToEndAsync();
        string location = "US", storageClass = "STANDARD";
        if (body.Trim().Length > 0)
        {
            XElement config;
            try { config = XElement.Parse(body); }
            catch (System.Xml.XmlException) { throw new GcsError(400, "MalformedBucketConfiguration", "The XML you provided was not well-formed."); }
            location = config.Elements().FirstOrDefault(e => e.Name.LocalName == "LocationConstraint")?.Value is { Length: > 0 } l ? l.ToUpperInvariant() : location;
            storageClass = config.Elements().FirstOrDefault(e => e.Name.LocalName == "StorageClass")?.Value is { Length: > 0 } s ? s.ToUpperInvariant() : storageClass;
        }
        lock (gate)
        {
            if (buckets.ContainsKey(name)) throw new GcsError(409, "BucketAlreadyOwnedByYou", "Your previous request to create the named bucket succeeded and you already own it.");
            var b = new Bucket { Name = name, Project = ctx.Request.Headers["x-goog-project-id"].ToString(), Location = location, StorageClass = storageClass, Created = DateTime.UtcNow };
            Directory.CreateDirectory(Path.Combine(BucketDir(name), "blobs"));
            buckets[name] = b;
            Save(b);
        }
        ctx.Response.StatusCode = 200;
    }

    private void DeleteBucket(HttpContext ctx, string name)
    {
        lock (gate)
        {
            var b = Require(name);
            if (b.Objects.Count > 0) throw new GcsError(409, "BucketNotEmpty", "The bucket you tried to delete is not empty.");
            buckets.Remove(name);
            Directory.Delete(BucketDir(name), true);
        }
        ctx.Response.StatusCode = 204;
    }

    // ---- objects ----

    private async Task ListObjects(HttpContext ctx, Bucket b)
    {
        var q = ctx.Request.Query;
        string prefix = q["prefix"].ToString(), delimiter = q["delimiter"].ToString(), marker = q["marker"].ToString();
        int maxKeys = 1000;
        if (q.ContainsKey("max-keys"))
        {
            if (!int.TryParse(q["max-keys"], NumberStyles.None, CultureInfo.InvariantCulture, out maxKeys)) throw new GcsError(400, "InvalidArgument", "Invalid argument: max-keys.");
            maxKeys = Math.Min(maxKeys, 1000);
        }
        // The entries after the marker in key order: objects, and a key's common prefix in its place when the delimiter groups it.
        var entries = new List<(string name, Obj obj)>();
        lock (gate)
        {
            foreach (var o in b.Objects.Values)
            {
                if (!o.Key.StartsWith(prefix, StringComparison.Ordinal) || string.CompareOrdinal(o.Key, marker) <= 0) continue;
                int d = delimiter.Length > 0 ? o.Key.IndexOf(delimiter, prefix.Length, StringComparison.Ordinal) : -1;
                if (d < 0) { entries.Add((o.Key, o)); continue; }
                string common = o.Key.Substring(0, d + delimiter.Length);
                if (string.CompareOrdinal(common, marker) > 0 && (entries.Count == 0 || entries[^1].name != common)) entries.Add((common, null));
            }
        }
        var page = entries.Take(maxKeys).ToList();
        bool truncated = page.Count > 0 && entries.Count > maxKeys;
        var owner = Owner();
        var root = new XElement(Ns + "ListBucketResult",
            new XElement(Ns + "Name", b.Name), new XElement(Ns + "Prefix", prefix), new XElement(Ns + "Marker", marker),
            truncated ? new XElement(Ns + "NextMarker", page[^1].name) : null,
            new XElement(Ns + "IsTruncated", truncated ? "true" : "false"),
            delimiter.Length > 0 ? new XElement(Ns + "Delimiter", delimiter) : null,
            page.Where(e => e.obj != null).Select(e => new XElement(Ns + "Contents",
                new XElement(Ns + "Key", e.obj.Key), new XElement(Ns + "Generation", e.obj.Generation), new XElement(Ns + "MetaGeneration", 1),
                new XElement(Ns + "LastModified", Http.IsoMs(e.obj.Modified)), new XElement(Ns + "ETag", "\"" + e.obj.Md5 + "\""),
                new XElement(Ns + "Size", e.obj.Size), new XElement(Ns + "StorageClass", b.StorageClass), new XElement(owner))),
            page.Where(e => e.obj == null).Select(e => new XElement(Ns + "CommonPrefixes", new XElement(Ns + "Prefix", e.name))));
        await Xml(ctx, 200, root);
    }

    private static Dictionary<string, string> MetaOf(HttpRequest req) =>
        req.Headers.Where(h => h.Key.StartsWith("x-goog-meta-", StringComparison.OrdinalIgnoreCase))
            .ToDictionary(h => h.Key.Substring(12).ToLowerInvariant(), h => h.Value.ToString());

    private async Task Put(HttpContext ctx, string bucket, string key)
    {
        Require(bucket);
        long generation = NewGeneration();
        string blob = BlobPath(bucket, generation);
        await using (var fs = File.Create(blob)) await ctx.Request.Body.CopyToAsync(fs);
        string md5;
        await using (var fs = File.OpenRead(blob)) md5 = Convert.ToHexStringLower(await MD5.HashDataAsync(fs));
        var o = new Obj
        {
            Key = key, Size = new FileInfo(blob).Length, Md5 = md5, Generation = generation, Modified = DateTime.UtcNow,
            ContentType = ctx.Request.ContentType is { Length: > 0 } t ? t : "application/octet-stream",
            ContentDisposition = ctx.Request.Headers.ContentDisposition.ToString() is { Length: > 0 } cd ? cd : null, Meta = MetaOf(ctx.Request)
        };
        Replace(bucket, o, blob);
        Headers(ctx, o);
        ctx.Response.StatusCode = 200;
    }

    // Puts the object in the bucket (which may have gone since) in place of the one of that name.
    private void Replace(string bucket, Obj o, string blob)
    {
        lock (gate)
        {
            if (!buckets.TryGetValue(bucket, out var b))
            {
                File.Delete(blob);
                throw new GcsError(404, "NoSuchBucket", "The specified bucket does not exist.");
            }
            if (b.Objects.TryGetValue(o.Key, out var old)) File.Delete(BlobPath(bucket, old.Generation));
            b.Objects[o.Key] = o;
            Save(b);
        }
    }

    private Obj RequireObject(string bucket, string key)
    {
        lock (gate) return Require(bucket).Objects.TryGetValue(key, out var o) ? o : throw new GcsError(404, "NoSuchKey", "The specified key does not exist.");
    }

    private async Task Copy(HttpContext ctx, string bucket, string key)
    {
        string source = ctx.Request.Headers["x-goog-copy-source"].ToString();
        if (source.IndexOf('?') is var qm and >= 0) source = source.Substring(0, qm);
        source = source.TrimStart('/');
        int slash = source.IndexOf('/');
        if (slash <= 0) throw new GcsError(400, "InvalidArgument", "Invalid argument: x-goog-copy-source.");
        Require(bucket);
        string srcBucket = Uri.UnescapeDataString(source.Substring(0, slash));
        var src = RequireObject(srcBucket, Uri.UnescapeDataString(source.Substring(slash + 1)));
        long generation = NewGeneration();
        string blob = BlobPath(bucket, generation);
        try { File.Copy(BlobPath(srcBucket, src.Generation), blob); }
        catch (FileNotFoundException) { throw new GcsError(404, "NoSuchKey", "The specified key does not exist."); }
        bool replace = string.Equals(ctx.Request.Headers["x-goog-metadata-directive"], "REPLACE", StringComparison.OrdinalIgnoreCase);
        var o = new Obj
        {
            Key = key, Size = src.Size, Md5 = src.Md5, Generation = generation, Modified = DateTime.UtcNow,
            ContentType = replace && ctx.Request.ContentType is { Length: > 0 } t ? t : src.ContentType,
            ContentDisposition = replace ? ctx.Request.Headers.ContentDisposition.ToString() is { Length: > 0 } cd ? cd : null : src.ContentDisposition,
            Meta = replace ? MetaOf(ctx.Request) : new Dictionary<string, string>(src.Meta)
        };
        Replace(bucket, o, blob);
        ctx.Response.Headers["x-goog-generation"] = o.Generation.ToString(CultureInfo.InvariantCulture);
        await Xml(ctx, 200, new XElement("CopyObjectResult", new XElement("LastModified", Http.IsoMs(o.Modified)), new XElement("ETag", "\"" + o.Md5 + "\"")));
    }

    private static void Headers(HttpContext ctx, Obj o)
    {
        var h = ctx.Response.Headers;
        h.ETag = "\"" + o.Md5 + "\"";
        h["x-goog-generation"] = o.Generation.ToString(CultureInfo.InvariantCulture);
        h["x-goog-metageneration"] = "1";
        h["x-goog-hash"] = "md5=" + Convert.ToBase64String(Convert.FromHexString(o.Md5));
        h["x-goog-stored-content-length"] = o.Size.ToString(CultureInfo.InvariantCulture);
        h["x-goog-stored-content-encoding"] = "identity";
        foreach (var m in o.Meta) h["x-goog-meta-" + m.Key] = m.Value;
    }

    private async Task Get(HttpContext ctx, string bucket, string key)
    {
        var o = RequireObject(bucket, key);
        Headers(ctx, o);
        ctx.Response.Headers.LastModified = o.Modified.ToString("r", CultureInfo.InvariantCulture);
        ctx.Response.Headers["x-goog-storage-class"] = Require(bucket).StorageClass;
        if (o.ContentDisposition != null) ctx.Response.Headers.ContentDisposition = o.ContentDisposition;
        try { await Http.SendFile(ctx, BlobPath(bucket, o.Generation), o.ContentType); }
        catch (FileNotFoundException) when (!ctx.Response.HasStarted) { throw new GcsError(404, "NoSuchKey", "The specified key does not exist."); }
    }

    private void DeleteObject(HttpContext ctx, string bucket, string key)
    {
        lock (gate)
        {
            var b = Require(bucket);
            var o = RequireObject(bucket, key);
            b.Objects.Remove(key);
            File.Delete(BlobPath(bucket, o.Generation));
            Save(b);
        }
        ctx.Response.StatusCode = 204;
    }
}
