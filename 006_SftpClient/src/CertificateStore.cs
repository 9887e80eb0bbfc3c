/*
 * Loads a certificate or key store from bytes in one of several numbered formats: PEM-style text
 * blocks, raw certificates, SSH2 public keys, XML key values, PKCS#11 data and BCFKS data. It
 * keeps the parsed certificates in a shared list and at most one key pair. Load records the
 * passphrase and format and then calls Parse, which picks a branch by store type, appends
 * certificates and, for a lone key, can generate a self-signed certificate. Query methods such as
 * FindMatch, GetKeyInfo, GetPublicKeyPem and GetCertificateChain search that list and key, so Load
 * must run first. A separate static path encodes a key pair in the OpenSSH private-key layout and
 * gets its cipher key and IV from DeriveBcryptKey.
 */
using SftpClient;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using System.Collections;

namespace SftpClient
{
  class CertificateStore : KeyStoreBase, IKeyStore, System.IDisposable
  {
    /// <summary>
    /// The single key pair of the store. Parse overwrites it for each key block it decodes, so when
    /// text holds several key blocks the last one stays. Null means only certificates, or nothing,
    /// were loaded; GetKeyType reports these cases as -1 and 0.
    /// </summary>
    protected internal IKeyPair key = null;
    /// <summary>
    /// Passed as the keyPassword argument to each KeyParser.LB call. Nothing in this class assigns
    /// it after construction, because SetPassword throws.
    /// </summary>
    protected internal string password = "";
    /// <summary>
    /// Holds CertificateEntry objects in load order. Nothing in this class clears it, so a second
    /// Load appends to the first load's entries.
    /// </summary>
    protected internal ObjectList certificates = new ObjectList();
    /// <summary>
    /// Set by FindMatch to the matched certificate's GetAlias text before that text is copied into
    /// the result.
    /// </summary>
    protected internal string subjectName = "";
    /// <summary>
    /// The storeType from the last Load. A value of 22 makes ExportPrivateKey refuse and makes
    /// HasPrivateKey read an attribute instead of the key.
    /// </summary>
    protected internal int format = 0;
    protected internal byte[] data = KeyStoreBase.X;
    protected internal string passphrase = "";
    /// <summary>
    /// Nonempty after a PUBLIC block, an SSH2 public key of type 10 or 13, or a type 18/19 key for
    /// which keyData.q() is false. While it is set, FindMatch describes this key instead of any
    /// matched certificate.
    /// </summary>
    protected internal byte[] publicKeyData = KeyStoreBase.X;
    /// <summary>
    /// Holds result.l() from the last successful FindMatch call.
    /// </summary>
    protected internal byte[] encodedResult = KeyStoreBase.X;
    /// <summary>
    /// Replaced by the KeyData table for types 18/19 and by the loader's table for PKCS#11.
    /// FindMatch replaces it for BCFKS. HasPrivateKey reads a handle entry from it for type 22.
    /// </summary>
    protected internal Hashtable attributes = new Hashtable();
    /// <summary>
    /// Set only by the type 20/21 branch. FindMatch uses it to fetch the key that belongs to the
    /// matched certificate.
    /// </summary>
    KeyStoreLoader loader = null;

    /// <summary>
    /// Creates an empty store; content arrives only through Load.
    /// </summary>
    protected internal CertificateStore() : base(new object())
    {
    }

    /// <summary>
    /// Stores the passphrase and format before parsing, because Parse and its key decoding read the
    /// passphrase field rather than an argument. Calling Load again appends certificates and may
    /// replace the key.
    /// </summary>
    public virtual void Load(int storeType, byte[] storeData, string storePassphrase)
    {
      passphrase = storePassphrase;
      format = storeType;
      data = EncodingUtil.e(storeData);
      Parse(storeType, storeData);
    }

    /// <summary>
    /// Does nothing; the loaded certificates, key and attributes stay in place.
    /// </summary>
    public virtual void Reset()
    {
    }

    void Parse(int storeType, byte[] storeData)
    {
      string text = EncodingUtil.fT(storeData);
      // For these types the bytes are first read as text, passed through KeyParser.f, and the text
      // is rebuilt from the result. storeData is reassigned here, so the raw-certificate branches
      // for types 6 and 8 further down parse the transformed bytes, not the original argument.
      if (storeType == 6 || storeType == 8 || storeType == 13 || storeType == 14 || storeType == 16 || storeType == 18 || storeType == 20)
      {
        storeData = KeyParser.f(text);
        text = EncodingUtil.fV(storeData);
      }

      // Text that EncodingUtil.fG accepts ends parsing here. This return comes before the
      // self-signed fallback at the end, so nothing is added to the store.
      if (EncodingUtil.fG(text))
      {
        return;
      }
      // Types 14 to 21 skip the single-line unwrapping and get no block match; their own branches
      // below handle the text.
      bool structured = storeType == 18 || storeType == 19 || storeType == 16 || storeType == 17 || storeType == 14 || storeType == 15 || storeType == 20 || storeType == 21;
      if (!structured)
      {
        // Only single-line text is passed to KeyParser.VV. An empty result keeps the original
        // text, so a failed unwrap never blanks the input.
        if (text.Contains("\n") == false)
        {
          string unwrapped = KeyParser.VV(text);
          if (unwrapped.Length > 0)
            text = unwrapped;
        }
      }
      // Saved so the check at the end can tell whether this call added any certificate, even when
      // earlier Loads already filled the list.
      int previousCount = certificates.Count;
      ParseResult match;
      if (structured)
        match = new ParseResult("", null);
      else
        match = KeyParser.W.C(text);
      // Each pass handles one matched block. Groups 0, 3, 5, 7, 8 and 9 fill blockText,
      // blockLabel, keyFormat, keyKind, headers and body, and match.h() moves on to the next
      // block.
      if (match.C())
      {
        do
        {
          string blockText = match.p(0);
          string blockLabel = match.p(3);
          string keyFormat = match.p(5);
          string keyKind = match.p(7);
          string headers = match.p(8);
          string body = match.p(9);
          // A block without a label is rejected for types 6 to 9. For types 10 and 13 the format
          // becomes "SSH2 " plus the captured kind, e.g. "SSH2 PUBLIC", which DecodeKey
          // recognizes. The kind is then replaced by PRIVATE or PUBLIC depending only on whether a
          // passphrase was given.
          if (blockLabel == null || blockLabel.Length == 0)
          {
            switch (storeType)
            {
            case 6:
            case 7:
            case 8:
            case 9:
              throw new KeyStoreException(271, "Cannot open certificate store: public key encoding method is unknown.");
            case 10:
            case 13:
              keyFormat = "SSH2 " + keyKind;
              break;
            }
            if (passphrase != null && passphrase.Length > 0)
              keyKind = "PRIVATE";
            else
              keyKind = "PUBLIC";
          }
          // A CERTIFICATE label sends the body to the certificate list, with its alias from
          // GetAlias. Any other label is decoded as a key, and a PUBLIC block also keeps its whole
          // block text as publicKeyData, which changes what FindMatch reports.
          if (blockLabel != null && EncodingUtil.Vk(blockLabel, "CERTIFICATE"))
          {
            CertificateEntry entry = new CertificateEntry();
            entry.X = ParseCertificate(KeyParser.l(EncodingUtil.fW(body)));
            entry.f = GetAlias(entry.X);
            certificates.Add(entry);
          }
          else
          {
            if (EncodingUtil.Vk(keyKind, "PUBLIC"))
              publicKeyData = EncodingUtil.fW(blockText);
            key = DecodeKeyText(body, passphrase, headers, keyKind, keyFormat, password);
          }
        }
        while (match.h());
      }
      else if (storeType == 8 || storeType == 9)
      {
        // No block matched, so types 8 and 9 read the bytes as one certificate. A parse failure is
        // rethrown with the inner exception attached.
        try
        {
          CertificateEntry entry = new CertificateEntry();
          entry.X = ParseCertificate(KeyParser.l(storeData));
          entry.f = GetAlias(entry.X);
          certificates.Add(entry);
        }
        catch (KeyStoreException ex)
        {
          throw new KeyStoreException(ex, 271, "Invalid certificate.");
        }
      }
      else if (storeType == 13 || storeType == 10)
      {
        // If KeyParser.P matches, its group 6 replaces the bytes; otherwise the bytes are used as
        // they came. Either way they are recorded as publicKeyData and decoded as an SSH2 PUBLIC
        // key.
        match = KeyParser.P.C(text);
        if (match.C())
        {
          text = match.p(6);
          storeData = EncodingUtil.fM(text);
        }
        publicKeyData = storeData;
        key = DecodeKey(storeData, "", "", "PUBLIC", "SSH2 PUBLIC", password);
      }
      else if (storeType == 14 || storeType == 15)
      {
        // Types 14 and 15 fill a KeyData from the text and passphrase and build the key from it;
        // no certificate is added in this branch.
        KeyData keyData = new KeyData();
        KeyParser.C(keyData, text, passphrase);
        key = KeyParser.LB(keyData, password);
      }
      else if (storeType == 16 || storeType == 17)
      {
        // Only text containing one of the three element names is handed to the XML reader. Other
        // text, and XML that yields neither certificates nor keys, raise the same error.
        // Certificates go straight into the shared list, and only the first key found becomes the
        // store key.
        if (text.IndexOf("DSAKeyValue", System.StringComparison.Ordinal) >= 0 || text.IndexOf("RSAKeyValue", System.StringComparison.Ordinal) >= 0 || text.IndexOf("X509Data", System.StringComparison.Ordinal) >= 0)
        {
          XmlKeyReader reader = new XmlKeyReader(null, new object());
          reader.i(true);
          reader.S(text);
          ObjectList keys = new ObjectList();
          ReadXmlNode(reader.A, password, certificates, keys);
          if (certificates.Count <= 0 && keys.Count <= 0)
            throw new KeyStoreException(271, "Cannot open certificate store: XML encoding method is unknown.");
          if (keys.Count > 0)
            key = (IKeyPair)keys[0];
        }
        else
        {
          throw new KeyStoreException(271, "Cannot open certificate store: XML encoding method is unknown.");
        }
      }
      else if (storeType == 19 || storeType == 18)
      {
        // Types 18 and 19 replace the attribute table with the KeyData table. When keyData.q() is
        // false they also derive publicKeyData from KeyParser.Wu under the PUBLIC KEY label.
        KeyData keyData = new KeyData();
        KeyParser.LQ(keyData, text);
        attributes = keyData.X;
        if (!keyData.q())
          publicKeyData = EncodingUtil.b(EncodingUtil.fD(KeyParser.Wu(keyData)), "PUBLIC KEY");
        key = KeyParser.LB(keyData, password);
      }
      else if (storeType == 7 || storeType == 6)
      {
        // Types 6 and 7 with no block match read the bytes as one certificate. A failure is
        // replaced by a generic read error without the inner exception.
        try
        {
          CertificateEntry entry = new CertificateEntry();
          entry.X = ParseCertificate(KeyParser.l(storeData));
          entry.f = GetAlias(entry.X);
          certificates.Add(entry);
        }
        catch (KeyStoreException)
        {
          string message = "Cannot open certificate store: could not read store data.";
          throw new KeyStoreException(271, message);
        }
      }
      else if (storeType == 22)
      {
        try
        {
          // For PKCS#11, missing key data from the loader is an error, while a certificate is
          // optional. Any KeyStoreException in this block, including the one thrown here, leaves
          // as the generic PKCS#11 message.
          KeyStoreLoader pkcs11Loader = new KeyStoreLoader();
          pkcs11Loader.C(storeData, passphrase);
          if (pkcs11Loader.Mp() == null) throw new KeyStoreException("Invalid PKCS#11 certificate data");
          if (pkcs11Loader.C() != null)
          {
            CertificateEntry entry = new CertificateEntry();
            entry.X = pkcs11Loader.C().o;
            entry.f = GetAlias(entry.X);
            certificates.Add(entry);
          }
          if (pkcs11Loader.Mp() != null)
          {
            key = KeyParser.LB(pkcs11Loader.Mp(), password);
            attributes = pkcs11Loader.Mp().X;
          }
        }
        catch (KeyStoreException)
        {
          string message = "Cannot open certificate store: Invalid PKCS#11 certificate data.";
          throw new KeyStoreException(271, message);
        }
      }
      else if (storeType == 21 || storeType == 20)
      {
        try
        {
          // For BCFKS the loader is kept in the field, and each entry it lists becomes a
          // certificate. No key is set here; FindMatch fetches it once a certificate is matched.
          loader = new KeyStoreLoader();
          loader.C(storeData, passphrase);
          if (loader.Mp() == null) throw new KeyStoreException("Invalid BCFKS certificate data");
          ObjectList entries = loader.My();
          for (int index = 0; index < entries.Count; index++)
          {
            BcfksEntry bcfksEntry = (BcfksEntry)entries[index];
            CertificateEntry entry = new CertificateEntry();
            entry.X = bcfksEntry.o;
            entry.f = GetAlias(bcfksEntry.o);
            certificates.Add(entry);
          }
        }
        catch (KeyStoreException)
        {
          string message = "Cannot open certificate store: Invalid BCFKS certificate data.";
          throw new KeyStoreException(271, message);
        }
      }
      else
      {
        // Any store type not handled above is rejected.
        string message = "Cannot open certificate store: could not read store data.";
        throw new KeyStoreException(271, message);
      }
      // If this call added no certificate but key.T() is non-null, a self-signed certificate is
      // generated, so alias, thumbprint and chain queries still have an entry. entry.A is set to
      // true only for this generated entry.
      if (certificates.Count == previousCount && key != null && key.T() != null)
      {
        CertificateEntry entry = new CertificateEntry();
        entry.X = CreateSelfSignedCert(key);
        entry.f = GetAlias(entry.X);
        entry.A = true;
        certificates.Add(entry);
      }
    }

    /// <summary>
    /// Builds KeyData from the pair and requests a certificate with subject "CN=pem_key_" plus
    /// EncodingUtil.a(). A CryptographicException is rethrown as a KeyStoreException, so callers of
    /// Parse deal with one exception type.
    /// </summary>
    static X509Cert CreateSelfSignedCert(IKeyPair keyPair)
    {
      X509Cert cert = new X509Cert();
      KeyData keyData = new KeyData();
      KeyParser.LD(keyData, keyPair);
      try
      {
        cert.c = KeyParser.D(keyData, "CN=pem_key_" + EncodingUtil.a(), 1, 0, 365, null, null, "SHA1");
      }
      catch (System.Security.Cryptography.CryptographicException ex)
      {
        throw new KeyStoreException(ex);
      }
      return cert;
    }

    /// <summary>
    /// Wraps raw bytes in an X509Cert through cert.u. Failures propagate, and the Parse branches
    /// replace them with their own messages.
    /// </summary>
    static X509Cert ParseCertificate(byte[] certData)
    {
      X509Cert cert = new X509Cert();
      cert.u(certData);
      return cert;
    }

    /// <summary>
    /// Walks the XML depth first. An X509Data node adds at most one certificate from its
    /// X509Certificate child, and each RSAKeyValue or DSAKeyValue node adds one key. Nodes matched
    /// this way are not descended into.
    /// </summary>
    static void ReadXmlNode(XmlNode node, string keyPassword, ObjectList certList, ObjectList keyList)
    {
      if (node == null) return;
      if (node.a("X509Data"))
      {
        XmlNode certNode = node.y("X509Certificate");
        if (certNode != null)
        {
          CertificateEntry entry = new CertificateEntry();
          entry.X = ParseCertificate(EncodingUtil.V(certNode.u()));
          entry.f = GetAlias(entry.X);
          certList.Add(entry);
        }
      }
      else if (node.a("RSAKeyValue"))
      {
        // The RSA KeyData gets iex 1, the same number that key.R() reports as RSA in FindMatch.
        // Children are matched by name and unknown children are ignored, so components may appear
        // in any order.
        KeyData rsaData = new KeyData();
        rsaData.iex = 1;
        for (int index = 0; index < node.C(); index++)
        {
          XmlNode child = node.u(index);
          if (child.a("Modulus"))
            rsaData.f.Modulus = EncodingUtil.V(child.u());
          else if (child.a("Exponent"))
            rsaData.f.Exponent = EncodingUtil.V(child.u());
          else if (child.a("D"))
            rsaData.f.D = EncodingUtil.V(child.u());
          else if (child.a("P"))
            rsaData.f.P = EncodingUtil.V(child.u());
          else if (child.a("Q"))
            rsaData.f.Q = EncodingUtil.V(child.u());
          else if (child.a("InverseQ"))
            rsaData.f.InverseQ = EncodingUtil.V(child.u());
        }
        keyList.Add(KeyParser.LB(rsaData, keyPassword));
      }
      else if (node.a("DSAKeyValue"))
      {
        // Follows the RSA scheme, with iex 2 and the DSA component names.
        KeyData dsaData = new KeyData();
        dsaData.iex = 2;
        for (int index = 0; index < node.C(); index++)
        {
          XmlNode child = node.u(index);
          if (child.a("P"))
            dsaData.iey.P = EncodingUtil.V(child.u());
          else if (child.a("Q"))
            dsaData.iey.Q = EncodingUtil.V(child.u());
          else if (child.a("G"))
            dsaData.iey.G = EncodingUtil.V(child.u());
          else if (child.a("Y"))
            dsaData.iey.Y = EncodingUtil.V(child.u());
          else if (child.a("X"))
            dsaData.iey.X = EncodingUtil.V(child.u());
        }
        keyList.Add(KeyParser.LB(dsaData, keyPassword));
      }
      else
      {
        // Recursion shares the two lists, so certificates and keys are collected in document
        // order, and Parse keeps the first key.
        for (int index = 0; index < node.C(); index++)
        {
          ReadXmlNode(node.u(index), keyPassword, certList, keyList);
        }
      }
    }

    /// <summary>
    /// Converts the body with EncodingUtil.fW and hands it to the shared decoder.
    /// </summary>
    static IKeyPair DecodeKeyText(string body, string keyPassphrase, string headers, string keyKind, string keyFormat, string keyPassword)
    {
      return DecodeKey(EncodingUtil.fW(body), keyPassphrase, headers, keyKind, keyFormat, keyPassword);
    }

    /// <summary>
    /// Scans the block headers for DEK-Info, then dispatches on keyFormat in a fixed order: SSH2
    /// encrypted private, SSH2 public, the other private formats, and finally public formats
    /// rewrapped as text. A null result from any path becomes an unknown-format error.
    /// </summary>
    static IKeyPair DecodeKey(byte[] keyBytes, string keyPassphrase, string headers, string keyKind, string keyFormat, string keyPassword)
    {
      byte[] iv = null;
      string cipherName = null;
      bool isPrivate = keyKind != null && EncodingUtil.Vk(keyKind, "PRIVATE");
      IKeyPair result = null;
      KeyData keyData = new KeyData();
      // Parses "Name: value" header lines while a colon remains after pos. A backslash directly
      // followed by a line break continues the value on the next line. The scanning indexes
      // headers without bounds checks, so each value must end with a line break.
      if (headers != null && headers.Length > 0)
      {
        int pos = 0;
        while (headers.IndexOf(':', pos) > 0)
        {
          string name = "";
          string value = "";
          while (headers[pos] != ':')
          {
            name += headers[pos].ToString();
            pos++;
          }
          while (headers[pos] == ':' || headers[pos] == ' ') pos++;
          while (headers[pos] != '\r' && headers[pos] != '\n')
          {
            if (headers[pos] == '\\' && headers.Length > pos + 1 && (headers[pos + 1] == '\n' || headers[pos + 1] == '\r'))
            {
              while (headers[pos] != '\n') pos++;
              pos++;
            }
            value += headers[pos].ToString();
            pos++;
          }
          while (headers[pos] == ' ' || headers[pos] == '\r' || headers[pos] != '\n') pos++;
          pos++;
          name = name.Trim();
          value = value.Trim();
          // Only the first two comma-separated DEK-Info fields are used. The first is the cipher
          // name, and the second becomes the IV through EncodingUtil.p(8, ...).
          if (EncodingUtil.Vk(name, "DEK-Info"))
          {
            string[] parts = EncodingUtil.Wr(value, ",", true);
            cipherName = parts[0];
            iv = EncodingUtil.p(8, EncodingUtil.fW(parts[1]));
          }
        }
      }
      // The SSH2 formats ignore cipherName and iv and go through KeyParser.S or KeyParser.LG.
      if (EncodingUtil.Vk(keyFormat, "SSH2 ENCRYPTED PRIVATE"))
      {
        KeyParser.S(keyData, keyBytes, keyPassphrase);
        result = KeyParser.LB(keyData, keyPassword);
      }
      else if (EncodingUtil.Vk(keyFormat, "SSH2 PUBLIC"))
      {
        KeyParser.LG(keyData, keyBytes);
        result = KeyParser.LB(keyData, keyPassword);
      }
      else if (isPrivate)
      {
        // Private bytes first pass through KeyParser.l. Without DEK-Info, the PRIVATE and
        // ENCRYPTED PRIVATE formats use KeyParser.w, with a flag saying which of the two it is.
        // OPENSSH PRIVATE has its own path, and any other private format is run through
        // KeyParser.q with the header cipher and IV.
        keyBytes = KeyParser.l(keyBytes);
        if ((cipherName == null) && (iv == null) && (EncodingUtil.Vk(keyFormat, "ENCRYPTED PRIVATE") || EncodingUtil.Vk(keyFormat, "PRIVATE")))
        {
          KeyParser.w(keyData, keyBytes, false, EncodingUtil.Vk(keyFormat, "ENCRYPTED PRIVATE"), keyPassphrase);
          result = KeyParser.LB(keyData, keyPassword);
        }
        else if (EncodingUtil.Vk(keyFormat, "OPENSSH PRIVATE"))
        {
          result = DecodeOpenSshKey(keyBytes, keyPassphrase, keyPassword);
        }
        else
        {
          keyBytes = KeyParser.q(keyBytes, keyPassphrase, cipherName, iv, false);
          // The RSA, DSA and EC format names give keyType 1, 2 and 3, and an unknown name leaves
          // 0. The bytes were already run through the passphrase, so a decoding failure is
          // reported as an incorrect password.
          int keyType = 0;
          if (EncodingUtil.Vk(keyFormat, "RSA PRIVATE"))
          {
            keyType = 1;
          }
          else if (EncodingUtil.Vk(keyFormat, "DSA PRIVATE"))
          {
            keyType = 2;
          }
          else if (EncodingUtil.Vk(keyFormat, "EC PRIVATE"))
          {
            keyType = 3;
          }
          try
          {
            KeyParser.d(keyData, keyType, keyBytes);
          }
          catch (KeyStoreException)
          {
            throw new KeyStoreException(280, "Error decoding key: Password was incorrect.");
          }
          result = KeyParser.LB(keyData, keyPassword);
        }
      }
      else
      {
        // Public bytes are rewrapped under the label matching the format and parsed as text by
        // KeyParser.LH. An unrecognized format leaves pem empty.
        string pem = "";
        if (EncodingUtil.Vk(keyFormat, "RSA PUBLIC"))
        {
          pem = EncodingUtil.fV(EncodingUtil.h(keyBytes, "RSA PUBLIC KEY"));
        }
        else if (EncodingUtil.Vk(keyFormat, "DSA PUBLIC"))
        {
          pem = EncodingUtil.fV(EncodingUtil.h(keyBytes, "DSA PUBLIC KEY"));
        }
        else if (EncodingUtil.Vk(keyFormat, "EC PUBLIC"))
        {
          pem = EncodingUtil.fV(EncodingUtil.h(keyBytes, "EC PUBLIC KEY"));
        }
        else if (EncodingUtil.Vk(keyFormat, "PUBLIC"))
        {
          pem = EncodingUtil.fV(EncodingUtil.h(keyBytes, "PUBLIC KEY"));
        }
        KeyParser.LH(keyData, pem);
        result = KeyParser.LB(keyData, keyPassword);
      }
      // KeyParser.LB returning null in any branch, public ones included, is reported here as an
      // unknown private key format.
      if (result == null)
      {
        string message = "Cannot open certificate store: the private key format is unknown.";
        throw new KeyStoreException(271, message);
      }
      return result;
    }

    /// <summary>
    /// Returns the table that Parse or FindMatch last assigned. It stays empty until a type 18/19,
    /// PKCS#11 or BCFKS load.
    /// </summary>
    public System.Collections.Hashtable GetAttributes()
    {
      return attributes;
    }

    internal static void DeriveBcryptKey(string keyPassword, string kdfName, byte[] salt, int rounds, byte[] cipherKey, byte[] iv)
    {
      // Any KDF name other than bcrypt leaves cipherKey and iv untouched.
      if (EncodingUtil.Vk(kdfName, "bcrypt"))
      {
        // Refused while KeyStoreBase.D is set.
        if (KeyStoreBase.D) throw new System.Security.Cryptography.CryptographicException("OpenSSH formatted keys are not supported in FIPS compliance mode.");
        // The 48 output bytes are split into a 32-byte cipher key and a 16-byte IV. With stride =
        // (48 + 31) / 32 = 2 and blockLength = (48 + 1) / 2 = 24, block bytes 0..23 go to output
        // positions 0, 2, ..., 46 for counter 1 and to 1, 3, ..., 47 for counter 2.
        byte[] output = new byte[48];
        byte[] block = new byte[32];
        byte[] temp = new byte[32];
        int remaining = 48;
        int stride = (remaining + 32 - 1) / 32;
        int blockLength = (remaining + stride - 1) / stride;
        int totalLength = remaining;
        // The password is hashed with SHA-512 once and that hash is reused. Each output block
        // starts by hashing the salt followed by a 4-byte counter.
        System.Security.Cryptography.HashAlgorithm hash = CryptoFactory.S("sha512");
        hash.Initialize();
        byte[] passwordBytes = EncodingUtil.fW(keyPassword);
        hash.TransformFinalBlock(passwordBytes, 0, passwordBytes.Length);
        byte[] passwordHash = CryptoFactory.q(hash);
        byte[] saltWithCount = new byte[salt.Length + 4];
        DictionaryUtil.p(salt, 0, saltWithCount, 0, salt.Length);
        int counter = 1;
        while (remaining > 0)
        {
          // Counter bytes are written most significant first; for example, counter 2 appends 00 00
          // 00 02 after the salt.
          saltWithCount[salt.Length] = (byte)((counter & 0xFF000000L) >> 24);
          saltWithCount[salt.Length + 1] = (byte)((counter & 0x00FF0000) >> 16);
          saltWithCount[salt.Length + 2] = (byte)((counter & 0x0000FF00) >> 8);
          saltWithCount[salt.Length + 3] = (byte)(counter & 0x000000FF);
          hash.Initialize();
          hash.TransformFinalBlock(saltWithCount, 0, saltWithCount.Length);
          byte[] saltHash = CryptoFactory.q(hash);
          XorUtil.oL(passwordHash, saltHash, block);
          System.Array.Copy(block, 0, temp, 0, temp.Length);
          // Each extra round hashes temp again, combines the result with passwordHash into temp
          // through XorUtil.oL and XORs temp into block. With rounds of 1 or less the loop body
          // never runs.
          for (int round = 1; round < rounds; round++)
          {
            hash.Initialize();
            hash.TransformFinalBlock(temp, 0, temp.Length);
            saltHash = CryptoFactory.q(hash);
            XorUtil.oL(passwordHash, saltHash, temp);
            for (int i = 0; i < 32; i++)
            {
              block[i] ^= temp[i];
            }
          }
          // used starts at the planned length and drops to i if a target index passes the end.
          // remaining therefore shrinks by exactly the bytes written: 48, then 24, then 0.
          int used = blockLength;
          blockLength = blockLength > remaining ? remaining : blockLength;
          for (int i = 0; i < blockLength; i++)
          {
            int target = i * stride + (counter - 1);
            if (!(target < totalLength))
            {
              used = i;
              break;
            }
            output[target] = block[i];
          }
          remaining -= used;
          counter++;
        }
        // cipherKey takes the output bytes from index 0 and iv takes them from index 32. The
        // 32-byte and 16-byte arrays passed by EncodeOpenSshKey use all 48 bytes.
        System.Array.Copy(output, 0, cipherKey, 0, cipherKey.Length);
        System.Array.Copy(output, 32, iv, 0, iv.Length);
      }
    }

    /// <summary>
    /// Passes the bytes and passphrase to KeyParser.l, then builds the pair with the separate key
    /// password.
    /// </summary>
    static IKeyPair DecodeOpenSshKey(byte[] keyBytes, string keyPassphrase, string keyPassword)
    {
      KeyData keyData = new KeyData();
      KeyParser.l(keyData, keyBytes, keyPassphrase);
      return KeyParser.LB(keyData, keyPassword);
    }

    /// <summary>
    /// Same as EncodeOpenSshKey with aes256-cbc and 16 rounds.
    /// </summary>
    public static byte[] EncodeOpenSsh(IKeyPair keyPair, string keyPassword, string comment)
    {
      return EncodeOpenSshKey(keyPair, keyPassword, comment, "aes256-cbc", 16);
    }

    /// <summary>
    /// Writes the magic text, the cipher and KDF names, the KDF options, the value 1 and the public
    /// blob, then the private section padded to 16 bytes and encrypted when a password is used.
    /// Rounds of zero or less fall back to 16, a password that EncodingUtil.fG accepts switches
    /// both names to "none", and any cipher other than aes256-cbc is refused.
    /// </summary>
    public static byte[] EncodeOpenSshKey(IKeyPair keyPair, string keyPassword, string comment, string cipherName, int rounds)
    {
      string kdfName = "bcrypt";
      if (rounds <= 0)
        rounds = 16;
      if (EncodingUtil.fG(keyPassword))
      {
        cipherName = "none";
        kdfName = "none";
      }
      else if (EncodingUtil.fG(cipherName))
      {
        cipherName = "aes256-cbc";
      }
      else if (!EncodingUtil.Vk(cipherName, "aes256-cbc"))
      {
        throw new KeyStoreException(283, "Cannot encode certificate: unsupported encryption algorithm " + cipherName);
      }
      // Both stay zero when the KDF is none; only the aes256-cbc step reads them.
      byte[] cipherKey = new byte[32];
      byte[] iv = new byte[16];
      int blockSize = 16;
      ReaderBase writer = new ReaderBase();
      writer.y("openssh-key-v1");
      writer.CJ(cipherName);
      writer.CJ(kdfName);
      try
      {
        if (EncodingUtil.Vk(kdfName, "bcrypt"))
        {
          // A new 16-byte salt comes from CryptoFactory.l on each call. Salt and rounds are
          // written as the KDF options so that the same key and IV can be derived again from the
          // password.
          byte[] salt = new byte[16];
          CryptoFactory.l(salt);
          DeriveBcryptKey(keyPassword, kdfName, salt, rounds, cipherKey, iv);
          ReaderBase kdfOptions = new ReaderBase();
          kdfOptions.Ch(salt);
          kdfOptions.CQ(rounds);
          writer.Ch(kdfOptions.V());
        }
        else if (EncodingUtil.Vk(kdfName, "none"))
        {
          // With no KDF, an empty string takes the place of the options.
          writer.CJ("");
        }
        writer.CQ(1);
        // The same random 32-bit value is written twice at the start of the private section. Equal
        // values after decryption show that the password was right.
        byte[] checkBytes = new byte[4];
        using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
        {
          rng.GetBytes(checkBytes);
        }
        int checkInt = System.BitConverter.ToInt32(checkBytes, 0);
        ReaderBase publicBlob = new ReaderBase();
        ReaderBase privateBlob = new ReaderBase();
        privateBlob.CQ(checkInt);
        privateBlob.CQ(checkInt);
        // The key type decides both blobs. In each branch the public blob is written to the header
        // before the private section continues, because the public key is stored outside the
        // encrypted part.
        int keyType = keyPair.R();
        if (keyType == 1)
        {
          RsaKey rsa = (RsaKey)keyPair;
          publicBlob.CJ("ssh-rsa");
          publicBlob.Ch(rsa.k.u());
          publicBlob.Ch(rsa.A.u());
          writer.Ch(publicBlob.V());
          privateBlob.CJ("ssh-rsa");
          privateBlob.Ch(rsa.A.u());
          privateBlob.Ch(rsa.k.u());
          privateBlob.Ch(rsa.F.u());
          privateBlob.Ch(rsa.V.u());
          privateBlob.Ch(rsa.T.u());
          privateBlob.Ch(rsa.j.u());
        }
        else if (keyType == 2)
        {
          publicBlob.CJ("");
          DsaKey dsa = (DsaKey)keyPair;
          publicBlob.Ch(dsa.r.u());
          publicBlob.Ch(dsa.e.u());
          publicBlob.Ch(dsa.K.u());
          publicBlob.Ch(dsa.V.u());
          writer.Ch(publicBlob.V());
          privateBlob.CJ("");
          privateBlob.Ch(dsa.r.u());
          privateBlob.Ch(dsa.e.u());
          privateBlob.Ch(dsa.K.u());
          privateBlob.Ch(dsa.V.u());
          privateBlob.Ch(dsa.iev.u());
        }
        else if (keyType == 3)
        {
          // Curve index 0, 1 or 2 selects nistp256, nistp384 or nistp521, and any other index is
          // refused. One point byte string, built from ec.I and ec.o, goes into both blobs, and
          // ec.iew follows it in the private section.
          EcKey ec = (EcKey)keyPair;
          int curve = ec.M;
          string curveName;
          if (curve == 0)
          {
            publicBlob.CJ("ecdsa-sha2-nistp256");
            privateBlob.CJ("ecdsa-sha2-nistp256");
            curveName = "nistp256";
          }
          else if (curve == 1)
          {
            publicBlob.CJ("ecdsa-sha2-nistp384");
            privateBlob.CJ("ecdsa-sha2-nistp384");
            curveName = "nistp384";
          }
          else if (curve == 2)
          {
            publicBlob.CJ("ecdsa-sha2-nistp521");
            privateBlob.CJ("ecdsa-sha2-nistp521");
            curveName = "nistp521";
          }
          else
          {
            throw new KeyStoreException(283, "Unsupported algorithm.");
          }
          EcPointCodec codec = new EcPointCodec();
          codec.k = curve;
          codec.hzk = EcPointCodec.K(ec.I.u(), codec.x());
          codec.hzl = EcPointCodec.K(ec.o.u(), codec.x());
          byte[] point = codec.T(false);
          publicBlob.CJ(curveName);
          publicBlob.Ch(point);
          writer.Ch(publicBlob.V());
          privateBlob.CJ(curveName);
          privateBlob.Ch(point);
          privateBlob.Ch(ec.iew.u());
        }
        else if (keyType == 4)
        {
          // Uses ssh-ed25519 when ed.V is 3 and ssh-ed448 otherwise. The private part holds the
          // name, the public bytes, and one string of the private bytes followed by the public
          // bytes; it is built in edBlob and appended through privateBlob.e.
          EdKey ed = (EdKey)keyPair;
          byte[] publicBytes = ((EdPublicKey)((IKeyPair)ed).V()).d();
          string algorithmName = ed.V == 3 ? "ssh-ed25519" : "ssh-ed448";
          publicBlob.CJ(algorithmName);
          publicBlob.Ch(publicBytes);
          writer.Ch(publicBlob.V());
          byte[] privateBytes = ((EdPrivateKey)((IKeyPair)ed).T()).a();
          ReaderBase edBlob = new ReaderBase();
          edBlob.CJ(algorithmName);
          edBlob.Ch(publicBytes);
          byte[] combined = new byte[privateBytes.Length + publicBytes.Length];
          ArrayUtil.T(privateBytes, 0, combined, 0, privateBytes.Length);
          ArrayUtil.T(publicBytes, 0, combined, privateBytes.Length, publicBytes.Length);
          edBlob.Ch(combined);
          privateBlob.e(edBlob.V());
        }
        else
        {
          throw new KeyStoreException("Unsupported key algorithm.");
        }
        privateBlob.CJ(comment);
        // The padding always lies between 1 and 16 bytes. For example, if privateBlob.T() returns
        // 100, then 100 % 16 = 4 and bytes 1..12 are appended; a length that is a multiple of 16
        // gets a full block of 1..16.
        int paddingLength = blockSize - privateBlob.T() % blockSize;
        byte[] padding = new byte[paddingLength];
        for (int i = 0; i < paddingLength; i++)
        {
          padding[i] = (byte)(i + 1);
        }
        privateBlob.e(padding);
        byte[] payload = privateBlob.V();
        // PaddingMode.None works only because the padding above already made the section a
        // multiple of 16 bytes. With cipher none the padded bytes are written unencrypted.
        if (EncodingUtil.Vk(cipherName, "aes256-cbc"))
        {
          SymmetricAlgorithm aes = CryptoFactory.V("aes");
          CryptoFactory.d(aes, CipherMode.CBC);
          CryptoFactory.g(aes, PaddingMode.None);
          ICryptoTransform encryptor = aes.CreateEncryptor(cipherKey, iv);
          try
          {
            payload = encryptor.TransformFinalBlock(payload, 0, payload.Length);
          }
          catch (System.Exception ex)
          {
            throw new KeyStoreException(283, KeyStoreException.g(ex));
          }
        }
        writer.Ch(payload);
      }
      catch (CryptographicException ex)
      {
        throw new KeyStoreException(271, "Failed to encode OpenSSH private key: " + KeyStoreException.g(ex));
      }
      return writer.V();
    }

    /// <summary>
    /// Issuer, serial and alias are empty, so FindMatch uses only the thumbprint branch.
    /// </summary>
    public virtual StoreParams GetEntry(string thumbprint)
    {
      return FindMatch("", "", "", null, thumbprint);
    }
    /// <summary>
    /// Both values must be nonempty. Otherwise FindMatch falls through to alias matching with an
    /// empty alias, where the substring test accepts the first entry.
    /// </summary>
    public virtual StoreParams FindEntry(string issuer, string serial)
    {
      return FindMatch(issuer, serial, "", null, null);
    }
    /// <summary>
    /// Goes through the alias branch, where the alias and the public key bytes can each select an
    /// entry.
    /// </summary>
    public virtual StoreParams FindEntryByKey(string alias, byte[] keyBytes)
    {
      return FindMatch("", "", alias, keyBytes, null);
    }

    /// <summary>
    /// Finds a certificate by thumbprint, by issuer and serial, or by alias and key bytes, then
    /// builds a StoreParams. A loaded public key text takes priority over any match in the result.
    /// Only the thumbprint, "*" and exact-alias cases stop early.
    /// </summary>
    protected internal virtual StoreParams FindMatch(string issuer, string serial, string alias, byte[] keyBytes, string thumbprint)
    {
      CertificateEntry found = null;
      // Lowercased once before the loop, so each per-entry hash is compared against the same text.
      if (thumbprint != null) thumbprint = thumbprint.ToLower(CultureInfo.InvariantCulture);
      for (int index = 0; index < certificates.Count; index++)
      {
        CertificateEntry entry = (CertificateEntry)certificates[index];
        if (thumbprint != null && thumbprint.Length > 0)
        {
          string entryHash = "";
          // The hash is chosen by length: 32, 40 and 64 characters, the hex sizes of MD5, SHA-1
          // and SHA-256, select entry.p(), entry.a() and entry.d(). Any other nonempty length
          // throws.
          if (thumbprint.Length == 32)
          {
            entryHash = entry.p();
          }
          else if (thumbprint.Length == 40)
          {
            entryHash = entry.a();
          }
          else if (thumbprint.Length == 64)
          {
            entryHash = entry.d();
          }
          else
          {
            throw new KeyStoreException(272, "Unsupported thumbprint hash algorithm.");
          }
          if (entryHash.Equals(thumbprint))
          {
            found = entry;
            break;
          }
        }
        else if (issuer.Length > 0 && serial.Length > 0)
        {
          string entryIssuer = GetIssuerName(entry.X);
          string entrySerial = GetThumbprint(entry.X);
          // The issuer must match exactly, while the serial from GetThumbprint is compared
          // case-insensitively. There is no break, so the last matching entry wins.
          if (entryIssuer.Equals(issuer) && entrySerial.ToUpper(CultureInfo.InvariantCulture).Equals(serial.ToUpper(CultureInfo.InvariantCulture)))
          {
            found = entry;
          }
        }
        else
        {
          string entryAlias = GetAlias(entry.X);
          // Order of priority: "*" takes the first entry, and an exact or KeyParser.TC-normalized
          // alias match stops the search. A case-insensitive substring match counts only while
          // nothing is chosen, and a public key byte match replaces any earlier pick.
          if (alias.Equals("*"))
          {
            found = entry;
            break;
          }
          else if (EncodingUtil.Vk(entryAlias, alias) || EncodingUtil.Vk(KeyParser.TC(entryAlias), KeyParser.TC(alias)))
          {
            found = entry;
            break;
          }
          if (found == null && (entryAlias.ToLower(CultureInfo.InvariantCulture).IndexOf(alias.ToLower(CultureInfo.InvariantCulture), System.StringComparison.Ordinal) > -1 || KeyParser.TC(entryAlias).ToLower(CultureInfo.InvariantCulture).IndexOf(KeyParser.TC(alias.ToLower(CultureInfo.InvariantCulture)), System.StringComparison.Ordinal) > -1))
          {
            found = entry;
          }
          if (EncodingUtil.u(keyBytes, GetPublicKeyBytes(entry.X)))
          {
            found = entry;
          }
        }
      }
      StoreParams result = new StoreParams();
      // When a public key text was loaded, the result describes that key: the algorithm name comes
      // from key.R() (1 RSA_RSA, 2 X957_DSA, 3 IdEcPublicKey, 4 EdDSA), and the three fingerprints
      // are taken over the key bytes.
      if (publicKeyData != null && publicKeyData.Length != 0)
      {
        result.i(publicKeyData);
        if (key.R() == 1)
        {
          result.K("RSA_RSA");
        }
        else if (key.R() == 2)
        {
          result.K("X957_DSA");
        }
        else if (key.R() == 3)
        {
          result.K("IdEcPublicKey");
        }
        else if (key.R() == 4)
        {
          result.K("EdDSA");
        }
        byte[] rawKey = KeyStoreBase.X;
        // The stored bytes can be block text from a PUBLIC block or raw SSH2 bytes. The block
        // pattern decides whether KeyParser.m or KeyParser.l extracts the bytes to fingerprint.
        ParseResult pemMatch = KeyParser.W.C(EncodingUtil.fl(publicKeyData));
        if (!pemMatch.C())
        {
          rawKey = KeyParser.l(publicKeyData);
        }
        else
        {
          rawKey = KeyParser.m(publicKeyData);
        }
        result.n(KeyParser.Z("MD5", rawKey));
        result.j(KeyParser.Z("SHA1", rawKey));
        result.Z(KeyParser.Z("SHA256", rawKey));
        if (key != null)
        {
          result.V(key.vW());
        }
      }
      else if (found != null)
      {
        subjectName = GetAlias(found.X);
        // BCFKS stores pick their key only at this point: the loader is pointed at the matched
        // subject name, and the store key and attributes are replaced by what it returns.
        if (loader != null)
        {
          loader.f(subjectName);
          key = KeyParser.LB(loader.Mp(), password);
          attributes = loader.Mp().X;
        }
        // The certificate fingerprints are computed over the same bytes that result.i receives.
        byte[] certBytes = GetPublicKeyBytes(found.X);
        result.i(certBytes);
        result.u(GetNotBefore(found.X));
        result.p(GetNotAfter(found.X));
        result.l(GetExtensions(found.X));
        result.y(GetIssuerName(found.X));
        result.C(GetSubjectName(found.X));
        result.S(found.f);
        result.K(GetSerialNumber(found.X));
        result.V(GetKeyUsage(found.X));
        result.R(GetThumbprint(found.X));
        result.g(GetSignatureAlgorithm(found.X));
        result.e(subjectName);
        result.f(GetAliasText(found.X));
        result.n(KeyParser.Z("MD5", certBytes));
        result.j(KeyParser.Z("SHA1", certBytes));
        result.Z(KeyParser.Z("SHA256", certBytes));
        result.MC(GetCertVersion(found.X));
        result.Mf(found.M);
        result.Mi(found.A);
      }
      else if (key == null)
      {
        // A loaded key without a matching certificate returns a mostly empty result; only having
        // neither a match nor a key throws.
        throw new KeyStoreException(272, "Cannot find specified certificate.");
      }
      // The encoded form is stored on each call that returns.
      encodedResult = result.l();
      return result;
    }

    /// <summary>
    /// Changing the password is not supported and always throws.
    /// </summary>
    public virtual void SetPassword(string newPassword)
    {
      throw new KeyStoreException(702, "Not implemented.");
    }

    /// <summary>
    /// These bytes serve as the body of the CERTIFICATE blocks in chain and listing output, and as
    /// the target for key byte comparisons.
    /// </summary>
    protected internal byte[] GetPublicKeyBytes(X509Cert cert)
    {
      return EncodingUtil.e(cert.f());
    }

    /// <summary>
    /// GetNotBefore and GetNotAfter read two sibling fields and format both with the pattern
    /// dd-MMM-yyyy HH:mm:ss.
    /// </summary>
    protected internal string GetNotBefore(X509Cert cert)
    {
      System.DateTime date = KeyParser.p(cert.c.f.k.f.A, cert.c.f.k.f.f);
      return DateFormatter.K(date, "dd-MMM-yyyy HH:mm:ss");
    }

    protected internal string GetNotAfter(X509Cert cert)
    {
      System.DateTime date = KeyParser.p(cert.c.f.k.M.A, cert.c.f.k.M.f);
      return DateFormatter.K(date, "dd-MMM-yyyy HH:mm:ss");
    }

    /// <summary>
    /// Returns an empty list instead of null when the flag is false, so callers can enumerate the
    /// result without a check.
    /// </summary>
    protected internal ObjectList GetExtensions(X509Cert cert)
    {
      if (cert.c.f.Q.P)
      {
        ByteCursor cursor = new ByteCursor();
        cursor.u(cert.c.f.Q.icw);
        return KeyParser.Tj(cursor);
      }
      else
      {
        return new ObjectList();
      }
    }

    /// <summary>
    /// GetIssuerName and GetSubjectName read the same name field through different KeyParser
    /// helpers, while GetAlias and GetAliasText read another field. Chain building compares
    /// GetAlias with GetIssuerName.
    /// </summary>
    protected internal string GetIssuerName(X509Cert cert)
    {
      return KeyParser.R(cert.c.f.itn.M);
    }

    protected internal string GetSubjectName(X509Cert cert)
    {
      return KeyParser.w(cert.c.f.itn.M, true);
    }

    /// <summary>
    /// The serial, key-usage and key-info helpers all read cert.c.f.ito, each through a different
    /// KeyParser call.
    /// </summary>
    protected internal static string GetSerialHex(X509Cert cert)
    {
      return KeyParser.Tx(cert.c.f.ito);
    }

    protected internal string GetSerialNumber(X509Cert cert)
    {
      return KeyParser.Tm(cert.c.f.ito);
    }

    protected internal int GetKeyUsage(X509Cert cert)
    {
      return KeyParser.Tf(cert.c.f.ito);
    }

    /// <summary>
    /// Pads the hex text to two characters per byte. For example, bytes 00 0A give "A" from
    /// BigIntegerHex, which the loop pads to "000A", so leading zero bytes stay visible.
    /// </summary>
    protected internal string GetThumbprint(X509Cert cert)
    {
      byte[] bytes = cert.c.f.itm.icw;
      string hex = new BigIntegerHex(1, bytes).EW(16).ToUpper(CultureInfo.InvariantCulture);
      for (int length = hex.Length; length < bytes.Length * 2; length++)
      {
        hex = "0" + hex;
      }
      return hex;
    }

    protected internal string GetSignatureAlgorithm(X509Cert cert)
    {
      // The stored algorithm text is converted by KeyParser.TD before it is returned.
      string algorithm = cert.c.c.t.A;
      return KeyParser.TD(algorithm);
    }

    protected internal static string GetAlias(X509Cert cert)
    {
      return KeyParser.R(cert.c.f.C.M);
    }

    protected internal static string GetAliasText(X509Cert cert)
    {
      return KeyParser.w(cert.c.f.C.M, true);
    }

    /// <summary>
    /// Maps the stored zero-based version to its label: 0 is V1, 1 is V2 and 2 is V3. Other values
    /// give an empty string.
    /// </summary>
    protected internal string GetCertVersion(X509Cert cert)
    {
      switch (((CertVersionInfo)cert.c.f.X.X).k)
      {
      case 0:
        return "V1";
      case 1:
        return "V2";
      case 2:
        return "V3";
      default:
        return "";
      }
    }

    /// <summary>
    /// The alias is ignored; the one store key answers every request, and the result is null when
    /// no key was loaded.
    /// </summary>
    public virtual IKeyMaterial GetKeyMaterial(string alias)
    {
      if (key != null)
      {
        return key.T();
      }
      return null;
    }

    /// <summary>
    /// A loaded key wins regardless of alias or bytes. Otherwise there is no early exit: the last
    /// "*" or exact match is kept, a substring match counts only while nothing is chosen, and
    /// matching key bytes override both. alias must be non-null.
    /// </summary>
    public virtual IKeyInfo GetKeyInfo(string alias, byte[] keyBytes)
    {
      if (key != null)
      {
        return key.V();
      }
      CertificateEntry match = null;
      for (int index = 0; index < certificates.Count; index++)
      {
        CertificateEntry entry = (CertificateEntry)certificates[index];
        if (alias.Equals("*"))
        {
          match = entry;
        }
        else if (GetAlias(entry.X).Equals(alias))
        {
          match = entry;
        }
        else if (match == null && GetAlias(entry.X).IndexOf(alias, System.StringComparison.Ordinal) > -1)
        {
          match = entry;
        }
        if (EncodingUtil.u(keyBytes, GetPublicKeyBytes(entry.X)))
        {
          match = entry;
        }
      }
      return GetKeyInfoFor(match != null ? match.X : null);
    }

    protected internal IKeyInfo GetKeyInfoFor(X509Cert cert)
    {
      if (cert == null)
      {
        return null;
      }
      return KeyParser.TI(cert.c.f.ito);
    }

    /// <summary>
    /// Prefers the matched certificate's key info over the store key, the reverse of GetKeyInfo.
    /// With neither, an empty body is wrapped under the PUBLIC KEY label.
    /// </summary>
    public virtual string GetPublicKeyPem(string alias, byte[] keyBytes)
    {
      CertificateEntry match = null;
      for (int index = 0; index < certificates.Count; index++)
      {
        CertificateEntry entry = (CertificateEntry)certificates[index];
        if (alias.Equals("*"))
        {
          match = entry;
        }
        else if (GetAlias(entry.X).Equals(alias))
        {
          match = entry;
        }
        else if (match == null && GetAlias(entry.X).IndexOf(alias, System.StringComparison.Ordinal) > -1)
        {
          match = entry;
        }
        if (EncodingUtil.u(keyBytes, GetPublicKeyBytes(entry.X)))
        {
          match = entry;
        }
      }
      byte[] encoded = KeyStoreBase.X;
      IKeyInfo keyInfo = null;
      if (match != null && match.X != null)
      {
        keyInfo = GetKeyInfoFor(match.X);
      }
      else if (key != null)
      {
        keyInfo = key.V();
      }
      if (keyInfo != null)
      {
        encoded = keyInfo.GH();
      }
      return EncodingUtil.fV(EncodingUtil.h(encoded, "PUBLIC KEY"));
    }

    /// <summary>
    /// PKCS#11 stores refuse the export. Any exception while exporting returns null, the same as
    /// having no key, and a null key.T() yields an empty PRIVATE KEY body.
    /// </summary>
    public virtual string ExportPrivateKey(string alias)
    {
      if (format == 22)
      {
        throw new KeyStoreException(288, "PKCS#11 private key cannot be exported");
      }
      IKeyMaterial material = null;
      try
      {
        if (key == null)
        {
          return null;
        }
        material = key.T();
        byte[] encoded = KeyStoreBase.X;
        if (material != null)
        {
          encoded = material.GH();
        }
        return EncodingUtil.fV(EncodingUtil.h(encoded, "PRIVATE KEY"));
      }
      catch (System.Exception)
      {
      }
      return null;
    }

    /// <summary>
    /// For PKCS#11 the answer comes from the PKCS11_PRIVATE_KEY_HANDLE attribute being nonzero. Any
    /// exception, such as from a missing entry, is reported as false.
    /// </summary>
    public virtual bool HasPrivateKey(string alias)
    {
      try
      {
        if (format == 22)
        {
          return (ulong)DictionaryUtil.y(attributes, "PKCS11_PRIVATE_KEY_HANDLE") != 0;
        }
        if (key == null)
        {
          return false;
        }
        return key.T() != null;
      }
      catch (System.Exception)
      {
      }
      return false;
    }

    /// <summary>
    /// No private key alias is tracked, so the result is empty for any alias.
    /// </summary>
    public virtual string GetPrivateKeyAlias(string alias)
    {
      return "";
    }

    /// <summary>
    /// Returns 0 when nothing is loaded, -1 for certificates without a key, and otherwise key.R(),
    /// whose values 1 to 4 FindMatch names.
    /// </summary>
    public virtual int GetKeyType()
    {
      if (key == null)
      {
        if (certificates.Count > 0)
        {
          return -1;
        }
        return 0;
      }
      return key.R();
    }

    /// <summary>
    /// Uses the last entry whose entry.f equals the alias, or the first entry if none does. The
    /// result starts with that certificate as a CERTIFICATE block, then its accepted issuers, and
    /// is empty for an empty store.
    /// </summary>
    public virtual CertBlob[] GetCertificateChain(string alias)
    {
      ObjectList chain = new ObjectList();
      X509Cert cert = null;
      for (int index = 0; index < certificates.Count; index++)
      {
        CertificateEntry entry = (CertificateEntry)certificates[index];
        if (entry.f.Equals(alias))
        {
          cert = entry.X;
        }
      }
      if (cert == null && certificates.Count > 0)
      {
        cert = ((CertificateEntry)certificates[0]).X;
      }
      if (cert != null)
      {
        chain.Add(new CertBlob(EncodingUtil.h(GetPublicKeyBytes(cert), "CERTIFICATE")));
        AddIssuerChain(cert, chain);
      }
      return (CertBlob[])chain.ToArray(typeof(CertBlob));
    }

    /// <summary>
    /// Stops when the certificate's GetAlias text equals its GetIssuerName text. Otherwise it takes
    /// the first entry whose GetAlias equals that issuer name and which KeyParser.La accepts
    /// against the certificate, appends it and continues from there. Rejected candidates, and those
    /// that throw CryptographicException, are skipped, and the chain ends if none is accepted.
    /// </summary>
    void AddIssuerChain(X509Cert cert, ObjectList chain)
    {
      string certAlias = GetAlias(cert);
      string issuerName = GetIssuerName(cert);
      if (certAlias.Equals(issuerName))
      {
        return;
      }
      for (int index = 0; index < certificates.Count; index++)
      {
        CertificateEntry entry = (CertificateEntry)certificates[index];
        string entryAlias = GetAlias(entry.X);
        if (issuerName.Equals(entryAlias))
        {
          CertBlob issuerBlob = new CertBlob(EncodingUtil.h(GetPublicKeyBytes(entry.X), "CERTIFICATE"));
          try
          {
            if (KeyParser.La(cert.c, issuerBlob))
            {
              chain.Add(issuerBlob);
              AddIssuerChain(entry.X, chain);
              return;
            }
          }
          catch (CryptographicException)
          {
          }
        }
      }
    }

    /// <summary>
    /// Reports each certificate in load order, including a generated self-signed one, with false as
    /// the last argument.
    /// </summary>
    public virtual void ListEntries(ICertSink sink)
    {
      for (int index = 0; index < certificates.Count; index++)
      {
        X509Cert cert = ((CertificateEntry)certificates[index]).X;
        sink.a(EncodingUtil.h(GetPublicKeyBytes(cert), "CERTIFICATE"), GetAlias(cert), GetIssuerName(cert), GetThumbprint(cert), false);
      }
    }

    /// <summary>
    /// This store cannot create, save, import or export entries; each of these methods throws with
    /// code 702.
    /// </summary>
    public virtual void CreateStore(string name, int storeType, int flags, int keyType, CertBlob certificate, StoreParams storeParams, ObjectList chain, string keyPassword, int keySize, string subject, string extra)
    {
      throw new KeyStoreException(702, "Functionality not available");
    }

    public virtual byte[] GetRawData(string alias)
    {
      throw new KeyStoreException(702, "Functionality not available");
    }

    public virtual void SaveKey(string name, string keyPassword, string alias, int storeType)
    {
      throw new KeyStoreException(702, "Functionality not available");
    }

    public virtual void ImportRawData(byte[] rawData, string keyPassword, string alias, int storeType)
    {
      throw new KeyStoreException(702, "Functionality not available");
    }

    public virtual void CreateEntry(string name, int storeType, int flags, int keyType, CertBlob certificate, StoreParams storeParams, ObjectList chain, string keyPassword, int keySize, string subject)
    {
      throw new KeyStoreException(702, "Functionality not available");
    }

    public virtual string ExportEntry(byte[] rawData, int storeType, int flags, int keyType, string keyPassword)
    {
      throw new KeyStoreException(702, "Functionality not available");
    }

	/// <summary>
	/// Native handles are not supported here; getting or setting one throws with code 702.
	/// </summary>
	public virtual nint GetHandle()
	{
		throw new KeyStoreException(702, "Functionality not available");
	}
	public virtual void SetHandle(nint handle)
	{
        throw new KeyStoreException(702, "Functionality not available");
    }
  }
}
