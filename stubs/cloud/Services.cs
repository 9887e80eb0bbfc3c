// Part of the cloud services' stand-in server: holds each service's store (files in <data>/<service>/), the upload
// sessions and the OAuth server, and routes every request by its Host header to the service that owns that host.
using Microsoft.AspNetCore.Http;

namespace CloudStandIn;

public sealed class Services
{
    public string DataDir { get; }
    public OAuth OAuth { get; }
    public Sessions Sessions { get; }
    public long Quota { get; }
    private readonly Box box;
    private readonly Dropbox dropbox;
    private readonly Graph graph;
    private readonly GoogleDrive google;
    private readonly GoogleStorage storage;
    private readonly AzureBlob azureBlob = new();

    public Services(string dataDir)
    {
        DataDir = dataDir;
        OAuth = new OAuth(dataDir);
        Sessions = new Sessions(Path.Combine(dataDir, "sessions"));
        Quota = long.TryParse(Environment.GetEnvironmentVariable("CLOUD_STANDIN_QUOTA"), out var q) ? q : 10L << 30;
        box = new Box(this);
        dropbox = new Dropbox(this);
        graph = new Graph(this);
        google = new GoogleDrive(this);
        storage = new GoogleStorage(this);
    }

    // The account a service's files belong to: <data>/<service>/account.json, made on first use.
    public Account Account(string service) => CloudStandIn.Account.Load(Path.Combine(DataDir, service));

    public async Task Handle(HttpContext ctx)
    {
        string host = (ctx.Request.Host.Host ?? "").ToLowerInvariant();
        string path = ctx.Request.Path.Value ?? "/";
        if (path == "/standin/ready")
        {
            await ctx.Response.WriteAsync("ready\n");
            return;
        }
        if (await OAuth.Handle(ctx, host, path)) return;
        bool handled = host switch
        {
            "api.box.com" or "upload.box.com" => await box.Handle(ctx, host, path),
            "api.dropboxapi.com" or "content.dropboxapi.com" or "notify.dropboxapi.com" => await dropbox.Handle(ctx, host, path),
            "graph.microsoft.com" or "graph.microsoft.us" => await graph.Handle(ctx, path),
            "www.googleapis.com" => await google.Handle(ctx, path),
            "storage.googleapis.com" => await storage.Handle(ctx),
            _ when host.EndsWith(".blob.core.windows.net") => await azureBlob.Handle(ctx),
            _ => false
        };
        if (!handled)
        {
            ctx.Response.StatusCode = 404;
            await ctx.Response.WriteAsync($"no such endpoint on this stand-in: {ctx.Request.Method} {host}{path}\n");
        }
    }
}
