// Stand-in for the Rebex.Net proxy and TLS types shared by Ftp and Sftp: the proxy a connection goes
// through, and the server-certificate check and client-certificate choice of an FTPS connection.
using System;
using System.Net;
using System.Security.Cryptography.X509Certificates;

namespace Rebex.Net
{
    public enum ProxyType
    {
        None,
        Socks4,
        Socks4a,
        Socks5,
        HttpConnect,
    }

    public class Proxy
    {
        public Proxy(ProxyType proxyType, string host, int port, NetworkCredential credentials)
        {
            ProxyType = proxyType;
            Host = host;
            Port = port;
            Credentials = credentials;
        }

        public ProxyType ProxyType { get; set; }
        public string Host { get; set; }
        public int Port { get; set; }
        public NetworkCredential Credentials { get; set; }
    }

    /// <summary>Raised for the server certificate of a TLS connection; the connection goes on only if a handler calls Accept.</summary>
    public class SslCertificateValidationEventArgs : EventArgs
    {
        internal SslCertificateValidationEventArgs(X509Certificate2 certificate)
        {
            Certificate = certificate;
        }

        public X509Certificate2 Certificate { get; }

        internal bool Accepted { get; private set; }

        public void Accept()
        {
            Accepted = true;
        }
    }

    /// <summary>Supplies the client certificate (with its chain) that a TLS server asks for.</summary>
    public class CertificateRequestHandler
    {
        internal X509Certificate2Collection Certificates { get; private set; }

        public static CertificateRequestHandler CreateRequestHandler(X509Certificate2Collection certificateChain)
        {
            return new CertificateRequestHandler { Certificates = certificateChain };
        }
    }
}
