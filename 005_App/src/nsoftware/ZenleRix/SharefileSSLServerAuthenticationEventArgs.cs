using System;
using SharedCore;

namespace nsoftware.ZenleRix {

  /// <summary>
  /// Lets the host inspect the server certificate and decide whether the connection goes on.
  /// </summary>
  public class SharefileSSLServerAuthenticationEventArgs : EventArgs {

    internal string Charset;

    /// <summary>
    /// The server certificate for the connection in DER format.
    /// </summary>
    internal byte[] _CertEncodedB;
    /// <summary>
    /// The raw DER bytes, and the array reference is handed out as it is.
    /// </summary>
    public byte[] CertEncodedB {
      get { return _CertEncodedB; }
    }

    /// <summary>
    /// The server certificate for the connection in DER format.
    /// </summary>
/// <remarks>
    /// On return, CertEncoded will contain a valid X509 certificate in DER format.
  /// </remarks>
    public string CertEncoded {
      // The text form is decoded again from the bytes on every read, using the charset stored in
      // this instance.
      get { return SharedCore.TextEncoding.GetString(CertEncodedB, Charset); }
    }

    /// <summary>
    /// The certificate subject.
    /// </summary>
/// <remarks>
  /// The subject of the certificate used for, and contains fields with information about, the SSL server.
  /// Use the CertSubject field to extract information about the Secure Sockets Layer (SSL) server to which the
  /// component is connected.
  /// CertSubject is a null-terminated string that contains a parsable list of subject fields. Each subject field is of the
  /// form "<i>fieldname</i>=<i>fieldvalue</i>", and fields are separated from each other by a comma. When the subject
  /// contains a Comma, the subject will be surrounded by quotes.
  /// Typical certificate subject fields:
  /// <list type=table>
  /// <listheader><term>Field</term><description>Meaning</description></listheader>
  /// <item><term>C</term><description>Country (2 letter code)</description></item>
  /// <item><term>CN</term><description>Common Name</description></item>
  /// <item><term>E</term><description>E-mail address</description></item>
  /// <item><term>L</term><description>Locality (example: Chicago)</description></item>
  /// <item><term>O</term><description>Organization</description></item>
  /// <item><term>OU</term><description>Organization Unit (example: Technology)</description></item>
  /// <item><term>S</term><description>State or Province (example: Illinois)</description></item>
  /// <item><term>STREET</term><description>Street</description></item>
  /// </list>
  /// Note that certain fields may occur more than once; the OU field is one example.
  /// </remarks>
    internal string _CertSubject;
    /// <summary>
    /// Fields are separated by commas and quoted when a value holds a comma, so a split on commas
    /// alone breaks such values; a field like OU may appear more than once.
    /// </summary>
    public string CertSubject {
      get { return _CertSubject; }
    }

    /// <summary>
    /// The certificate issuer.
    /// </summary>
/// <remarks>
  /// The issuer of the certificate used by the SSL server.
  /// Use the CertIssuer field to extract information about the issuer (Certificate Authority) of the Secure Sockets Layer (SSL) server's certificate.
  /// CertIssuer is a null-terminated string that contains a parsable list of issuer sub-fields (see
  /// <see cref="SharefileSSLServerAuthenticationEventArgs.CertSubject">CertSubject</see> for more information). Each subject field
  /// is of the form "<i>fieldname</i>=<i>fieldvalue</i>", and fields are separated from each other by a comma. Fields containing commas
  /// are surrounded by quotes.
  /// </remarks>
    internal string _CertIssuer;
    public string CertIssuer {
      get { return _CertIssuer; }
    }

    /// <summary>
    /// Describes the status of the certificate.
    /// </summary>
/// <remarks>
  /// This field contains a text description of the validation performed by the component upon receipt of the
  /// server certificate.
  /// </remarks>
    internal string _Status;
    public string Status {
      get { return _Status; }
    }

    /// <summary>
    /// Set to true to allow connecting, false to close the connection.
    /// </summary>
/// <remarks>
  /// If the connection is established through an SSL proxy, the Accept parameter will initially reflect the
  /// acceptance of the certificate by the SSL proxy. The certificate of the SSL server still needs to be
  /// examined and accepted or rejected. If this happens, the accept variable will be <i>true</i> when entering the SSLServerAuthentication
  /// event, and the user should determine whether or not to proceed by examining the SSL server's certificate.
  /// </remarks>
    internal bool _Accept;
    /// <summary>
    /// The only writable member of this class; its value when the handler returns decides whether
    /// the connection goes on. Through an SSL proxy it may already be true on entry, even though
    /// the server certificate still needs checking.
    /// </summary>
    public bool Accept {
      get { return _Accept; }
      set { _Accept = value; }
    }

    
    public SharefileSSLServerAuthenticationEventArgs(){}
  }
}
