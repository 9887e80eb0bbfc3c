// Stands for the services' resumable upload sessions (Box upload sessions, Dropbox upload_session, Graph
// createUploadSession, Google resumable uploads): each session's bytes are written at their offsets into a file
// in the data folder, with a small JSON file describing the session, until the session is committed.
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace CloudStandIn;

public sealed class UploadSession
{
    public string Id { get; set; }
    public string Service { get; set; }
    public long Total { get; set; } = -1;
    public long Received { get; set; }
    public DateTime Expires { get; set; }
    public string Info { get; set; } = "{}";
    public List<Part> Parts { get; set; } = new();

    public sealed class Part
    {
        public string PartId { get; set; }
        public long Offset { get; set; }
        public long Size { get; set; }
        public string Sha1 { get; set; }
    }

    public JsonObject InfoJson() => JsonNode.Parse(Info).AsObject();
}

public sealed class Sessions
{
    private readonly string dir;
    private readonly object gate = new();

    public Sessions(string dir)
    {
        this.dir = dir;
        Directory.CreateDirectory(dir);
    }

    private string MetaPath(string id) => Path.Combine(dir, id + ".json");
    public string DataPath(string id) => Path.Combine(dir, id + ".bin");

    public UploadSession Create(string service, long total, JsonObject info, string id = null)
    {
        var s = new UploadSession
        {
            Id = id ?? Convert.ToHexString(RandomNumberGenerator.GetBytes(16)),
            Service = service,
            Total = total,
            Expires = DateTime.UtcNow.AddDays(7),
            Info = info?.ToJsonString() ?? "{}"
        };
        File.WriteAllBytes(DataPath(s.Id), Array.Empty<byte>());
        Save(s);
        return s;
    }

    public void Save(UploadSession s)
    {
        lock (gate) File.WriteAllText(MetaPath(s.Id), JsonSerializer.Serialize(s));
    }

    public UploadSession Get(string service, string id)
    {
        if (string.IsNullOrEmpty(id) || id.IndexOfAny(new[] { '/', '\\', '.' }) >= 0) return null;
        lock (gate)
        {
            if (!File.Exists(MetaPath(id))) return null;
            var s = JsonSerializer.Deserialize<UploadSession>(File.ReadAllText(MetaPath(id)));
            return s.Service == service && s.Expires > DateTime.UtcNow ? s : null;
        }
    }

    // Writes the stream's bytes at the offset; returns the number of bytes written and their SHA-1.
    public async Task<(long length, byte[] sha1)> Write(UploadSession s, long offset, Stream body)
    {
        using var sha1 = IncrementalHash.CreateHash(HashAlgorithmName.SHA1);
        long written = 0;
        await using (var fs = new FileStream(DataPath(s.Id), FileMode.Open, FileAccess.Write, FileShare.ReadWrite))
        {
            fs.Seek(offset, SeekOrigin.Begin);
            var buf = new byte[81920];
            int n;
            while ((n = await body.ReadAsync(buf)) > 0)
            {
                await fs.WriteAsync(buf.AsMemory(0, n));
                sha1.AppendData(buf, 0, n);
                written += n;
            }
        }
        s.Received = Math.Max(s.Received, offset + written);
        return (written, sha1.GetHashAndReset());
    }

    // Hands the session's data file over (the caller moves it into a store) and forgets the session.
    public string Finish(UploadSession s)
    {
        string staged = DataPath(s.Id) + ".done";
        lock (gate)
        {
            File.Move(DataPath(s.Id), staged, true);
            File.Delete(MetaPath(s.Id));
        }
        return staged;
    }

    public void Delete(UploadSession s)
    {
        lock (gate)
        {
            File.Delete(DataPath(s.Id));
            File.Delete(MetaPath(s.Id));
        }
    }
}
