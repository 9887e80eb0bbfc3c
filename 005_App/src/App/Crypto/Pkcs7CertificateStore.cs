/*
 * Loads a PKCS #7 certificate bundle, either from bytes or from a file path. It strips PEM-style
 * armor when present, decodes the signed-data structure and keeps its certificates in
 * CertificateList, ordered as an issuer chain. LoadData turns the input into binary and hands it
 * to ParseStore, which fills the list and calls SortChain; SortChain uses FindLinked to pull
 * linked entries out of the list. GetCertificateInfo and GetRootCertificate read that list, and
 * GetCertificateInfo also sets CurrentSubject and CurrentCertHandle for the entry it picks. The
 * static CreateSignedData and AddCertificate build a new certificates-only structure instead of
 * reading one.
 */
namespace App.Crypto
{
    class Pkcs7CertificateStore : PkcsHandlerBase, ICertificateSource, System.IDisposable
    {
        protected internal Pkcs7CertificateStore()
        {
        }
        /// <summary>
        /// When source is 11, data holds a file path as text and is replaced by that file's bytes;
        /// any other source value takes data as the content itself. Text starting with the BEGIN
        /// PKCS7 marker and text containing the PKCS #7 SIGNED DATA markers are unwrapped from
        /// base64; anything else reaches ParseStore unchanged.
        /// </summary>
        public override void LoadData(int source, byte[] data, string password)
        {
            byte[] beginMarker, endMarker;
            if (source == 11)
            {
                string path = ByteArrayHelper.ToText(data);
                SharedCore.FileHandle file = new SharedCore.FileHandle(path);
                // Existence is checked first so a missing file reports ErrorOpenFile, while any
                // failure during the read reports ErrorReadFile.
                if (!file.Exists())
                {
                    throw new EngineException(ErrorOpenFile, "Could not open file (" + file.GetPath() + ").");
                }
                try
                {
                    data = KeyFileParser.ReadFile(path);
                }
                catch (System.Exception)
                {
                    throw new EngineException(ErrorReadFile, "Could not read file (" + file.GetPath() + ").");
                }
            }
            beginMarker = ByteArrayHelper.ToBytes("-----BEGIN PKCS7-----");
            endMarker = ByteArrayHelper.ToBytes("-----END PKCS7-----");
            // The marker has to sit at byte 0; input with leading whitespace falls through to the
            // text branch below.
            if (ByteMatcher.RegionMatches(beginMarker, 0, data, 0, beginMarker.Length))
            {
                int start = beginMarker.Length;
                // Skips the CR (13) and LF (10) bytes that follow the marker.
                while (start < data.Length && (data[start] == 13 || data[start] == 10))
                {
                    start++;
                }
                int end = ByteMatcher.IndexOf(data, endMarker);
                if (end < 0)
                {
                    throw new EngineException(0, "Cannot find '-----END PKCS7-----' in the P7B file.");
                }
                // end starts on the first byte of the end marker, so stepping back and over CR/LF
                // leaves it on the last base64 byte and the slice includes it. Example: a 21-byte
                // marker, CRLF, 64 base64 bytes, LF, then the end marker: start is 23, IndexOf
                // gives 88, end walks back to 86, and the slice takes 86 - 23 + 1 = 64 bytes.
                end--;
                while (end >= 0 && (data[end] == 13 || data[end] == 10))
                {
                    end--;
                }
                data = ByteArrayHelper.DecodeBase64(ByteArrayHelper.Slice(data, start, end - start + 1));
            }
            else if (ByteArrayHelper.IsText(data))
            {
                string text = ByteArrayHelper.ToText(data);
                int begin = text.IndexOf("-----BEGIN PKCS #7 SIGNED DATA-----", System.StringComparison.Ordinal);
                if (begin >= 0)
                {
                    // The search for the end marker starts at begin, so an end marker that only
                    // appears before the begin marker is not used.
                    int finish = text.IndexOf("-----END PKCS #7 SIGNED DATA-----", begin, System.StringComparison.Ordinal);
                    if (finish > begin)
                    {
                        begin += "-----BEGIN PKCS #7 SIGNED DATA-----".Length;
                        text = ByteArrayHelper.SubstringRange(text, begin, finish);
                        // All spaces, tabs and line breaks are removed from the body so only
                        // base64 characters reach FromBase64.
                        text = text.Replace("\r", "").Replace("\n", "").Replace("\t", "").Replace(" ", "");
                        // If the body is not valid base64 the exception is dropped and data keeps
                        // the bytes it had, which ParseStore then tries to decode.
                        try
                        {
                            data = ByteArrayHelper.FromBase64(text);
                        }
                        catch (System.Exception)
                        {

                        }
                    }
                }
            }
            ParseStore(data);
        }
        /// <summary>
        /// Decodes the bytes as a ContentInfo and throws code 271 unless its content is SignedData.
        /// Each certificate becomes a CertEntry with its subject cached and is appended to
        /// CertificateList. Entries already in the list from an earlier load are not removed and
        /// take part in the SortChain call along with the new ones.
        /// </summary>
        private void ParseStore(byte[] encoded)
        {
            ContentInfo contentInfo = new ContentInfo();
            contentInfo.Decode(encoded);
            if (!(contentInfo.Content.Value is SignedData))
            {
                throw new EngineException(271, "Blob is not a correct PKCS7 structure.");
            }
            SignedData signedData = (SignedData)contentInfo.Content.Value;
            for (int i = 0; i < signedData.Certificates.Count(); i++)
            {
                CertEntry entry = new CertEntry();
                entry.Certificate = (CertificateEntry)signedData.Certificates.Get(i);
                entry.Subject = PkcsHandlerBase.GetSubject(entry.Certificate);
                CertificateList.Add(entry);
            }
            SortChain(CertificateList);
        }
        /// <summary>
        /// Rebuilds list as one issuer chain, topmost issuer first, grown from whatever entry is at
        /// index 0. Entries linked to neither end of that chain are dropped. Example: with [B, C,
        /// A] where A issued B and B issued C, B is taken, A is found as its issuer and put in
        /// front, then C is found as issued by B, giving [A, B, C].
        /// </summary>
        private void SortChain(SharedCore.ObjectList list)
        {
            // Zero or one entry is already in order.
            if (list.Count() <= 1)
            {
                return;
            }
            SharedCore.ObjectList chain = new SharedCore.ObjectList();
            CertEntry current = (CertEntry)list.Get(0);
            list.RemoveAt(0);
            chain.Add(current);
            // FindLinked removes each entry it returns, so both walks end once list is empty or no
            // link remains. A self-signed top entry cannot match itself, because it is no longer
            // in list.
            while (true)
            {
                CertEntry issuer = FindLinked(current, list, true);
                if (issuer == null)
                {
                    break;
                }
                current = issuer;
                chain.Insert(current, 0);
            }
            // Moves to the chain's tail so the forward walk starts at the first entry taken from
            // the list.
            current = (CertEntry)chain.Get(chain.Count() - 1);
            while (true)
            {
                CertEntry issued = FindLinked(current, list, false);
                if (issued == null)
                {
                    break;
                }
                current = issued;
                chain.Add(current);
            }
            // list is refilled from chain alone, which is where unlinked leftovers are lost.
            list.Clear();
            for (int i = 0; i < chain.Count(); i++)
            {
                list.Add(chain.Get(i));
            }
        }
        /// <summary>
        /// With findIssuer true, looks for the entry whose subject equals current's issuer; with
        /// false, for the entry whose issuer equals current's subject. Names are compared with
        /// exact, case-sensitive string equality. The first match is removed from list and
        /// returned, and null means none.
        /// </summary>
        private CertEntry FindLinked(CertEntry current, SharedCore.ObjectList list, bool findIssuer)
        {
            string subject = GetSubject(current.Certificate);
            string issuer = GetIssuer(current.Certificate);
            if (findIssuer)
            {
                for (int i = 0; i < list.Count(); i++)
                {
                    CertEntry candidate = (CertEntry)list.Get(i);
                    string candidateSubject = GetSubject(candidate.Certificate);
                    if (issuer.Equals(candidateSubject))
                    {
                        list.RemoveAt(i);
                        return candidate;
                    }
                }
            }
            else
            {
                for (int i = 0; i < list.Count(); i++)
                {
                    CertEntry candidate = (CertEntry)list.Get(i);
                    string candidateIssuer = GetIssuer(candidate.Certificate);
                    if (subject.Equals(candidateIssuer))
                    {
                        list.RemoveAt(i);
                        return candidate;
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// Picks one entry from CertificateList and copies its details into a CertInfo. A
        /// byte-for-byte match of encoded ends the search at once. An exact or normalized
        /// case-insensitive subject match overwrites found, so the last such match wins. A
        /// substring match counts only while nothing has been found, and "*" takes each entry in
        /// turn, leaving the last. Example: for "CN=Test", entries "CN=Test Root" then "CN=Test"
        /// first select the root by substring, then the second as an exact match.
        /// </summary>
        public override CertInfo GetCertificateInfo(string subject, byte[] encoded)
        {
            CertEntry found = null;
            CertInfo info;
            for (int i = 0; i < CertificateList.Count(); i++)
            {
                CertEntry candidate = (CertEntry)CertificateList.Get(i);
                string candidateSubject = PkcsHandlerBase.GetSubject(candidate.Certificate);
                if (subject.Equals("*"))
                {
                    found = candidate;
                }
                else if (ByteArrayHelper.EqualsIgnoreCase(candidateSubject, subject) || ByteArrayHelper.EqualsIgnoreCase(KeyFileParser.NormalizeName(candidateSubject), KeyFileParser.NormalizeName(subject)))
                {
                    found = candidate;
                }
                else if (found == null && (candidateSubject.ToLower(System.Globalization.CultureInfo.InvariantCulture).IndexOf(subject.ToLower(System.Globalization.CultureInfo.InvariantCulture), System.StringComparison.Ordinal) > -1 || KeyFileParser.NormalizeName(candidateSubject).ToLower(System.Globalization.CultureInfo.InvariantCulture).IndexOf(KeyFileParser.NormalizeName(subject.ToLower(System.Globalization.CultureInfo.InvariantCulture)), System.StringComparison.Ordinal) > -1))
                {
                    found = candidate;
                }

                // The encoded comparison runs for every entry, whichever subject branch matched
                // before it.
                if (ByteArrayHelper.BytesEqual(encoded, GetEncoded(candidate.Certificate)))
                {
                    found = candidate;
                    break;
                }
            }
            info = new CertInfo();
            // When nothing matched, code 272 is thrown and CurrentSubject and CurrentCertHandle
            // keep their previous values.
            if (found != null)
            {
                CurrentSubject = PkcsHandlerBase.GetSubject(found.Certificate);
                byte[] certEncoded = GetEncoded(found.Certificate);
                info.SetEncoded(certEncoded);
                info.SetValidFrom(GetValidFrom(found.Certificate));
                info.SetValidTo(GetValidTo(found.Certificate));
                info.SetSerialNumber(GetSerialNumber(found.Certificate));
                info.SetIssuer(GetIssuer(found.Certificate));
                info.SetPublicKey(GetPublicKey(found.Certificate));
                info.SetSubject(found.Subject);
                info.SetPublicKeyAlgorithm(GetPublicKeyAlgorithm(found.Certificate));
                info.SetPublicKeyLength(GetPublicKeyLength(found.Certificate));
                info.SetSignatureAlgorithm(GetSignatureAlgorithm(found.Certificate));
                info.SetSubjectAltNames(GetSubjectAltNames(found.Certificate));
                info.SetCurrentSubject(CurrentSubject);
                info.SetUsage(GetUsage(found.Certificate));
                // All three thumbprints are hex hashes of the same encoded certificate bytes.
                info.SetThumbprintMD5(KeyFileParser.HashHex("MD5", certEncoded));
                info.SetThumbprintSHA1(KeyFileParser.HashHex("SHA1", certEncoded));
                info.SetThumbprintSHA256(KeyFileParser.HashHex("SHA256", certEncoded));
                info.SetVersion(GetVersion(found.Certificate));
                info.SetKeyData(found.KeyData);
            }
            else
            {
                throw new EngineException(272, "Cannot find specified certificate.");
            }
            // The handle of the returned info is recorded as the current certificate.
            CurrentCertHandle = info.GetHandle();
            return info;
        }
        /// <summary>
        /// Builds an empty signedData ContentInfo (OID 1.2.840.113549.1.7.2). Its encapsulated
        /// content is typed as data (1.2.840.113549.1.7.1) but marked absent, so the structure
        /// carries only the certificates that AddCertificate adds.
        /// </summary>
        public static ContentInfo CreateSignedData()
        {
            ContentInfo contentInfo = new ContentInfo
            {
                Content = new ContentWrapper()
            };
            SignedData signedData = new SignedData();
            contentInfo.Content.Value = signedData;
            signedData.EncapsulatedContent.ContentType.Oid = "1.2.840.113549.1.7.1";
            signedData.EncapsulatedContent.ContentType.SetPresent(false);
            signedData.EncapsulatedContent.Content.SetPresent(false);
            contentInfo.ContentType.Oid = "1.2.840.113549.1.7.2";
            return contentInfo;
        }
        /// <summary>
        /// Appends one certificate to contentInfo. When they are missing, it first creates the
        /// wrapper and a SignedData with the same absent encapsulated content as CreateSignedData.
        /// The bytes are decoded into a CertificateData before the entry is added.
        /// </summary>
        public static void AddCertificate(ContentInfo contentInfo, byte[] encoded)
        {
            if (contentInfo.Content == null)
            {
                contentInfo.Content = new ContentWrapper();
            }
            // The cast expects any existing Value to be a SignedData or null.
            SignedData signedData = (SignedData)contentInfo.Content.Value;
            if (signedData == null)
            {
                signedData = new SignedData();
                contentInfo.Content.Value = signedData;
                signedData.EncapsulatedContent.ContentType.Oid = "1.2.840.113549.1.7.1";
                signedData.EncapsulatedContent.ContentType.SetPresent(false);
                signedData.EncapsulatedContent.Content.SetPresent(false);
            }
            CertificateEntry entry = new CertificateEntry();
            global::CertificateData certificate = new global::CertificateData();
            certificate.Decode(encoded);
            entry.Data = certificate;
            signedData.Certificates.Add(entry);
        }
        /// <summary>
        /// Returns the encoded root certificate of CertificateList. It returns null when the list
        /// is empty, when no entry qualifies, or when anything throws. Example: for [A, B] where A
        /// issued B, A has no issuer among the others and B names A, so A is returned. A list with
        /// one certificate gives null, because that certificate issued no other entry.
        /// </summary>
        public byte[] GetRootCertificate()
        {
            if (CertificateList.Count() == 0)
            {
                return null;
            }
            try
            {
                // Issuers and subjects are read once into arrays, so the n-by-n comparison below
                // does not parse each certificate again.
                string[] issuers = new string[CertificateList.Count()];
                string[] subjects = new string[CertificateList.Count()];
                for (int i = 0; i < CertificateList.Count(); i++)
                {
                    issuers[i] = GetIssuer(((CertEntry)CertificateList.Get(i)).Certificate);
                    subjects[i] = PkcsHandlerBase.GetSubject(((CertEntry)CertificateList.Get(i)).Certificate);
                }
                // Names are compared exactly. The first entry that has no issuer in the list and
                // issued one of the others is returned.
                for (int i = 0; i < CertificateList.Count(); i++)
                {
                    bool hasIssuer = false;
                    bool isIssuer = false;
                    for (int j = 0; j < CertificateList.Count(); j++)
                    {
                        // Skipping j == i keeps a self-signed entry from counting as its own
                        // issuer.
                        if (j != i)
                        {
                            if (!hasIssuer && issuers[i].Equals(subjects[j]))
                            {
                                hasIssuer = true;
                            }
                            if (!isIssuer && subjects[i].Equals(issuers[j]))
                            {
                                isIssuer = true;
                            }
                        }
                    }
                    if (!hasIssuer && isIssuer)
                    {
                        return GetEncoded(((CertEntry)CertificateList.Get(i)).Certificate);
                    }
                }
                return null;
            }
            catch (System.Exception)
            {
                return null;
            }
        }
    }
}
