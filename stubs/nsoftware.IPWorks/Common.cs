// Stand-in for the small IPWorks types shared by its components: Firewall, Proxy, Header and Certificate
// (with their enums), called members only. Certificate loads a certificate file with .NET, or names a key
// that Certmgr created in this process.
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace nsoftware.IPWorks
{
    public enum FirewallTypes
    {
        fwNone,
        fwTunnel,
        fwSOCKS4,
        fwSOCKS5,
    }

    /// <summary>A SOCKS or HTTP-tunnel firewall that connections go through.</summary>
    public class Firewall
    {
        public bool AutoDetect { get; set; }
        public FirewallTypes FirewallType { get; set; }
        public string Host { get; set; } = string.Empty;
        public int Port { get; set; }
        public string User { get; set; } = string.Empty;
        public string Password { get; set; } = string.Empty;

        /// <summary>The .NET proxy for this firewall; null when none is set, the system's when AutoDetect.</summary>
        internal IWebProxy ToWebProxy()
        {
            if (AutoDetect)
                return WebRequest.DefaultWebProxy;
            string scheme = FirewallType switch
            {
                FirewallTypes.fwTunnel => "http",
                FirewallTypes.fwSOCKS4 => "socks4",
                FirewallTypes.fwSOCKS5 => "socks5",
                _ => null,
            };
            if (scheme == null || string.IsNullOrEmpty(Host))
                return null;
            var proxy = new WebProxy($"{scheme}://{Host}:{Port}");
            if (!string.IsNullOrEmpty(User))
                proxy.Credentials = new NetworkCredential(User, Password);
            return proxy;
        }
    }

    public enum ProxySSLTypes
    {
        psAutomatic,
        psNever,
    }

    /// <summary>An HTTP proxy.</summary>
    public class Proxy
    {
        public string Server { get; set; } = string.Empty;
        public int Port { get; set; } = 80;
        public string User { get; set; } = string.Empty;
        public string Password { get; set; } = string.Empty;
        public ProxySSLTypes SSL { get; set; }

        internal IWebProxy ToWebProxy()
        {
            if (string.IsNullOrEmpty(Server))
                return null;
            var proxy = new WebProxy($"http://{Server}:{Port}");
            if (!string.IsNullOrEmpty(User))
                proxy.Credentials = new NetworkCredential(User, Password);
            return proxy;
        }
    }

    /// <summary>One header of an HTTP reply.</summary>
    public class Header
    {
        public Header(string field, string value)
        {
            Field = field;
            Value = value;
        }

        public string Field { get; set; }
        public string Value { get; set; }
    }

    public enum CertStoreTypes
    {
        /// <summary>The store is a key that Certmgr created, or a certificate file (PFX, DER or PEM).</summary>
        cstAuto,
    }

    public class Certificate
    {
        public Certificate(CertStoreTypes storeType, string store, string storePassword, string subject)
        {
            AsymmetricAlgorithm key;
            lock (Certmgr.Keys)
                Certmgr.Keys.TryGetValue(store, out key);
            if (key != null)
            {
                Key = key;
                KeyName = store;
            }
            else if (X509Certificate2.GetCertContentType(store) == X509ContentType.Pkcs12)
            {
                X509 = X509CertificateLoader.LoadPkcs12FromFile(store, storePassword);
            }
            else
            {
                X509 = X509CertificateLoader.LoadCertificateFromFile(store);
            }
        }

        /// <summary>A certificate from its DER encoding.</summary>
        public Certificate(byte[] encoded)
        {
            X509 = X509CertificateLoader.LoadCertificate(encoded);
        }

        internal X509Certificate2 X509 { get; }
        internal AsymmetricAlgorithm Key { get; }
        internal string KeyName { get; }
    }
}
