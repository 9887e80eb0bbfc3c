using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Threading;

namespace App.Crypto {
	/// <summary>What the engine knows about one direction of the last transfer (0 upload, 1 download).</summary>
	internal class TransferDirectionInfo {
		public long ContentLength = -1;
	}

	/// <summary>
	/// The engines' HTTP client, over System.Net.Http. A request is built from the URL, the method
	/// (1 GET, 2 POST, 3 HEAD, 5 PUT, 6 DELETE, or the custom method), Authorization, the content
	/// type, the other headers ("Name: value" lines) and a body from bytes, a file or a stream. The
	/// response body goes to the output file or stream when one is set and the status is 2xx, else
	/// to memory. A status of 300 or more throws an EngineException with the status code.
	/// </summary>
	internal abstract class CoreTransfer {
		public const string LineBreak = "\r\n";
		public const string HeaderLineEnd = "\r\n";
		public const int InterruptedErrorCode = 101;
		public const int TimeoutErrorCode = 201;
		public const int ErrorNoInput = 604;
		public const int ErrorInvalidState = 613;
		public const int MaxPageSize = 1000;
		public const int MaxSearchResultsLimit = 1000;
		protected internal static readonly string[] DefaultSettings = { "TransferredRequest=off" };

		protected internal object Owner;
		protected internal object Context;
		private IAsyncComponent events;

		private string requestUrl = "", customMethod = "", contentType = "", authorization = "", otherHeaders = "", localHost = "", userAgent = "";
		private int timeout = 60, transferFlags, transferMode, logLevel = 1, connectionTimeout;
		private bool closeStreamAfterTransfer = true, appendMode, alwaysFireStartTransfer, transferredRequest, discardData, idle = true;
		private long resumePosition, bytesTransferred;
		private string inputFile = "", outputFile = "", requestBodyFile = "";
		private SharedCore.StreamAdapter inputStream, outputStream;
		private FirewallSettings firewall;
		private ProxyCredential proxy;
		private CertificateData sslCert, sslAcceptServerCert, sslServerCert;
		private string charset = "utf-8";
		private CancellationTokenSource cancel;
		private bool interruptCalled;
		private EngineException eventError;
		private HttpClient client;
		private bool clientDirty = true;

		/// <summary>The body of the next request.</summary>
		protected internal ByteBuffer AgentInfo = new ByteBuffer();
		/// <summary>The request line and headers of the last request, as sent.</summary>
		protected internal byte[] RequestBytes;
		protected internal TransferDirectionInfo[] TransferInfo = { new TransferDirectionInfo(), new TransferDirectionInfo() };

		private string statusLine = "";
		private int statusCode;
		private string responseHeaders = "";
		private SharedCore.ObjectList responseHeaderList = new SharedCore.ObjectList();
		private byte[] responseBody = new byte[0];
		private string responseContentType = "";
		private bool responseChunked;

		public CoreTransfer(object owner, object context) {
			Owner = owner;
			Context = context;
			events = owner as IAsyncComponent;
		}

		// ---- text helpers the engines use ----
		public static int SafeLength(string s) { return s == null ? 0 : s.Length; }
		public static int LengthOf(string s) { return SafeLength(s); }
		public static int TextLength(string s) { return SafeLength(s); }
		public static int CompareText(string a, string b) { return string.Compare(a ?? "", b ?? "", StringComparison.OrdinalIgnoreCase); }
		public static int CompareIgnoreCase(string a, string b) { return CompareText(a, b); }
		public static int CompareStrings(string a, string b) { return string.CompareOrdinal(a ?? "", b ?? ""); }
		/// <summary>Compares the first count characters, ignoring case.</summary>
		public static int ComparePrefix(string a, string b, int count) { return string.Compare(a ?? "", 0, b ?? "", 0, count, StringComparison.OrdinalIgnoreCase); }
		/// <summary>Paths compare without case and without a trailing slash.</summary>
		public static int ComparePath(string a, string b) { return CompareText((a ?? "").TrimEnd('/'), (b ?? "").TrimEnd('/')); }

		// ---- settings ----
		public string Config(string configurationString) {
			return ReadConfiguration(new ArgumentReader(configurationString));
		}

		protected internal void ApplyDefaults(string[] settings) {
			foreach (string s in settings) Config(s);
		}

		protected internal virtual string ReadConfiguration(ArgumentReader r) {
			if (r.Is("AlwaysFireStartTransfer")) {
				if (r.IsQuery()) return alwaysFireStartTransfer ? "True" : "False";
				alwaysFireStartTransfer = r.GetBool();
			} else if (r.Is("TransferredRequest")) {
				if (r.IsQuery()) return transferredRequest ? "on" : "off";
				transferredRequest = r.GetBool();
			} else if (r.Is("LogLevel")) {
				if (r.IsQuery()) return logLevel + "";
				logLevel = r.GetInt();
			} else if (r.Is("UserAgent")) {
				if (r.IsQuery()) return userAgent;
				userAgent = r.GetString();
			} else if (r.Is("ConnectionTimeout")) {
				if (r.IsQuery()) return connectionTimeout + "";
				connectionTimeout = r.GetInt();
				clientDirty = true;
			} else if (r.Is("StatusLine")) {
				if (r.IsQuery()) return statusLine;
			} else if (r.Is("StatusCode")) {
				if (r.IsQuery()) return statusCode + "";
			} else if (r.Is("TransferredData")) {
				if (r.IsQuery()) return ByteArrayHelper.ToText(responseBody);
			} else if (r.Is("TransferredHeaders")) {
				if (r.IsQuery()) return responseHeaders;
			} else if (r.Is("Charset") || r.Is("CodePage")) {
				if (r.IsQuery()) return charset;
				charset = r.GetString();
			}
			return "";
		}

		public bool IsTransferredRequestOn() { return transferredRequest; }
		public string GetCharset() { return charset; }
		public object GetSyncRoot() { return Context; }
		public void SetSyncRoot(object value) { Context = value; }
		public bool GetIdle() { return idle; }
		public bool IsIdle() { return idle; }
		public string GetLocalHost() { return localHost; }
		public void SetLocalHost(string value) { localHost = value ?? ""; clientDirty = true; }
		public int GetTimeout() { return timeout; }
		public void SetTimeout(int value) { timeout = value; }
		public string GetAuthorization() { return authorization; }
		public void SetAuthorization(string value) { authorization = value ?? ""; }
		public string GetContentType() { return contentType; }
		public void SetContentType(string value) { contentType = value ?? ""; }
		public string GetRequestContentType() { return GetContentType(); }
		public void SetRequestContentType(string value) { SetContentType(value); }
		public string GetOtherHeaders() { return otherHeaders; }
		public void SetOtherHeaders(string value) { otherHeaders = value ?? ""; }
		public int GetTransferFlags() { return transferFlags; }
		public void SetTransferFlags(int value) { transferFlags = value; }
		public int GetTransferMode() { return transferMode; }
		public void SetTransferMode(int value) { transferMode = value; }
		/// <summary>2 when the last response came without a length (chunked), else 1.</summary>
		public int GetConnectionMode() { return responseChunked ? 2 : 1; }
		public bool GetCloseStreamAfterTransfer() { return closeStreamAfterTransfer; }
		public void SetCloseStreamAfterTransfer(bool value) { closeStreamAfterTransfer = value; }
		protected internal bool ShouldCloseStream() { return closeStreamAfterTransfer; }
		public FirewallSettings GetFirewall() { return firewall; }
		public void SetFirewall(FirewallSettings value) { firewall = value; clientDirty = true; }
		public ProxyCredential GetProxy() { return proxy; }
		public void SetProxy(ProxyCredential value) { proxy = value; clientDirty = true; }
		public CertificateData GetSSLCert() { return sslCert; }
		public void SetSSLCert(CertificateData value) { sslCert = value; clientDirty = true; }
		public CertificateData GetSSLAcceptServerCert() { return sslAcceptServerCert; }
		public void SetSSLAcceptServerCert(CertificateData value) { sslAcceptServerCert = value; }
		public CertificateData GetSSLServerCert() { return sslServerCert; }

		// ---- request ----
		public void SetRequestUrl(string url) { requestUrl = url ?? ""; }
		public void SetCustomMethod(string method) { customMethod = method ?? ""; }
		public void SetRequestBody(byte[] data, int offset, int length) {
			AgentInfo.Assign(ByteArrayHelper.CopyRange(data ?? new byte[0], offset, length), length);
			requestBodyFile = "";
		}
		public void SetRequestBodyFile(string path) { requestBodyFile = path ?? ""; }
		public void SetInputFile(string path) { inputFile = path ?? ""; if (inputFile.Length > 0) inputStream = null; }
		public void SetInputStream(SharedCore.StreamAdapter stream) { inputStream = stream; if (stream != null) inputFile = ""; }
		public void SetOutputFile(string path) { outputFile = path ?? ""; if (outputFile.Length > 0) outputStream = null; }
		public void SetOutputStream(SharedCore.StreamAdapter stream) { outputStream = stream; if (stream != null) outputFile = ""; }
		public SharedCore.StreamAdapter GetOutputStream() { return outputStream; }
		public void SetAppendMode(bool value) { appendMode = value; }
		/// <summary>The byte from which a download resumes: asked for with a Range header.</summary>
		public void SetResumePosition(long position) { resumePosition = position; }

		// ---- response ----
		public string GetStatusLine() { return statusLine; }
		public string GetResponseHeaders() { return responseHeaders; }
		public SharedCore.ObjectList GetResponseHeaderList() { return responseHeaderList; }
		public SharedCore.ObjectList GetParsedHeaders() { return responseHeaderList; }
		public byte[] GetResponseBody() { return responseBody; }
		public string GetResponseContentType() { return responseContentType; }
		public long GetBytesTransferred() { return bytesTransferred; }
		/// <summary>The data of the current response is only told through the Transfer event, not kept.</summary>
		protected internal void DiscardTransferData() { discardData = true; }

		// ---- events ----
		public virtual void EndTransfer(int direction) { }
		public virtual void OnError(int code, string description) { }
		public virtual void OnHeader(string field, string value) { }
		public virtual void OnLog(int logLevel, string message, string logType) { }
		public virtual void OnStartTransfer(int direction) { }
		public virtual void OnTransfer(int direction, long bytesTransferred, int percentDone, byte[] text) { }

		public void FireEndTransfer(int direction) { EndTransfer(direction); CheckEventError(); }
		public void FireError(int errorCode, string description) { OnError(errorCode, description); }
		public void FireHeader(string field, string value) { OnHeader(field, value); CheckEventError(); }
		public void FireLog(int level, string message, string logType) { if (level <= logLevel) OnLog(level, message, logType); CheckEventError(); }
		public void FireProgress(int direction, long transferred, long total, int percent) { if (events != null && events != this) events.FireProgress(direction, transferred, total, percent); CheckEventError(); }
		public void FireSSLServerAuthentication(byte[] certEncoded, string certSubject, string certIssuer, string status, bool[] accept) { if (events != null && events != this) events.FireSSLServerAuthentication(certEncoded, certSubject, certIssuer, status, accept); }
		public void FireSSLStatus(string message) { if (events != null && events != this) events.FireSSLStatus(message); }
		public void FireStartTransfer(int direction) { OnStartTransfer(direction); CheckEventError(); }
		public void FireTransfer(int direction, long transferred, int percent, byte[] text) { OnTransfer(direction, transferred, percent, text); CheckEventError(); }

		/// <summary>An error in a user's event handler: the running request stops with it.</summary>
		public void RaiseEventError(EngineException error) { eventError = error; }
		private void CheckEventError() {
			EngineException e = eventError;
			if (e != null) { eventError = null; throw e; }
		}

		public virtual void Interrupt() {
			CancellationTokenSource c = cancel;
			if (c != null) { interruptCalled = true; c.Cancel(); }
		}

		public virtual void Reset() {
			requestUrl = customMethod = contentType = authorization = otherHeaders = "";
			inputFile = outputFile = requestBodyFile = "";
			inputStream = outputStream = null;
			appendMode = false;
			resumePosition = 0;
			AgentInfo.Clear();
			ClearResponse();
		}

		public void Dispose() {
			if (client != null) client.Dispose();
			client = null;
		}

		private void ClearResponse() {
			statusLine = responseHeaders = responseContentType = "";
			statusCode = 0;
			responseHeaderList.Clear();
			responseBody = new byte[0];
			responseChunked = false;
			TransferInfo[0].ContentLength = TransferInfo[1].ContentLength = -1;
		}

		private HttpClient GetClient() {
			if (client != null && !clientDirty) return client;
			if (client != null) client.Dispose();
			SocketsHttpHandler h = new SocketsHttpHandler();
			h.AllowAutoRedirect = true;
			h.AutomaticDecompression = DecompressionMethods.All;
			if (connectionTimeout > 0) h.ConnectTimeout = TimeSpan.FromSeconds(connectionTimeout);
			IWebProxy webProxy = null;
			if (firewall != null && firewall.GetHost().Length > 0) {
				// 1 tunnel (HTTP CONNECT), 2 SOCKS4, 3 SOCKS5, 10 SOCKS4A.
				string scheme = firewall.GetFirewallType() == 2 ? "socks4" : firewall.GetFirewallType() == 10 ? "socks4a" : firewall.GetFirewallType() == 3 ? "socks5" : "http";
				WebProxy wp = new WebProxy(new Uri(scheme + "://" + firewall.GetHost() + ":" + firewall.GetPort()));
				if (firewall.GetUser().Length > 0) wp.Credentials = new NetworkCredential(firewall.GetUser(), firewall.GetPassword());
				webProxy = wp;
			} else if (proxy != null && proxy.GetHost().Length > 0) {
				WebProxy wp = new WebProxy(proxy.GetHost(), proxy.GetPort());
				if (proxy.GetUserName().Length > 0) wp.Credentials = new NetworkCredential(proxy.GetUserName(), proxy.GetPassword());
				webProxy = wp;
			} else if ((firewall != null && firewall.GetAutoDetect()) || (proxy != null && proxy.UsesAutoDetect())) {
				webProxy = HttpClient.DefaultProxy;
			}
			h.UseProxy = webProxy != null;
			if (webProxy != null) h.Proxy = webProxy;
			if (localHost.Length > 0) {
				IPAddress local = IPAddress.Parse(localHost);
				h.ConnectCallback = async (ctx, ct) => {
					System.Net.Sockets.Socket s = new System.Net.Sockets.Socket(local.AddressFamily, System.Net.Sockets.SocketType.Stream, System.Net.Sockets.ProtocolType.Tcp);
					try {
						s.Bind(new IPEndPoint(local, 0));
						await s.ConnectAsync(ctx.DnsEndPoint, ct);
						return new System.Net.Sockets.NetworkStream(s, true);
					} catch { s.Dispose(); throw; }
				};
			}
			h.SslOptions.RemoteCertificateValidationCallback = ValidateServerCertificate;
			if (sslCert != null && sslCert.GetCertificate() != null) {
				h.SslOptions.ClientCertificates = new X509CertificateCollection { sslCert.GetCertificate() };
			}
			client = new HttpClient(h);
			client.Timeout = Timeout.InfiniteTimeSpan;
			clientDirty = false;
			return client;
		}

		/// <summary>
		/// The server certificate is accepted when the platform trusts it or it is the one set in
		/// SSLAcceptServerCert; the SSLServerAuthentication event sees the verdict and may change it.
		/// </summary>
		private bool ValidateServerCertificate(object sender, X509Certificate cert, X509Chain chain, SslPolicyErrors errors) {
			if (cert == null) return false;
			X509Certificate2 c2 = new X509Certificate2(cert);
			sslServerCert = new CertificateData(c2);
			bool[] accept = { errors == SslPolicyErrors.None };
			if (!accept[0] && sslAcceptServerCert != null && sslAcceptServerCert.GetCertificate() != null) {
				accept[0] = string.Equals(sslAcceptServerCert.GetCertificate().Thumbprint, c2.Thumbprint, StringComparison.OrdinalIgnoreCase);
			}
			string status = errors == SslPolicyErrors.None ? "OK" : errors.ToString();
			FireSSLStatus("Server certificate: " + c2.Subject + " (" + status + ")");
			FireSSLServerAuthentication(c2.RawData, c2.Subject, c2.Issuer, status, accept);
			return accept[0];
		}

		private static HttpMethod MethodOf(int method) {
			switch (method) {
				case 1: return HttpMethod.Get;
				case 2: return HttpMethod.Post;
				case 3: return HttpMethod.Head;
				case 5: return HttpMethod.Put;
				case 6: return HttpMethod.Delete;
				default: throw new EngineException(202, "Invalid HTTP action.");
			}
		}

		/// <summary>Sends the request built so far and reads the response.</summary>
		public void SendRequest(int method) {
			HttpMethod m = customMethod.Length > 0 ? new HttpMethod(customMethod.ToUpperInvariant()) : MethodOf(method);
			if (requestUrl.Length == 0) throw new EngineException(ErrorNoInput, "No URL specified.");
			ClearResponse();
			discardData = false;
			bytesTransferred = 0;
			idle = false;
			interruptCalled = false;
			cancel = new CancellationTokenSource();
			if (timeout > 0) cancel.CancelAfter(TimeSpan.FromSeconds(timeout));
			Stream body = null;
			try {
				HttpRequestMessage req = new HttpRequestMessage(m, requestUrl);
				if (authorization.Length > 0) req.Headers.TryAddWithoutValidation("Authorization", authorization);
				if (userAgent.Length > 0) req.Headers.TryAddWithoutValidation("User-Agent", userAgent);
				if (resumePosition > 0 && (outputFile.Length > 0 || outputStream != null)) req.Headers.TryAddWithoutValidation("Range", "bytes=" + resumePosition + "-");
				long length = -1;
				if (inputStream != null) { body = inputStream.BaseStream; length = body.CanSeek ? body.Length - body.Position : -1; }
				else if (inputFile.Length > 0) body = OpenRead(inputFile);
				else if (requestBodyFile.Length > 0) body = OpenRead(requestBodyFile);
				else if (AgentInfo.Length() > 0 || method == 2 || method == 5 || customMethod.Length > 0) body = new MemoryStream(AgentInfo.ToArray());
				if (body != null && length < 0 && body.CanSeek) length = body.Length - body.Position;
				TransferInfo[0].ContentLength = length;
				if (body != null) {
					req.Content = new ProgressContent(this, body, length);
					if (contentType.Length > 0) req.Content.Headers.TryAddWithoutValidation("Content-Type", contentType);
				}
				foreach (string line in otherHeaders.Split('\n')) {
					int colon = line.IndexOf(':');
					if (colon <= 0) continue;
					string name = line.Substring(0, colon).Trim(), value = line.Substring(colon + 1).Trim();
					if (!req.Headers.TryAddWithoutValidation(name, value) && req.Content != null) {
						req.Content.Headers.Remove(name);
						req.Content.Headers.TryAddWithoutValidation(name, value);
					}
				}
				RequestBytes = System.Text.Encoding.UTF8.GetBytes(m.Method + " " + requestUrl + " HTTP/1.1" + LineBreak + req.Headers.ToString().Replace("\n", LineBreak) + (req.Content != null ? req.Content.Headers.ToString().Replace("\n", LineBreak) : "") + LineBreak);
				FireLog(2, m.Method + " " + requestUrl, "Info");

				HttpResponseMessage resp;
				try {
					resp = GetClient().SendAsync(req, HttpCompletionOption.ResponseHeadersRead, cancel.Token).GetAwaiter().GetResult();
				} catch (OperationCanceledException) {
					throw Cancelled();
				} catch (HttpRequestException ex) {
					if (eventError != null) CheckEventError();
					throw new EngineException(ex, 151, EngineException.GetMessage(ex.InnerException ?? ex));
				}
				using (resp) {
					ReadResponse(resp, m);
				}
			} finally {
				if (body != null && (inputStream == null || closeStreamAfterTransfer)) body.Dispose();
				cancel.Dispose();
				cancel = null;
				idle = true;
			}
		}

		private EngineException Cancelled() {
			if (eventError != null) { EngineException e = eventError; eventError = null; return e; }
			if (cancel != null && cancel.IsCancellationRequested && timeout > 0 && !interruptCalled) return new EngineException(TimeoutErrorCode, "Timeout: the request did not complete in " + timeout + " seconds.");
			return new EngineException(InterruptedErrorCode, "Interrupted.");
		}

		private static Stream OpenRead(string path) {
			try {
				return new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read);
			} catch (IOException ex) {
				throw new EngineException(611, "Cannot open file \"" + path + "\" for reading: " + ex.Message);
			} catch (UnauthorizedAccessException ex) {
				throw new EngineException(611, "Cannot open file \"" + path + "\" for reading: " + ex.Message);
			}
		}

		private void ReadResponse(HttpResponseMessage resp, HttpMethod m) {
			statusCode = (int) resp.StatusCode;
			statusLine = "HTTP/" + resp.Version + " " + statusCode + " " + resp.ReasonPhrase;
			FireLog(1, statusLine, "Info");
			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			foreach (var h in resp.Headers) AddHeader(sb, h.Key, h.Value);
			foreach (var h in resp.Content.Headers) AddHeader(sb, h.Key, h.Value);
			responseHeaders = sb.ToString();
			responseContentType = resp.Content.Headers.ContentType != null ? resp.Content.Headers.ContentType.ToString() : "";
			long? len = resp.Content.Headers.ContentLength;
			responseChunked = !len.HasValue;
			TransferInfo[1].ContentLength = len.HasValue ? len.Value : -1;
			bool ok = statusCode >= 200 && statusCode < 300;

			Stream target = null;
			bool ownTarget = false;
			if (ok && m != HttpMethod.Head) {
				if (outputStream != null) target = outputStream.BaseStream;
				else if (outputFile.Length > 0) {
					try {
						target = new FileStream(outputFile, appendMode ? FileMode.Append : FileMode.Create, FileAccess.Write, FileShare.Read);
					} catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException) {
						throw new EngineException(611, "Cannot open file \"" + outputFile + "\" for writing: " + ex.Message);
					}
					ownTarget = true;
				}
			}
			MemoryStream memory = new MemoryStream();
			try {
				if (m != HttpMethod.Head) {
					bytesTransferred = 0;
					bool started = false;
					Stream src;
					try {
						src = resp.Content.ReadAsStream(cancel.Token);
					} catch (OperationCanceledException) { throw Cancelled(); }
					byte[] buf = new byte[65536];
					while (true) {
						int n;
						try {
							n = src.ReadAsync(buf, 0, buf.Length, cancel.Token).GetAwaiter().GetResult();
						} catch (OperationCanceledException) { throw Cancelled(); }
						catch (IOException ex) { throw new EngineException(ex, 151, EngineException.GetMessage(ex)); }
						if (!started && (n > 0 || alwaysFireStartTransfer)) { started = true; FireStartTransfer(1); }
						if (n <= 0) break;
						bytesTransferred += n;
						byte[] chunk = new byte[n];
						Array.Copy(buf, chunk, n);
						if (target != null) target.Write(buf, 0, n);
						FireTransfer(1, bytesTransferred, PercentOf(bytesTransferred, TransferInfo[1].ContentLength), chunk);
						if (target == null && !discardData) memory.Write(buf, 0, n);
					}
					if (started) FireEndTransfer(1);
				}
			} finally {
				if (ownTarget) target.Dispose();
				else if (target != null) {
					target.Flush();
					if (closeStreamAfterTransfer) outputStream.Close();
				}
			}
			responseBody = memory.ToArray();
			if (!ok) {
				string text = statusLine.Substring(statusLine.IndexOf(' ') + 1);
				FireError(statusCode, "HTTP protocol error. " + text);
				throw new EngineException(statusCode, "HTTP protocol error. " + text);
			}
		}

		private void AddHeader(System.Text.StringBuilder sb, string name, System.Collections.Generic.IEnumerable<string> values) {
			foreach (string v in values) {
				responseHeaderList.Add(new NamedHeader(name, v));
				sb.Append(name).Append(": ").Append(v).Append(LineBreak);
				FireHeader(name, v);
			}
		}

		private static int PercentOf(long done, long total) {
			return total > 0 ? (int) (done * 100 / total) : -1;
		}

		/// <summary>A request body that tells the upload through the StartTransfer/Transfer/EndTransfer events.</summary>
		private class ProgressContent : HttpContent {
			private CoreTransfer owner;
			private Stream source;
			private long length;
			public ProgressContent(CoreTransfer owner, Stream source, long length) { this.owner = owner; this.source = source; this.length = length; }
			protected override async System.Threading.Tasks.Task SerializeToStreamAsync(Stream stream, TransportContext context) {
				owner.FireStartTransfer(0);
				byte[] buf = new byte[65536];
				long sent = 0;
				int n;
				while ((n = await source.ReadAsync(buf, 0, buf.Length)) > 0) {
					await stream.WriteAsync(buf, 0, n);
					sent += n;
					owner.bytesTransferred = sent;
					byte[] chunk = new byte[n];
					Array.Copy(buf, chunk, n);
					owner.FireTransfer(0, sent, PercentOf(sent, length), chunk);
				}
				owner.FireEndTransfer(0);
			}
			protected override bool TryComputeLength(out long len) { len = length; return length >= 0; }
		}
	}
}
