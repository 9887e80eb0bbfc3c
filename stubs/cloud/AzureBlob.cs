// Part of the cloud services' stand-in server: answers for Azure Blob storage's account host names
// (<account>.blob.core.windows.net) by handing each request on, unchanged and with its Host header, to the azurite
// server (stubs/servers/azurite.sh), which takes the account from the host name. CLOUD_STANDIN_AZURITE is its address
// (default http://127.0.0.1:10000).
using Microsoft.AspNetCore.Http;

namespace CloudStandIn;

public sealed class AzureBlob
{
    private static readonly HttpClient Client = new(new SocketsHttpHandler { AllowAutoRedirect = false, UseCookies = false });
    private readonly Uri azurite = new(Environment.GetEnvironmentVariable("CLOUD_STANDIN_AZURITE") is { Length: > 0 } a ? a : "http://127.0.0.1:10000");

    public async Task<bool> Handle(HttpContext ctx)
    {
        var req = new HttpRequestMessage(new HttpMethod(ctx.Request.Method), new Uri(azurite, ctx.Request.Path.Value + ctx.Request.QueryString.Value));
        if (ctx.Request.ContentLength > 0 || ctx.Request.Headers.TransferEncoding.Count > 0)
            req.Content = new StreamContent(ctx.Request.Body);
        foreach (var h in ctx.Request.Headers)
        {
            if (!req.Headers.TryAddWithoutValidation(h.Key, (IEnumerable<string>)h.Value) && req.Content != null)
                req.Content.Headers.TryAddWithoutValidation(h.Key, (IEnumerable<string>)h.Value);
        }
        req.Headers.Host = ctx.Request.Host.Host;

        using var resp = await Client.SendAsync(req, HttpCompletionOption.ResponseHeadersRead, ctx.RequestAborted);
        ctx.Response.StatusCode = (int)resp.StatusCode;
        foreach (var h in resp.Headers.Concat(resp.Content.Headers))
        {
            if (!h.Key.Equals("Transfer-Encoding", StringComparison.OrdinalIgnoreCase))
                ctx.Response.Headers[h.Key] = h.Value.ToArray();
        }
        await resp.Content.CopyToAsync(ctx.Response.Body, ctx.RequestAborted);
        return true;
    }
}
