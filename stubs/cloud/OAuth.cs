// Stands for the OAuth 2.0 authorization servers of Box (api.box.com/oauth2), Dropbox (api.dropbox.com/oauth2),
// Microsoft identity (login.microsoftonline.com/{tenant}/oauth2[/v2.0]) and Google (oauth2.googleapis.com,
// accounts.google.com): authorize (authorization code), device code, and the token endpoint with the
// refresh_token, authorization_code and device_code grants. Accepted refresh tokens are the lines of
// <data>/oauth/refresh_tokens.txt ("token" or "token service"), read on every request; issued access tokens are kept
// in <data>/oauth/access_tokens.txt and are required as Bearer tokens by the service endpoints.
using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Http;

namespace CloudStandIn;

public sealed class OAuth
{
    private readonly string dir;
    private readonly string refreshFile;
    private readonly string accessFile;
    private readonly object gate = new();
    private readonly Dictionary<string, (string service, DateTime expires)> access = new();
    private readonly ConcurrentDictionary<string, (string service, string redirect, DateTime expires)> codes = new();
    private readonly ConcurrentDictionary<string, Device> devices = new();
    private readonly int lifetime;

    private sealed class Device
    {
        public string Service;
        public string UserCode;
        public DateTime Expires;
        public bool Approved;
    }

    public OAuth(string dataDir)
    {
        dir = Path.Combine(dataDir, "oauth");
        Directory.CreateDirectory(dir);
        refreshFile = Path.Combine(dir, "refresh_tokens.txt");
        accessFile = Path.Combine(dir, "access_tokens.txt");
        lifetime = int.TryParse(Environment.GetEnvironmentVariable("CLOUD_STANDIN_TOKEN_LIFETIME"), out var l) ? l : 3600;
        if (!File.Exists(refreshFile)) File.WriteAllText(refreshFile, "# refresh tokens this stand-in accepts: \"token\" or \"token service\" (box, dropbox, microsoft, google)\n");
        // Tokens given in the environment are added to the file once.
        foreach (var t in (Environment.GetEnvironmentVariable("CLOUD_STANDIN_REFRESH_TOKENS") ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
            if (!RefreshAccepted(t, null)) File.AppendAllText(refreshFile, t + "\n");
        if (File.Exists(accessFile))
            foreach (var line in File.ReadAllLines(accessFile))
            {
                var p = line.Split(' ');
                if (p.Length == 3 && long.TryParse(p[2], out var exp)) access[p[0]] = (p[1], DateTime.UnixEpoch.AddSeconds(exp));
            }
    }

    // Which service family a token endpoint host belongs to.
    public static string ServiceOfHost(string host) => host switch
    {
        "api.box.com" or "account.box.com" or "upload.box.com" => "box",
        "api.dropbox.com" or "api.dropboxapi.com" or "www.dropbox.com" or "content.dropboxapi.com" or "notify.dropboxapi.com" => "dropbox",
        "login.microsoftonline.com" or "login.microsoftonline.us" or "graph.microsoft.com" or "graph.microsoft.us" => "microsoft",
        "oauth2.googleapis.com" or "accounts.google.com" or "www.googleapis.com" or "storage.googleapis.com" => "google",
        _ => null
    };

    // Routes the OAuth paths; returns false when the request is not one of them.
    public async Task<bool> Handle(HttpContext ctx, string host, string path)
    {
        string service = ServiceOfHost(host);
        if (service == null) return false;
        bool post = HttpMethods.IsPost(ctx.Request.Method);
        bool get = HttpMethods.IsGet(ctx.Request.Method);
        bool ms = service == "microsoft";
        if (post && (path == "/oauth2/token" && (service == "box" || service == "dropbox")
                     || ms && (path.EndsWith("/oauth2/v2.0/token") || path.EndsWith("/oauth2/token"))
                     || service == "google" && (path == "/token" || path == "/o/oauth2/token" || path == "/oauth2/v4/token")))
        {
            await Token(ctx, service);
            return true;
        }
        if (get && (path == "/oauth2/authorize" || path == "/api/oauth2/authorize" || ms && (path.EndsWith("/oauth2/v2.0/authorize") || path.EndsWith("/oauth2/authorize"))
                    || service == "google" && (path == "/o/oauth2/auth" || path == "/o/oauth2/v2/auth")))
        {
            Authorize(ctx, service);
            return true;
        }
        if (post && (ms && path.EndsWith("/oauth2/v2.0/devicecode") || service == "google" && path == "/device/code"))
        {
            await DeviceCode(ctx, service);
            return true;
        }
        if ((get || post) && path == "/devicelogin")
        {
            await DeviceLogin(ctx);
            return true;
        }
        return false;
    }

    private static string NewToken(int bytes) => Convert.ToBase64String(RandomNumberGenerator.GetBytes(bytes)).TrimEnd('=').Replace('+', '-').Replace('/', '_');

    private bool RefreshAccepted(string token, string service)
    {
        if (string.IsNullOrEmpty(token) || !File.Exists(refreshFile)) return false;
        foreach (var raw in File.ReadAllLines(refreshFile))
        {
            var line = raw.Trim();
            if (line.Length == 0 || line.StartsWith('#')) continue;
            var p = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (p[0] == token && (service == null || p.Length < 2 || p[1] == service)) return true;
        }
        return false;
    }

    private string IssueAccess(string service)
    {
        string token = NewToken(32);
        var expires = DateTime.UtcNow.AddSeconds(lifetime);
        lock (gate)
        {
            access[token] = (service, expires);
            File.AppendAllText(accessFile, $"{token} {service} {(long)(expires - DateTime.UnixEpoch).TotalSeconds}\n");
        }
        return token;
    }

    // The Bearer token of the request, when this server issued it for the service and it has not expired.
    public bool Authorized(HttpContext ctx, string service, out bool expired)
    {
        expired = false;
        string h = ctx.Request.Headers.Authorization.ToString();
        string token = h.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) ? h.Substring(7).Trim() : null;
        if (token == null && service == "google") token = ctx.Request.Query["access_token"];
        if (string.IsNullOrEmpty(token)) return false;
        lock (gate)
        {
            if (!access.TryGetValue(token, out var a) || a.service != service) return false;
            if (a.expires <= DateTime.UtcNow) { expired = true; return false; }
            return true;
        }
    }

    private static async Task OAuthError(HttpContext ctx, int status, string error, string description)
    {
        var o = new JsonObject { ["error"] = error, ["error_description"] = description };
        await Http.Json(ctx, status, o);
    }

    private async Task Token(HttpContext ctx, string service)
    {
        var form = ctx.Request.HasFormContentType ? await ctx.Request.ReadFormAsync() : null;
        string grant = form?["grant_type"].ToString();
        if (string.IsNullOrEmpty(grant))
        {
            await OAuthError(ctx, 400, "invalid_request", "The request is missing the grant_type parameter.");
            return;
        }
        string refresh = null;
        switch (grant)
        {
            case "refresh_token":
                refresh = form["refresh_token"];
                if (!RefreshAccepted(refresh, service))
                {
                    await OAuthError(ctx, 400, "invalid_grant", "The refresh token is invalid or has been revoked.");
                    return;
                }
                break;
            case "authorization_code":
                if (!codes.TryRemove(form["code"].ToString() ?? "", out var c) || c.service != service || c.expires < DateTime.UtcNow
                    || !string.IsNullOrEmpty(c.redirect) && form.ContainsKey("redirect_uri") && form["redirect_uri"] != c.redirect)
                {
                    await OAuthError(ctx, 400, "invalid_grant", "The authorization code is invalid or expired.");
                    return;
                }
                refresh = NewRefresh(service);
                break;
            case "urn:ietf:params:oauth:grant-type:device_code":
            case "device_code":
                string dc = form["device_code"].ToString() ?? "";
                if (!devices.TryGetValue(dc, out var d) || d.Service != service)
                {
                    await OAuthError(ctx, 400, "invalid_grant", "The device code is invalid.");
                    return;
                }
                if (d.Expires < DateTime.UtcNow)
                {
                    devices.TryRemove(dc, out _);
                    await OAuthError(ctx, 400, "expired_token", "The device code has expired.");
                    return;
                }
                if (!d.Approved)
                {
                    await OAuthError(ctx, 400, "authorization_pending", "The user has not yet approved the device code.");
                    return;
                }
                devices.TryRemove(dc, out _);
                refresh = NewRefresh(service);
                break;
            default:
                await OAuthError(ctx, 400, "unsupported_grant_type", $"The grant type '{grant}' is not supported.");
                return;
        }

        var o = new JsonObject
        {
            ["access_token"] = IssueAccess(service),
            ["token_type"] = service is "box" or "dropbox" ? "bearer" : "Bearer",
            ["expires_in"] = lifetime
        };
        // Google and Dropbox hand out a refresh token only with a new grant; Box and Microsoft return one every time.
        if (grant != "refresh_token" || service is "box" or "microsoft") o["refresh_token"] = refresh;
        string scope = form["scope"];
        if (service is "microsoft" or "google") o["scope"] = string.IsNullOrEmpty(scope) ? "offline_access" : scope;
        if (service == "microsoft") o["ext_expires_in"] = lifetime;
        if (service == "box") o["restricted_to"] = new JsonArray();
        await Http.Json(ctx, 200, o);
    }

    private string NewRefresh(string service)
    {
        string token = NewToken(48);
        lock (gate) File.AppendAllText(refreshFile, $"{token} {service}\n");
        return token;
    }

    // Signs the (only) user in at once and sends the browser back to redirect_uri with a one-time code.
    private void Authorize(HttpContext ctx, string service)
    {
        var q = ctx.Request.Query;
        string redirect = q["redirect_uri"];
        if (string.IsNullOrEmpty(redirect) || q["response_type"] != "code")
        {
            ctx.Response.StatusCode = 400;
            ctx.Response.ContentType = "text/plain";
            ctx.Response.WriteAsync("invalid_request: response_type=code and redirect_uri are required");
            return;
        }
        string code = NewToken(24);
        codes[code] = (service, redirect, DateTime.UtcNow.AddMinutes(10));
        string sep = redirect.Contains('?') ? "&" : "?";
        string state = q["state"];
        ctx.Response.Redirect(redirect + sep + "code=" + Uri.EscapeDataString(code) + (string.IsNullOrEmpty(state) ? "" : "&state=" + Uri.EscapeDataString(state)));
    }

    private async Task DeviceCode(HttpContext ctx, string service)
    {
        string deviceCode = NewToken(32);
        string userCode = Convert.ToHexString(RandomNumberGenerator.GetBytes(4));
        devices[deviceCode] = new Device { Service = service, UserCode = userCode, Expires = DateTime.UtcNow.AddMinutes(15) };
        string uri = $"{ctx.Request.Scheme}://{ctx.Request.Host}/devicelogin";
        var o = new JsonObject
        {
            ["device_code"] = deviceCode,
            ["user_code"] = userCode,
            [service == "google" ? "verification_url" : "verification_uri"] = uri,
            ["expires_in"] = 900,
            ["interval"] = 1,
            ["message"] = $"To sign in, open {uri} and enter the code {userCode} to authenticate."
        };
        await Http.Json(ctx, 200, o);
    }

    // The page the user opens to approve a device code (user_code in the query or form).
    private async Task DeviceLogin(HttpContext ctx)
    {
        string userCode = ctx.Request.Query["user_code"];
        if (string.IsNullOrEmpty(userCode) && ctx.Request.HasFormContentType) userCode = (await ctx.Request.ReadFormAsync())["user_code"];
        var d = devices.Values.FirstOrDefault(x => string.Equals(x.UserCode, userCode, StringComparison.OrdinalIgnoreCase) && x.Expires > DateTime.UtcNow);
        ctx.Response.ContentType = "text/plain";
        if (d == null)
        {
            ctx.Response.StatusCode = 404;
            await ctx.Response.WriteAsync("Unknown or expired code.\n");
            return;
        }
        d.Approved = true;
        await ctx.Response.WriteAsync("Signed in. You may close this window.\n");
    }
}
