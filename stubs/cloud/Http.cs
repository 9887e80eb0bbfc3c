// Part of the cloud services' stand-in server: small helpers for writing JSON replies, sending stored file bytes
// (with HTTP Range) and reading JSON request bodies.
using System.Globalization;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Http;
using Microsoft.Net.Http.Headers;

namespace CloudStandIn;

public static class Http
{
    private static readonly JsonSerializerOptions Relaxed = new() { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

    public static async Task Json(HttpContext ctx, int status, JsonNode body)
    {
        ctx.Response.StatusCode = status;
        ctx.Response.ContentType = "application/json";
        await ctx.Response.WriteAsync(body == null ? "null" : body.ToJsonString(Relaxed));
    }

    public static void Empty(HttpContext ctx, int status) => ctx.Response.StatusCode = status;

    public static async Task<JsonObject> ReadJson(HttpContext ctx)
    {
        using var reader = new StreamReader(ctx.Request.Body);
        string text = await reader.ReadToEndAsync();
        if (string.IsNullOrWhiteSpace(text)) return new JsonObject();
        return JsonNode.Parse(text) as JsonObject ?? new JsonObject();
    }

    public static JsonObject ParseJson(string text)
    {
        if (string.IsNullOrWhiteSpace(text)) return new JsonObject();
        return JsonNode.Parse(text) as JsonObject ?? new JsonObject();
    }

    public static string Str(JsonNode n, string name) => n is JsonObject o && o[name] is JsonValue v && v.TryGetValue<string>(out var s) ? s : null;

    public static bool Bool(JsonNode n, string name, bool dflt = false) =>
        n is JsonObject o && o[name] is JsonValue v && v.TryGetValue<bool>(out var b) ? b : dflt;

    public static long Long(JsonNode n, string name, long dflt = -1) =>
        n is JsonObject o && o[name] is JsonValue v && (v.TryGetValue<long>(out var l) || (v.TryGetValue<string>(out var s) && long.TryParse(s, out l))) ? l : dflt;

    public static DateTime? Time(string text) =>
        !string.IsNullOrEmpty(text) && DateTimeOffset.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out var d) ? d.UtcDateTime : null;

    // Sends a stored file, honouring a "Range: bytes=a-b" request header (206) as the services do.
    public static async Task SendFile(HttpContext ctx, string path, string contentType = "application/octet-stream")
    {
        var length = new FileInfo(path).Length;
        long from = 0, to = length - 1;
        var range = ctx.Request.GetTypedHeaders().Range;
        ctx.Response.Headers.AcceptRanges = "bytes";
        if (range != null && range.Ranges.Count == 1)
        {
            var r = range.Ranges.First();
            if (r.From.HasValue) { from = r.From.Value; to = r.To.HasValue ? Math.Min(r.To.Value, length - 1) : length - 1; }
            else if (r.To.HasValue) { from = Math.Max(0, length - r.To.Value); }
            if (from >= length && length > 0 || from > to + 1)
            {
                ctx.Response.StatusCode = 416;
                ctx.Response.Headers.ContentRange = $"bytes */{length}";
                return;
            }
            ctx.Response.StatusCode = 206;
            ctx.Response.Headers.ContentRange = new ContentRangeHeaderValue(from, to, length).ToString();
        }
        else ctx.Response.StatusCode = 200;
        ctx.Response.ContentType = contentType;
        ctx.Response.ContentLength = to - from + 1;
        if (HttpMethods.IsHead(ctx.Request.Method)) return;
        await using var fs = File.OpenRead(path);
        fs.Seek(from, SeekOrigin.Begin);
        var buf = new byte[81920];
        long left = to - from + 1;
        while (left > 0)
        {
            int n = await fs.ReadAsync(buf.AsMemory(0, (int)Math.Min(buf.Length, left)));
            if (n <= 0) break;
            await ctx.Response.Body.WriteAsync(buf.AsMemory(0, n));
            left -= n;
        }
    }

    public static string Iso(DateTime t) => t.ToUniversalTime().ToString("yyyy-MM-dd'T'HH:mm:ss'Z'", CultureInfo.InvariantCulture);
    public static string IsoMs(DateTime t) => t.ToUniversalTime().ToString("yyyy-MM-dd'T'HH:mm:ss.fff'Z'", CultureInfo.InvariantCulture);
}
