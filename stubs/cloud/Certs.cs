// Part of the cloud services' stand-in server: makes the TLS certificates that let it answer for the services'
// fixed host names on this machine: a local CA (ca.crt, to be added to the machine's trust store; its key is not
// kept) and a server certificate signed by it with every served host name as a subject alternative name.
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace CloudStandIn;

public static class Certs
{
    public static readonly string[] Hosts =
    {
        "api.box.com", "upload.box.com", "account.box.com",
        "api.dropboxapi.com", "content.dropboxapi.com", "notify.dropboxapi.com", "api.dropbox.com", "www.dropbox.com",
        "graph.microsoft.com", "graph.microsoft.us", "login.microsoftonline.com", "login.microsoftonline.us",
        "www.googleapis.com", "oauth2.googleapis.com", "accounts.google.com", "storage.googleapis.com",
        "devstoreaccount1.blob.core.windows.net",
        "localhost"
    };

    public static void Ensure(string dir)
    {
        string crt = Path.Combine(dir, "server.crt"), key = Path.Combine(dir, "server.key"), ca = Path.Combine(dir, "ca.crt");
        // kept while it is there and names every served host (a host added since gets a new certificate)
        if (File.Exists(crt) && File.Exists(key) && File.Exists(ca) && Hosts.All(h => X509Certificate2.CreateFromPem(File.ReadAllText(crt)).MatchesHostname(h))) return;
        Directory.CreateDirectory(dir);
        var now = DateTimeOffset.UtcNow;

        using var caKey = RSA.Create(2048);
        var caReq = new CertificateRequest("CN=Cloud Stand-in Local CA, O=BackEnd tests", caKey, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        caReq.CertificateExtensions.Add(new X509BasicConstraintsExtension(true, true, 0, true));
        caReq.CertificateExtensions.Add(new X509KeyUsageExtension(X509KeyUsageFlags.KeyCertSign | X509KeyUsageFlags.CrlSign, true));
        caReq.CertificateExtensions.Add(new X509SubjectKeyIdentifierExtension(caReq.PublicKey, false));
        using var caCert = caReq.CreateSelfSigned(now.AddDays(-1), now.AddYears(5));

        using var serverKey = RSA.Create(2048);
        var req = new CertificateRequest("CN=cloud stand-in", serverKey, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        var san = new SubjectAlternativeNameBuilder();
        foreach (var h in Hosts) san.AddDnsName(h);
        san.AddIpAddress(IPAddress.Loopback);
        req.CertificateExtensions.Add(san.Build());
        req.CertificateExtensions.Add(new X509BasicConstraintsExtension(false, false, 0, false));
        req.CertificateExtensions.Add(new X509KeyUsageExtension(X509KeyUsageFlags.DigitalSignature | X509KeyUsageFlags.KeyEncipherment, true));
        req.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension(new OidCollection { new Oid("1.3.6.1.5.5.7.3.1") }, false));
        req.CertificateExtensions.Add(new X509SubjectKeyIdentifierExtension(req.PublicKey, false));
        req.CertificateExtensions.Add(X509AuthorityKeyIdentifierExtension.CreateFromCertificate(caCert, true, false));
        var serial = RandomNumberGenerator.GetBytes(16);
        serial[0] &= 0x7f;
        using var cert = req.Create(caCert, now.AddDays(-1), now.AddDays(800), serial);

        File.WriteAllText(ca, caCert.ExportCertificatePem() + "\n");
        File.WriteAllText(crt, cert.ExportCertificatePem() + "\n");
        File.WriteAllText(key, serverKey.ExportPkcs8PrivateKeyPem() + "\n");
        File.SetUnixFileMode(key, UnixFileMode.UserRead | UnixFileMode.UserWrite);
    }

    public static X509Certificate2 Load(string dir) =>
        X509Certificate2.CreateFromPemFile(Path.Combine(dir, "server.crt"), Path.Combine(dir, "server.key"));
}
