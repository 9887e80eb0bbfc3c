/*
 * Holds optional filters on a server certificate's subject, issuer, status and hash, and uses them
 * to accept or leave a certificate during SSL server authentication. It also collects status
 * messages into a text log. FireSSLServerAuthentication records the last certificate and its
 * details, then sets the shared accept flag only when every nonempty filter matches. The getters
 * return those recorded values, and ResetLogBuffer empties the log that FireSSLStatus appends to.
 */
namespace App.Crypto
{
    class SslAuthenticationHandler : IComponentConfig
    {
        private SharedCore.TextBuilder _statusLog = new SharedCore.TextBuilder();
        /// <summary>
        /// An empty filter means that property is not checked.
        /// </summary>
        private string _issuerFilter = "";
        private string _statusFilter = "";
        private string _subjectFilter = "";
        private string _hashFilter = "";
        private string _issuer = "";
        private string _status = "";
        private string _subject = "";
        private string _label = "";
        private byte[] _certificateData;
        public void ResetLogBuffer()
        {
            _statusLog = new SharedCore.TextBuilder();
        }
        public string GetIssuerFilter()
        {
            return _issuerFilter;
        }
        public void SetIssuerFilter(string value)
        {
            _issuerFilter = value;
        }
        public string GetStatusFilter()
        {
            return _statusFilter;
        }
        public void SetStatusFilter(string value)
        {
            _statusFilter = value;
        }
        public string GetSubjectFilter()
        {
            return _subjectFilter;
        }
        public void SetSubjectFilter(string value)
        {
            _subjectFilter = value;
        }
        public string GetHashFilter()
        {
            return _hashFilter;
        }
        public void SetHashFilter(string value)
        {
            _hashFilter = value;
        }
        public byte[] GetCertificateData()
        {
            return _certificateData;
        }
        public string GetIssuer()
        {
            return _issuer;
        }
        public string GetStatus()
        {
            return _status;
        }
        public string GetSubject()
        {
            return _subject;
        }
        public string GetLabel()
        {
            return _label;
        }
        public string GetLogText()
        {
            return _statusLog.ToText();
        }
        /// <summary>
        /// accept is a one-element array used as an in/out flag. The certificate details are stored
        /// before any check, so the getters show the last call even when it returns early. A true
        /// passed in is never cleared, and with no filters set accept is left as it came.
        /// </summary>
        public virtual void FireSSLServerAuthentication(byte[] certEncoded, string subject, string issuer, string status, bool[] accept)
        {
            _certificateData = certEncoded;
            _subject = subject;
            _issuer = issuer;
            _status = status;
            if (accept[0])
            {
                return;
            }
            if (_issuerFilter.Length == 0 && _statusFilter.Length == 0 && _subjectFilter.Length == 0 && _hashFilter.Length == 0)
            {
                return;
            }
            // Comparisons are exact and case-sensitive; the first mismatch returns with accept
            // unchanged, so every set filter must match for acceptance.
            if (_subjectFilter.Length != 0 && !_subjectFilter.Equals(subject))
            {
                return;
            }
            if (_issuerFilter.Length != 0 && !_issuerFilter.Equals(issuer))
            {
                return;
            }
            if (_statusFilter.Length != 0 && !_statusFilter.Equals(status))
            {
                return;
            }
            // The hash filter is compared with the fingerprint string of the decoded certificate;
            // an EngineException while decoding leaves accept unchanged.
            if (_hashFilter.Length != 0)
            {
                try
                {
                    CertificateData certificate = new CertificateData(certEncoded);
                    if (!_hashFilter.Equals(certificate.GetFingerprint()))
                    {
                        return;
                    }
                }
                catch (EngineException)
                {
                    return;
                }
            }

            accept[0] = true;
        }
        /// <summary>
        /// Each status becomes one CRLF-terminated line, and the log grows until ResetLogBuffer is
        /// called.
        /// </summary>
        public virtual void FireSSLStatus(string status)
        {
            _statusLog.Append(status + "\r\n");
        }
    }
}
