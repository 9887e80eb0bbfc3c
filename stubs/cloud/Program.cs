// Stand-in server for the cloud services the connectors reach at fixed host names: Box (api.box.com,
// upload.box.com), Dropbox (api/content/notify.dropboxapi.com), Microsoft Graph (graph.microsoft.com), Google Drive
// (www.googleapis.com), Google Cloud Storage's XML API (storage.googleapis.com) and the OAuth servers
// (api.box.com/oauth2, api.dropbox.com, login.microsoftonline.com, oauth2.googleapis.com, accounts.google.com), and
// Azure Blob storage (<account>.blob.core.windows.net, handed on to azurite). One process serves them all on 127.0.0.1, over TLS on the HTTPS port
// and in plain HTTP on the HTTP port, routing each request by its Host header. Files are kept in the data folder.
//
//   CloudStandIn [data-folder]            serve (data folder also from CLOUD_STANDIN_DATA, default /tmp/cloud-standin)
//   CloudStandIn --make-cert [cert-dir]   only make the certificates, then exit
//   CloudStandIn --hosts                  print the host names it serves (for the hosts file)
// Environment: CLOUD_STANDIN_HTTPS_PORT (443, 0 = none), CLOUD_STANDIN_HTTP_PORT (8089, 0 = none),
//   CLOUD_STANDIN_CERTS (<data>/certs), CLOUD_STANDIN_REFRESH_TOKENS (comma list accepted as refresh tokens),
//   CLOUD_STANDIN_TOKEN_LIFETIME (seconds, 3600), CLOUD_STANDIN_QUOTA (bytes per service, 10 GiB),
//   CLOUD_STANDIN_AZURITE (the azurite server that Azure Blob requests go to, http://127.0.0.1:10000).
using System.Net;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.Extensions.Logging;
using CloudStandIn;

static string Env(string name) => Environment.GetEnvironmentVariable(name) is { Length: > 0 } v ? v : null;

string dataDir = args.FirstOrDefault(a => !a.StartsWith("--")) ?? Env("CLOUD_STANDIN_DATA") ?? Path.Combine(Path.GetTempPath(), "cloud-standin");
if (args.Contains("--hosts"))
{
    foreach (var h in Certs.Hosts.Where(h => h != "localhost")) Console.WriteLine(h);
    return;
}
if (args.Contains("--make-cert"))
{
    string dir = args.Length > 1 ? args[Array.IndexOf(args, "--make-cert") == 0 ? 1 : 0] : Env("CLOUD_STANDIN_CERTS") ?? Path.Combine(dataDir, "certs");
    Certs.Ensure(dir);
    Console.WriteLine(Path.Combine(dir, "ca.crt"));
    return;
}
string certDir = Env("CLOUD_STANDIN_CERTS") ?? Path.Combine(dataDir, "certs");
int httpsPort = int.Parse(Env("CLOUD_STANDIN_HTTPS_PORT") ?? "443");
int httpPort = int.Parse(Env("CLOUD_STANDIN_HTTP_PORT") ?? "8089");
Directory.CreateDirectory(dataDir);

var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = Array.Empty<string>() });
builder.Logging.ClearProviders();
builder.Logging.AddSimpleConsole(o => o.SingleLine = true);
builder.Logging.SetMinimumLevel(LogLevel.Warning);
builder.Services.Configure<FormOptions>(o => { o.MultipartBodyLengthLimit = long.MaxValue; o.ValueLengthLimit = int.MaxValue; });
builder.WebHost.ConfigureKestrel(k =>
{
    k.Limits.MaxRequestBodySize = null;
    if (httpPort > 0) k.Listen(IPAddress.Loopback, httpPort);
    if (httpsPort > 0)
    {
        Certs.Ensure(certDir);
        var cert = Certs.Load(certDir);
        k.Listen(IPAddress.Loopback, httpsPort, l => l.UseHttps(cert));
    }
});

var app = builder.Build();
var services = new Services(dataDir);
var log = app.Logger;
app.Run(async ctx =>
{
    try
    {
        await services.Handle(ctx);
    }
    catch (Exception ex) when (!ctx.Response.HasStarted)
    {
        log.LogError(ex, "{Method} {Host}{Path}", ctx.Request.Method, ctx.Request.Host, ctx.Request.Path);
        ctx.Response.StatusCode = 500;
        await ctx.Response.WriteAsync("internal error: " + ex.Message);
    }
});
Console.WriteLine($"cloud stand-in: data {dataDir}, https 127.0.0.1:{httpsPort}, http 127.0.0.1:{httpPort}");
app.Run();
