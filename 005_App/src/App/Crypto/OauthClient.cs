using System;
using System.Diagnostics;
using System.Net;
using System.Runtime.InteropServices;
using System.Threading;

namespace App.Crypto {
	/// <summary>The Oauth component's event.</summary>
	internal interface IOauthEvents {
		void FireLog(int logLevel, string message, string logType);
	}

	/// <summary>
	/// The Oauth component's engine: gets an access token from an OAuth 2.0 token endpoint. The
	/// held access token is used while it has not expired; else a refresh token is exchanged;
	/// without one, the client profile's grant runs: 0 the authorization code (a browser goes to
	/// ServerAuthURL, a listener on ReturnURL takes the code), 1 the device code (the user enters
	/// the code that the Log event tells at the verification page). The result is the value of an
	/// Authorization header, "Bearer token".
	/// </summary>
	internal class OauthClient : JsonPathNode {
		public const int ProfileApplication = 0;
		public const int ProfileDevice = 1;
		private const string FormMimeType = "application/x-www-form-urlencoded";
		private const string DeviceCodeGrant = "urn:ietf:params:oauth:grant-type:device_code";

		private string clientId = "", clientSecret = "", scope = "", serverAuthUrl = "", serverTokenUrl = "", returnUrl = "";
		private string refreshToken = "", accessToken = "";
		private DateTime accessExpires = DateTime.MinValue;
		private int clientProfile = ProfileApplication;
		private string lastError = "";
		private IOauthEvents eventTarget;

		public OauthClient(object owner, object context) : base(owner, context) {
			eventTarget = owner as IOauthEvents;
		}

		public string GetClientId() { return clientId; }
		public void SetClientId(string value) { clientId = value ?? ""; }
		public string GetClientSecret() { return clientSecret; }
		public void SetClientSecret(string value) { clientSecret = value ?? ""; }
		public int GetClientProfile() { return clientProfile; }
		public void SetClientProfile(int value) { clientProfile = value; }
		public string GetAuthorizationScope() { return scope; }
		public void SetAuthorizationScope(string value) { scope = value ?? ""; }
		public string GetServerAuthURL() { return serverAuthUrl; }
		public void SetServerAuthURL(string value) { serverAuthUrl = value ?? ""; }
		public string GetServerTokenURL() { return serverTokenUrl; }
		public void SetServerTokenURL(string value) { serverTokenUrl = value ?? ""; }
		public string GetReturnURL() { return returnUrl; }
		public void SetReturnURL(string value) { returnUrl = value ?? ""; }
		public string GetRefreshToken() { return refreshToken; }
		public void SetRefreshToken(string value) { refreshToken = value ?? ""; }
		public string GetAccessToken() { return accessToken; }

		public override void OnLog(int logLevel, string message, string logType) {
			if (eventTarget != null) eventTarget.FireLog(logLevel, message, logType);
		}

		/// <summary>The Authorization header value for the current access token, getting one first if needed.</summary>
		public string Authorize() {
			if (accessToken.Length == 0 || accessExpires <= DateTime.UtcNow) {
				if (serverTokenUrl.Length == 0) throw new EngineException(ErrorMissingValue, "ServerTokenURL must be set.");
				if (refreshToken.Length > 0) {
					FireLog(1, "Refreshing the access token at " + serverTokenUrl, "Info");
					RequestToken("grant_type=refresh_token&refresh_token=" + Uri.EscapeDataString(refreshToken) + ClientParams(true));
				} else if (clientProfile == ProfileDevice) {
					DeviceCodeGrantFlow();
				} else {
					AuthorizationCodeFlow();
				}
			}
			return "Bearer " + accessToken;
		}

		private string ClientParams(bool withScope) {
			string s = "&client_id=" + Uri.EscapeDataString(clientId);
			if (clientSecret.Length > 0) s += "&client_secret=" + Uri.EscapeDataString(clientSecret);
			if (withScope && scope.Length > 0) s += "&scope=" + Uri.EscapeDataString(scope);
			return s;
		}

		/// <summary>Posts a grant to the token endpoint and keeps the tokens it returns.</summary>
		private void RequestToken(string form) {
			PostForm(serverTokenUrl, form);
			TextBuffer v = new TextBuffer();
			if (!TryGetText("/json/access_token", v) || v.Length() == 0) throw new EngineException(ErrorGeneral, "The token endpoint returned no access_token.");
			accessToken = v.Value();
			accessExpires = TryGetText("/json/expires_in", v) && long.TryParse(v.Value(), out long seconds) ? DateTime.UtcNow.AddSeconds(seconds) : DateTime.MaxValue;
			if (TryGetText("/json/refresh_token", v) && v.Length() > 0) refreshToken = v.Value();
			FireLog(1, "Access token received" + (accessExpires == DateTime.MaxValue ? "." : ", valid until " + accessExpires.ToString("u") + "."), "Info");
		}

		private void PostForm(string url, string form) {
			lastError = "";
			SetContentType(FormMimeType);
			SendMethodRequest(url, 2, form);
		}

		private void DeviceCodeGrantFlow() {
			// The device authorization endpoint sits beside the token endpoint (".../token" -> ".../devicecode").
			string deviceUrl = serverTokenUrl.EndsWith("/token", StringComparison.OrdinalIgnoreCase)
				? serverTokenUrl.Substring(0, serverTokenUrl.Length - 5) + "devicecode" : serverTokenUrl + "/devicecode";
			PostForm(deviceUrl, ClientParams(true).Substring(1));
			TextBuffer v = new TextBuffer();
			if (!TryGetText("/json/device_code", v)) throw new EngineException(ErrorGeneral, "The device authorization endpoint returned no device_code.");
			string deviceCode = v.Value();
			int interval = TryGetText("/json/interval", v) && int.TryParse(v.Value(), out int i) && i > 0 ? i : 5;
			DateTime expires = DateTime.UtcNow.AddSeconds(TryGetText("/json/expires_in", v) && int.TryParse(v.Value(), out int e) ? e : 900);
			string message;
			if (TryGetText("/json/message", v)) message = v.Value();
			else {
				string userCode = TryGetText("/json/user_code", v) ? v.Value() : "";
				string uri = TryGetText("/json/verification_uri", v) || TryGetText("/json/verification_url", v) ? v.Value() : "";
				message = "To sign in, open " + uri + " and enter the code " + userCode + ".";
			}
			FireLog(1, message, "Info");
			while (true) {
				if (DateTime.UtcNow >= expires) throw new EngineException(ErrorGeneral, "expired_token: the device code expired before the user signed in.");
				Thread.Sleep(interval * 1000);
				try {
					RequestToken("grant_type=" + Uri.EscapeDataString(DeviceCodeGrant) + "&device_code=" + Uri.EscapeDataString(deviceCode) + ClientParams(false));
					return;
				} catch (EngineException) {
					if (lastError == "authorization_pending") continue;
					if (lastError == "slow_down") { interval += 5; continue; }
					throw;
				}
			}
		}

		/// <summary>
		/// Listens on ReturnURL (a free local port when none is set), sends the user's browser to
		/// ServerAuthURL and exchanges the code that comes back to ReturnURL.
		/// </summary>
		private void AuthorizationCodeFlow() {
			if (serverAuthUrl.Length == 0) throw new EngineException(ErrorMissingValue, "ServerAuthURL must be set.");
			string redirect = returnUrl;
			if (redirect.Length == 0) {
				System.Net.Sockets.TcpListener probe = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
				probe.Start();
				redirect = "http://localhost:" + ((IPEndPoint) probe.LocalEndpoint).Port + "/";
				probe.Stop();
			}
			Uri r = new Uri(redirect);
			string state = Guid.NewGuid().ToString("N");
			string url = serverAuthUrl + (serverAuthUrl.Contains("?") ? "&" : "?") + "response_type=code&client_id=" + Uri.EscapeDataString(clientId)
				+ "&redirect_uri=" + Uri.EscapeDataString(redirect) + "&state=" + state + (scope.Length > 0 ? "&scope=" + Uri.EscapeDataString(scope) : "");
			HttpListener listener = new HttpListener();
			listener.Prefixes.Add(r.Scheme + "://" + r.Host + ":" + r.Port + (r.AbsolutePath.EndsWith("/") ? r.AbsolutePath : r.AbsolutePath + "/"));
			string code;
			try {
				listener.Start();
			} catch (HttpListenerException ex) {
				throw new EngineException(ex, ErrorGeneral, "Cannot listen on " + redirect + ": " + ex.Message);
			}
			try {
				FireLog(1, "Authorization URL: " + url, "Info");
				OpenBrowser(url);
				var pending = listener.GetContextAsync();
				int timeout = GetTimeout();
				if (!pending.Wait(timeout > 0 ? timeout * 1000 : Timeout.Infinite)) throw new EngineException(TimeoutErrorCode, "Timeout: no authorization came back to " + redirect + " in " + timeout + " seconds.");
				HttpListenerContext ctx = pending.Result;
				var q = ctx.Request.QueryString;
				code = q["code"] ?? "";
				string error = q["error"] ?? "";
				byte[] page = System.Text.Encoding.UTF8.GetBytes(code.Length > 0 && error.Length == 0 ? "Authorization complete. You may close this window." : "Authorization failed: " + error);
				ctx.Response.ContentType = "text/plain; charset=utf-8";
				ctx.Response.OutputStream.Write(page, 0, page.Length);
				ctx.Response.Close();
				if (error.Length > 0) throw new EngineException(ErrorGeneral, error + ": " + (q["error_description"] ?? ""));
				if (code.Length == 0 || q["state"] != state) throw new EngineException(ErrorGeneral, "The authorization response carried no code or a wrong state.");
			} finally {
				listener.Close();
			}
			RequestToken("grant_type=authorization_code&code=" + Uri.EscapeDataString(code) + "&redirect_uri=" + Uri.EscapeDataString(redirect) + ClientParams(false));
		}

		/// <summary>Opens the URL in the user's browser; where there is none (no desktop session) the Log event tells the URL.</summary>
		private void OpenBrowser(string url) {
			if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows) && !RuntimeInformation.IsOSPlatform(OSPlatform.OSX)
				&& string.IsNullOrEmpty(Environment.GetEnvironmentVariable("DISPLAY")) && string.IsNullOrEmpty(Environment.GetEnvironmentVariable("WAYLAND_DISPLAY"))) {
				FireLog(1, "No browser on this machine: open the authorization URL by hand.", "Info");
				return;
			}
			try {
				Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
			} catch (Exception ex) {
				FireLog(1, "No browser could be started (" + ex.Message + "): open the authorization URL by hand.", "Info");
			}
		}

		protected internal override void TransmitData(string url, int method, byte[] data, int length, bool readResponse) {
			if (length < 0) length = data.Length;
			try {
				SetRequestUrl(url);
				SetRequestBody(data, 0, length);
				PerformRequest(method, readResponse);
			} finally {
				ClearSession();
			}
		}

		/// <summary>An OAuth error body: "error: error_description", with the HTTP status as the code.</summary>
		protected internal override void HandleErrorBody(TextBuffer body) {
			int status = int.TryParse(Config("StatusCode"), out int s) ? s : ErrorGeneral;
			string message;
			try {
				DeliverResponse(body);
				TextBuffer v = new TextBuffer();
				lastError = TryGetText("/json/error", v) ? v.Value() : "";
				message = lastError + (TryGetText("/json/error_description", v) ? ": " + v.Value() : "");
			} catch (Exception) {
				message = body.Value();
			}
			throw new EngineException(status, message.Length > 0 ? message : GetStatusLine());
		}
	}
}
