// Stand-in for the IPWorks WebDAV component (nsoftware.IPWorks.Webdav, its event args, enums, DAVProperty and
// IPWorksWebdavException), called members only, handing on to System.Net.Http: PROPFIND, PROPPATCH, MKCOL,
// MOVE, LOCK, UNLOCK, PUT, GET and DELETE. A PROPFIND reply raises OnResourceProperties once per resource,
// with Properties holding that resource's properties; a failed request throws IPWorksWebdavException after
// StatusLine and ParsedHeaders are set from the reply.
using System.Net;
using System.Net.Http.Headers;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Xml;

namespace nsoftware.IPWorks
{
    public enum WebdavAuthSchemes
    {
        authBasic,
        authDigest,
        authNone,
        authNegotiate,
    }

    public enum WebdavDepths
    {
        dpUnspecified,
        dp0,
        dp1,
        dpInfinity,
    }

    public enum WebdavFollowRedirects
    {
        frNever,
        frAlways,
    }

    public enum DAVPropertyOperations
    {
        opNone,
        opSet,
    }

    public class DAVProperty
    {
        public DAVProperty(string name)
        {
            Name = name;
        }

        public string Name { get; set; }
        public string Namespace { get; set; } = "DAV:";
        public string Value { get; set; } = string.Empty;

        /// <summary>The status line the server gave this property, e.g. "HTTP/1.1 200 OK".</summary>
        public string Status { get; set; } = string.Empty;

        public DAVPropertyOperations Operation { get; set; }
    }

    /// <summary>Code is the HTTP status of a failed request, 0 for other failures.</summary>
    public class IPWorksWebdavException : Exception
    {
        public IPWorksWebdavException(int code, string message) : base(message)
        {
            Code = code;
        }

        public int Code { get; }
    }

    /// <summary>The cookies the server set, sent back with later requests.</summary>
    public class HTTPCookieList
    {
        internal CookieContainer Container { get; private set; } = new CookieContainer();

        public void Clear()
        {
            Container = new CookieContainer();
        }
    }

    public class WebdavErrorEventArgs : EventArgs
    {
        public int ErrorCode { get; internal set; }
        public string Description { get; internal set; }
    }

    public class WebdavLogEventArgs : EventArgs
    {
        public int LogLevel { get; internal set; }
        public string LogType { get; internal set; }
        public string Message { get; internal set; }
    }

    public class WebdavResourcePropertiesEventArgs : EventArgs
    {
        /// <summary>The resource's URL, its href resolved against the request URL.</summary>
        public string ResourceURI { get; internal set; }

        /// <summary>The resource's propstat elements, as XML.</summary>
        public string ResourceProperties { get; internal set; }
    }

    public class WebdavSSLServerAuthenticationEventArgs : EventArgs
    {
        /// <summary>The server certificate, base64 of its DER encoding.</summary>
        public string CertEncoded { get; internal set; }

        public string CertSubject { get; internal set; }
        public string CertIssuer { get; internal set; }

        /// <summary>"OK", or what the platform check found wrong.</summary>
        public string Status { get; internal set; }

        /// <summary>Preset to the platform check's result; the connection goes on only if true.</summary>
        public bool Accept { get; set; }
    }

    public class WebdavTransferEventArgs : EventArgs
    {
        public long BytesTransferred { get; internal set; }
        public int PercentDone { get; internal set; }
    }

    public class Webdav
    {
        public delegate void OnErrorHandler(object sender, WebdavErrorEventArgs e);
        public delegate void OnLogHandler(object sender, WebdavLogEventArgs e);
        public delegate void OnResourcePropertiesHandler(object sender, WebdavResourcePropertiesEventArgs e);
        public delegate void OnSSLServerAuthenticationHandler(object sender, WebdavSSLServerAuthenticationEventArgs e);
        public delegate void OnTransferHandler(object sender, WebdavTransferEventArgs e);

        public event OnErrorHandler OnError;
        public event OnLogHandler OnLog;
        public event OnResourcePropertiesHandler OnResourceProperties;
        public event OnSSLServerAuthenticationHandler OnSSLServerAuthentication;
        public event OnTransferHandler OnTransfer;

        private readonly Dictionary<string, string> config = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            ["UserAgent"] = "IPWorks WebDAV Component",
            ["EncodeURL"] = "false",
            ["MaxHTTPCookies"] = "300",
            ["LogLevel"] = "1",
        };
        private HttpClient http;
        private string httpKey;
        private Stream downloadStream;
        private Stream uploadStream;

        public string RuntimeLicense { get; set; } = string.Empty;
        public string User { get; set; } = string.Empty;
        public string Password { get; set; } = string.Empty;
        public WebdavAuthSchemes AuthScheme { get; set; } = WebdavAuthSchemes.authBasic;
        public Firewall Firewall { get; set; }
        public Proxy Proxy { get; } = new Proxy();
        public HTTPCookieList Cookies { get; } = new HTTPCookieList();
        public WebdavDepths Depth { get; set; }
        public WebdavFollowRedirects FollowRedirects { get; set; }
        public Certificate SSLCert { get; set; }

        /// <summary>A server certificate accepted without further checks.</summary>
        public Certificate SSLAcceptServerCert { get; set; }

        /// <summary>Extra request headers, as "Name: value" lines separated by CRLF.</summary>
        public string OtherHeaders { get; set; } = string.Empty;

        public List<Header> ParsedHeaders { get; } = new List<Header>();
        public string StatusLine { get; private set; } = string.Empty;

        /// <summary>Before a PROPFIND or PROPPATCH: the properties asked for or set; after: those the server returned.</summary>
        public List<DAVProperty> Properties { get; } = new List<DAVProperty>();

        public string LockOwner { get; set; } = string.Empty;
        public string LockScope { get; set; } = string.Empty;
        public string LockType { get; set; } = string.Empty;

        /// <summary>Seconds; 0 or less leaves it to the server.</summary>
        public int LockTimeout { get; set; }

        /// <summary>The lock token sent with the next LOCK (as If) or UNLOCK; LockResource sets it to the token granted.</summary>
        public string LockTokens { get; set; } = string.Empty;

        /// <summary>Reads a setting ("Name"), or sets one ("Name=Value") and returns an empty string.</summary>
        public string Config(string setting)
        {
            int eq = setting.IndexOf('=');
            if (eq < 0)
            {
                if (setting.Equals("BuildInfo", StringComparison.OrdinalIgnoreCase))
                    return "WebDAV stand-in over System.Net.Http " + Environment.Version;
                return config.TryGetValue(setting, out string value) ? value : string.Empty;
            }
            config[setting.Substring(0, eq).Trim()] = setting.Substring(eq + 1).Trim();
            return string.Empty;
        }

        private bool ConfigFlag(string name)
        {
            string value = Config(name);
            return value == "1" || value.Equals("true", StringComparison.OrdinalIgnoreCase);
        }

        public void SetDownloadStream(Stream stream)
        {
            downloadStream = stream;
        }

        public void SetUploadStream(Stream stream)
        {
            uploadStream = stream;
        }

        public void FindProperties(string url)
        {
            var body = new StringBuilder("<?xml version=\"1.0\" encoding=\"utf-8\"?><D:propfind xmlns:D=\"DAV:\">");
            if (Properties.Count == 0)
                body.Append("<D:allprop/>");
            else
                body.Append("<D:prop>").Append(string.Concat(Properties.Select(p => PropertyXml(p, false)))).Append("</D:prop>");
            body.Append("</D:propfind>");
            using HttpResponseMessage response = Send("PROPFIND", url, XmlContent(body.ToString()), true);
            XmlDocument reply = ReadXml(response);
            if (reply == null)
                return;
            foreach (XmlElement resource in reply.GetElementsByTagName("response", "DAV:"))
            {
                Properties.Clear();
                foreach (XmlElement propstat in resource.GetElementsByTagName("propstat", "DAV:"))
                {
                    string status = propstat.GetElementsByTagName("status", "DAV:").Item(0)?.InnerText.Trim() ?? string.Empty;
                    foreach (XmlElement prop in propstat.GetElementsByTagName("prop", "DAV:"))
                        foreach (XmlElement item in prop.ChildNodes.OfType<XmlElement>())
                            Properties.Add(new DAVProperty(item.LocalName)
                            {
                                Namespace = item.NamespaceURI,
                                Value = item.HasChildNodes && item.ChildNodes.OfType<XmlElement>().Any() ? item.InnerXml : item.InnerText,
                                Status = status,
                            });
                }
                string href = resource.GetElementsByTagName("href", "DAV:").Item(0)?.InnerText.Trim() ?? string.Empty;
                OnResourceProperties?.Invoke(this, new WebdavResourcePropertiesEventArgs
                {
                    ResourceURI = new Uri(response.RequestMessage.RequestUri, href).AbsoluteUri,
                    ResourceProperties = string.Concat(resource.GetElementsByTagName("propstat", "DAV:").OfType<XmlElement>().Select(e => e.OuterXml)),
                });
            }
        }

        /// <summary>The value of a property of the last resource found; throws if the server did not return it.</summary>
        public string GetProperty(string name)
        {
            DAVProperty property = Properties.FirstOrDefault(p => p.Name == name && IsOk(p.Status))
                ?? Properties.FirstOrDefault(p => p.Name.Equals(name, StringComparison.OrdinalIgnoreCase) && IsOk(p.Status));
            if (property == null)
                throw new IPWorksWebdavException(0, $"Property '{name}' not found.");
            return property.Value;
        }

        private static bool IsOk(string status)
        {
            return status.Split(' ').Skip(1).FirstOrDefault()?.StartsWith('2') == true;
        }

        /// <summary>PROPPATCH: sets the properties marked opSet; Properties then carry the status of each, and each refused one raises OnError.</summary>
        public void PatchProperties(string url)
        {
            string set = string.Concat(Properties.Where(p => p.Operation == DAVPropertyOperations.opSet).Select(p => PropertyXml(p, true)));
            string body = "<?xml version=\"1.0\" encoding=\"utf-8\"?><D:propertyupdate xmlns:D=\"DAV:\"><D:set><D:prop>" + set + "</D:prop></D:set></D:propertyupdate>";
            using HttpResponseMessage response = Send("PROPPATCH", url, XmlContent(body), false);
            XmlDocument reply = ReadXml(response);
            if (reply == null)
                return;
            foreach (XmlElement propstat in reply.GetElementsByTagName("propstat", "DAV:"))
            {
                string status = propstat.GetElementsByTagName("status", "DAV:").Item(0)?.InnerText.Trim() ?? string.Empty;
                foreach (XmlElement prop in propstat.GetElementsByTagName("prop", "DAV:"))
                    foreach (XmlElement item in prop.ChildNodes.OfType<XmlElement>())
                        foreach (DAVProperty p in Properties.Where(p => p.Name == item.LocalName))
                            p.Status = status;
                if (!IsOk(status))
                    OnError?.Invoke(this, new WebdavErrorEventArgs { ErrorCode = int.TryParse(status.Split(' ').Skip(1).FirstOrDefault(), out int code) ? code : 0, Description = $"{status}: " + string.Join(", ", propstat.GetElementsByTagName("prop", "DAV:").OfType<XmlElement>().SelectMany(e => e.ChildNodes.OfType<XmlElement>()).Select(e => e.LocalName)) });
            }
        }

        private static string PropertyXml(DAVProperty property, bool withValue)
        {
            string prefix = property.Namespace == "DAV:" ? "D:" : "P:";
            string ns = property.Namespace == "DAV:" ? string.Empty : $" xmlns:P=\"{SecurityElementEscape(property.Namespace)}\"";
            string value = withValue ? SecurityElementEscape(property.Value) : string.Empty;
            return $"<{prefix}{property.Name}{ns}>{value}</{prefix}{property.Name}>";
        }

        private static string SecurityElementEscape(string text)
        {
            return System.Security.SecurityElement.Escape(text ?? string.Empty);
        }

        public void GetResource(string url)
        {
            using HttpResponseMessage response = Send("GET", url, null, false);
            using Stream body = response.Content.ReadAsStream();
            Copy(body, downloadStream ?? Stream.Null, response.Content.Headers.ContentLength ?? -1);
        }

        public void PutResource(string url)
        {
            using HttpResponseMessage response = Send("PUT", url, new UploadContent(this, uploadStream ?? Stream.Null), false);
        }

        public void DeleteResource(string url)
        {
            using HttpResponseMessage response = Send("DELETE", url, null, false);
        }

        /// <summary>MOVE, with Depth and the Overwrite header (if any) from OtherHeaders.</summary>
        public void MoveResource(string sourceUrl, string destinationUrl)
        {
            using HttpResponseMessage response = Send("MOVE", sourceUrl, null, Depth == WebdavDepths.dp0 || Depth == WebdavDepths.dpInfinity,
                request => request.Headers.TryAddWithoutValidation("Destination", MakeUri(destinationUrl).AbsoluteUri));
        }

        public void MakeDirectory(string url)
        {
            using HttpResponseMessage response = Send("MKCOL", url, null, false);
        }

        /// <summary>LOCK with LockScope, LockType, LockOwner and LockTimeout; a LockTokens value goes in an If header.
        /// The granted token (without angle brackets), owner and timeout are read back.</summary>
        public void LockResource(string url)
        {
            string owner = string.IsNullOrEmpty(LockOwner) ? string.Empty : $"<D:owner>{SecurityElementEscape(LockOwner)}</D:owner>";
            string body = "<?xml version=\"1.0\" encoding=\"utf-8\"?><D:lockinfo xmlns:D=\"DAV:\">"
                + $"<D:lockscope><D:{LockScope}/></D:lockscope><D:locktype><D:{LockType}/></D:locktype>{owner}</D:lockinfo>";
            using HttpResponseMessage response = Send("LOCK", url, XmlContent(body), Depth == WebdavDepths.dp0 || Depth == WebdavDepths.dpInfinity, request =>
            {
                if (LockTimeout > 0)
                    request.Headers.TryAddWithoutValidation("Timeout", "Second-" + LockTimeout);
                if (!string.IsNullOrEmpty(LockTokens))
                    request.Headers.TryAddWithoutValidation("If", $"({Bracket(LockTokens)})");
            });
            if (response.Headers.TryGetValues("Lock-Token", out IEnumerable<string> tokens))
                LockTokens = tokens.First().Trim().TrimStart('<').TrimEnd('>');
            XmlDocument reply = ReadXml(response);
            XmlNode lockOwner = reply?.GetElementsByTagName("owner", "DAV:").Item(0);
            if (lockOwner != null)
                LockOwner = lockOwner.InnerText.Trim();
            string timeout = reply?.GetElementsByTagName("timeout", "DAV:").Item(0)?.InnerText.Trim();
            if (timeout != null && timeout.StartsWith("Second-") && int.TryParse(timeout.Substring(7), out int seconds))
                LockTimeout = seconds;
        }

        public void UnLockResource(string url)
        {
            using HttpResponseMessage response = Send("UNLOCK", url, null, false,
                request => request.Headers.TryAddWithoutValidation("Lock-Token", Bracket(LockTokens)));
        }

        private static string Bracket(string token)
        {
            return token.StartsWith('<') ? token : $"<{token}>";
        }

        private static HttpContent XmlContent(string xml)
        {
            var content = new StringContent(xml, Encoding.UTF8);
            content.Headers.ContentType = new MediaTypeHeaderValue("text/xml") { CharSet = "utf-8" };
            return content;
        }

        private static XmlDocument ReadXml(HttpResponseMessage response)
        {
            string text = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
            if (string.IsNullOrWhiteSpace(text))
                return null;
            var document = new XmlDocument();
            document.LoadXml(text);
            return document;
        }

        /// <summary>With EncodeURL on, each path segment is percent-encoded, so names may hold spaces, '#' or '%'.</summary>
        private Uri MakeUri(string url)
        {
            if (!ConfigFlag("EncodeURL"))
                return new Uri(url);
            int pathStart = url.IndexOf('/', url.IndexOf("://", StringComparison.Ordinal) + 3);
            if (pathStart < 0)
                return new Uri(url);
            string path = string.Join("/", url.Substring(pathStart).Split('/').Select(Uri.EscapeDataString));
            return new Uri(url.Substring(0, pathStart) + path);
        }

        /// <summary>Sends one request and records its reply; throws IPWorksWebdavException for a reply that is not 2xx.</summary>
        private HttpResponseMessage Send(string method, string url, HttpContent content, bool sendDepth, Action<HttpRequestMessage> prepare = null)
        {
            var request = new HttpRequestMessage(new HttpMethod(method), MakeUri(url)) { Content = content };
            request.Headers.TryAddWithoutValidation("User-Agent", Config("UserAgent"));
            if (AuthScheme == WebdavAuthSchemes.authBasic && !string.IsNullOrEmpty(User))
                request.Headers.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes(User + ":" + Password)));
            if (sendDepth && Depth != WebdavDepths.dpUnspecified)
                request.Headers.TryAddWithoutValidation("Depth", Depth == WebdavDepths.dp0 ? "0" : Depth == WebdavDepths.dp1 ? "1" : "infinity");
            bool cookies = Config("MaxHTTPCookies") != "0";
            if (cookies)
            {
                string cookieHeader = Cookies.Container.GetCookieHeader(request.RequestUri);
                if (cookieHeader.Length > 0)
                    request.Headers.TryAddWithoutValidation("Cookie", cookieHeader);
            }
            foreach (string line in (OtherHeaders ?? string.Empty).Split('\n'))
            {
                int colon = line.IndexOf(':');
                if (colon <= 0)
                    continue;
                string name = line.Substring(0, colon).Trim();
                string value = line.Substring(colon + 1).Trim();
                if (!request.Headers.TryAddWithoutValidation(name, value))
                    request.Content?.Headers.TryAddWithoutValidation(name, value);
            }
            prepare?.Invoke(request);
            Log(1, "Info", $"{method} {request.RequestUri}");
            if (ConfigLevel() >= 2)
                Log(2, "RequestHeaders", request.Headers.ToString());

            HttpResponseMessage response;
            try
            {
                response = Client().Send(request, HttpCompletionOption.ResponseHeadersRead);
            }
            catch (HttpRequestException ex)
            {
                StatusLine = string.Empty;
                ParsedHeaders.Clear();
                throw new IPWorksWebdavException(0, ex.Message);
            }
            catch (TaskCanceledException ex)
            {
                throw new IPWorksWebdavException(0, "Timeout: " + ex.Message);
            }

            int code = (int)response.StatusCode;
            StatusLine = $"HTTP/{response.Version} {code} {response.ReasonPhrase}";
            ParsedHeaders.Clear();
            foreach (var header in response.Headers.NonValidated.Concat(response.Content.Headers.NonValidated))
                foreach (string value in header.Value)
                    ParsedHeaders.Add(new Header(header.Key, value));
            if (cookies && response.Headers.TryGetValues("Set-Cookie", out IEnumerable<string> setCookies))
                foreach (string setCookie in setCookies)
                    Cookies.Container.SetCookies(response.RequestMessage.RequestUri, setCookie);
            Log(1, "Info", StatusLine);
            if (ConfigLevel() >= 2)
                Log(2, "ResponseHeaders", string.Join("\r\n", ParsedHeaders.Select(h => h.Field + ": " + h.Value)));
            if (code < 200 || code > 299)
            {
                response.Dispose();
                throw new IPWorksWebdavException(code, StatusLine);
            }
            return response;
        }

        private int ConfigLevel()
        {
            return int.TryParse(Config("LogLevel"), out int level) ? level : 1;
        }

        private void Log(int level, string type, string message)
        {
            if (level <= ConfigLevel())
                OnLog?.Invoke(this, new WebdavLogEventArgs { LogLevel = level, LogType = type, Message = message });
        }

        /// <summary>The HTTP client for the current authentication, proxy, redirect and certificate settings; made anew when they change.</summary>
        private HttpClient Client()
        {
            string key = string.Join("|", AuthScheme, User, Password, FollowRedirects, Proxy.Server, Proxy.Port, Proxy.User,
                Firewall?.FirewallType, Firewall?.Host, Firewall?.Port, Firewall?.AutoDetect, SSLCert?.X509?.Thumbprint, SSLAcceptServerCert?.X509?.Thumbprint);
            if (http != null && key == httpKey)
                return http;
            http?.Dispose();
            var handler = new SocketsHttpHandler
            {
                UseCookies = false,
                AllowAutoRedirect = FollowRedirects != WebdavFollowRedirects.frNever,
                PreAuthenticate = true,
            };
            if (AuthScheme == WebdavAuthSchemes.authDigest || AuthScheme == WebdavAuthSchemes.authNegotiate)
                handler.Credentials = new NetworkCredential(User, Password);
            IWebProxy proxy = Proxy.ToWebProxy() ?? Firewall?.ToWebProxy();
            handler.UseProxy = proxy != null;
            handler.Proxy = proxy;
            if (SSLCert?.X509 != null)
                handler.SslOptions.ClientCertificates = new X509CertificateCollection { SSLCert.X509 };
            handler.SslOptions.RemoteCertificateValidationCallback = ValidateServerCertificate;
            http = new HttpClient(handler) { Timeout = System.Threading.Timeout.InfiniteTimeSpan };
            httpKey = key;
            return http;
        }

        private bool ValidateServerCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors errors)
        {
            if (certificate == null)
                return false;
            byte[] encoded = certificate.GetRawCertData();
            if (SSLAcceptServerCert?.X509 != null && SSLAcceptServerCert.X509.RawData.AsSpan().SequenceEqual(encoded))
                return true;
            var e = new WebdavSSLServerAuthenticationEventArgs
            {
                CertEncoded = Convert.ToBase64String(encoded),
                CertSubject = certificate.Subject,
                CertIssuer = certificate.Issuer,
                Status = errors == SslPolicyErrors.None ? "OK" : errors.ToString(),
                Accept = errors == SslPolicyErrors.None,
            };
            OnSSLServerAuthentication?.Invoke(this, e);
            return e.Accept;
        }

        private void Copy(Stream from, Stream to, long length)
        {
            byte[] buffer = new byte[81920];
            long done = 0;
            int read;
            while ((read = from.Read(buffer, 0, buffer.Length)) > 0)
            {
                to.Write(buffer, 0, read);
                done += read;
                OnTransfer?.Invoke(this, new WebdavTransferEventArgs { BytesTransferred = done, PercentDone = length > 0 ? (int)(done * 100 / length) : 0 });
            }
        }

        /// <summary>The upload stream as request body, raising OnTransfer as it is sent.</summary>
        private class UploadContent : HttpContent
        {
            private readonly Webdav owner;
            private readonly Stream source;
            private readonly long start;

            public UploadContent(Webdav owner, Stream source)
            {
                this.owner = owner;
                this.source = source;
                start = source.CanSeek ? source.Position : 0;
            }

            protected override void SerializeToStream(Stream stream, TransportContext context, CancellationToken cancellationToken)
            {
                if (source.CanSeek)
                    source.Position = start;
                owner.Copy(source, stream, source.CanSeek ? source.Length - start : -1);
            }

            protected override Task SerializeToStreamAsync(Stream stream, TransportContext context)
            {
                SerializeToStream(stream, context, CancellationToken.None);
                return Task.CompletedTask;
            }

            protected override bool TryComputeLength(out long length)
            {
                length = source.CanSeek ? source.Length - start : -1;
                return source.CanSeek;
            }
        }
    }
}
