using System;
using System.Security.Cryptography.X509Certificates;

namespace App.Crypto {
	/// <summary>A firewall (tunnel or SOCKS server) that connections go through.</summary>
	internal class FirewallSettings : ICloneable {
		private bool autoDetect;
		private int firewallType, port;
		private string host = "", user = "", password = "";
		public bool GetAutoDetect() { return autoDetect; }
		public void SetAutoDetect(bool value) { autoDetect = value; }
		/// <summary>0 none, 1 tunnel, 2 SOCKS4, 3 SOCKS5, 10 SOCKS4A.</summary>
		public int GetFirewallType() { return firewallType; }
		public void SetFirewallType(int value) { firewallType = value; }
		public string GetHost() { return host; }
		public void SetHost(string value) { host = value ?? ""; }
		public int GetPort() { return port; }
		public void SetPort(int value) { port = value; }
		public string GetUser() { return user; }
		public void SetUser(string value) { user = value ?? ""; }
		public string GetPassword() { return password; }
		public void SetPassword(string value) { password = value ?? ""; }
		public object Clone() { return MemberwiseClone(); }
	}

	/// <summary>A certificate: the server's, one to accept, or the client's own.</summary>
	internal class CertificateData : ICloneable {
		private X509Certificate2 cert;
		public CertificateData(X509Certificate2 cert) { this.cert = cert; }
		public X509Certificate2 GetCertificate() { return cert; }
		public object Clone() { return new CertificateData(cert); }
	}
}

namespace nsoftware.ZenleRix {
  /// <summary>The firewall types (the numbers are the engine's).</summary>
  public enum FirewallTypes { fwNone = 0, fwTunnel = 1, fwSOCKS4 = 2, fwSOCKS5 = 3, fwSOCKS4A = 10 };

  /// <summary>A firewall that connections go through (stored by the engine as FirewallSettings).</summary>
  public class Firewall : ICloneable {
    private App.Crypto.FirewallSettings m_rec;
    public Firewall() : this(new App.Crypto.FirewallSettings()) { }
    internal Firewall(App.Crypto.FirewallSettings rec) { m_rec = rec; }
    internal App.Crypto.FirewallSettings Unwrap() { return m_rec; }
    public bool AutoDetect { get { return m_rec.GetAutoDetect(); } set { m_rec.SetAutoDetect(value); } }
    public FirewallTypes FirewallType { get { return (FirewallTypes)m_rec.GetFirewallType(); } set { m_rec.SetFirewallType((int)value); } }
    public string Host { get { return m_rec.GetHost(); } set { m_rec.SetHost(value); } }
    public int Port { get { return m_rec.GetPort(); } set { m_rec.SetPort(value); } }
    public string User { get { return m_rec.GetUser(); } set { m_rec.SetUser(value); } }
    public string Password { get { return m_rec.GetPassword(); } set { m_rec.SetPassword(value); } }
    public object Clone() { return new Firewall((App.Crypto.FirewallSettings)m_rec.Clone()); }
  }

  /// <summary>An HTTP proxy (stored by the engine as ProxyCredential).</summary>
  public class Proxy : ICloneable {
    private App.Crypto.ProxyCredential m_rec;
    public Proxy() : this(new App.Crypto.ProxyCredential()) { }
    internal Proxy(App.Crypto.ProxyCredential rec) { m_rec = rec; }
    internal App.Crypto.ProxyCredential Unwrap() { return m_rec; }
    public bool AutoDetect { get { return m_rec.UsesAutoDetect(); } set { m_rec.SetAutoDetect(value); } }
    public string Server { get { return m_rec.GetHost(); } set { m_rec.SetHost(value); } }
    public int Port { get { return m_rec.GetPort(); } set { m_rec.SetPort(value); } }
    public string User { get { return m_rec.GetUserName(); } set { m_rec.SetUserName(value); } }
    public string Password { get { return m_rec.GetPassword(); } set { m_rec.SetPassword(value); } }
    public object Clone() { return new Proxy((App.Crypto.ProxyCredential)m_rec.Clone()); }
  }

  /// <summary>A certificate (stored by the engine as CertificateData).</summary>
  public class Certificate : ICloneable {
    private App.Crypto.CertificateData m_rec;
    /// <summary>A certificate from its encoded (DER or PEM) bytes.</summary>
    public Certificate(byte[] encoded) : this(new App.Crypto.CertificateData(X509CertificateLoader.LoadCertificate(encoded))) { }
    internal Certificate(App.Crypto.CertificateData rec) { m_rec = rec; }
    internal App.Crypto.CertificateData Unwrap() { return m_rec; }
    public byte[] EncodedB { get { return m_rec.GetCertificate().RawData; } }
    public string Subject { get { return m_rec.GetCertificate().Subject; } }
    public string Issuer { get { return m_rec.GetCertificate().Issuer; } }
    public string Thumbprint { get { return m_rec.GetCertificate().Thumbprint; } }
    public object Clone() { return new Certificate((App.Crypto.CertificateData)m_rec.Clone()); }
  }

  /// <summary>A header of a response (stored by the engine as NamedHeader).</summary>
  public class Header : ICloneable {
    private App.Crypto.NamedHeader m_rec;
    internal Header(App.Crypto.NamedHeader rec) { m_rec = rec; }
    internal App.Crypto.NamedHeader Unwrap() { return m_rec; }
    public string Field { get { return m_rec.GetName(); } }
    public string Value { get { return m_rec.GetValue(); } }
    public object Clone() { return new Header(m_rec); }
  }

  public sealed class HeaderList : RecordList<Header> {
    internal HeaderList(System.Collections.IList list, bool readOnly) : base(list, readOnly,
      o => o is Header ? o : new Header((App.Crypto.NamedHeader)o),
      o => o is App.Crypto.NamedHeader ? o : ((Header)o).Unwrap()) { }
  }
}
