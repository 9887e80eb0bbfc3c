using System;
using System.IO;
using WelvoNor.Connectors;

using nsoftware.IPWorks;

namespace WelvoNor
{
    /// <summary>
    /// Makes an SSH key pair: a PPK private key file and an SSH2 public key beside it.
    /// </summary>
    public class Hostkey
    {
        public string Password { get; set; } = null;
        public string KeyType { get; set; } = "RSA";   // RSA or DSA
        public string KeyLength { get; set; } = "2048";

        public bool GenerateKey(string keyFileSpec)
        {
            Certmgr certMgr = new Certmgr();
            certMgr.RuntimeLicense = "YOUR_RUNTIME_LICENSE";
            certMgr.Config("CSP");
            certMgr.Config("CertPublicKeyAlgorithm=" + KeyType);
            certMgr.Config("CertKeyLength=" + KeyLength);
            certMgr.Config("ReplaceKey=true");

            // creating a temporary key all the time. since the service is running as System the cert is stored under System. Not easy to find.
            string keyName = "webdrive-key-";
            // default(Guid) is all zeros, so the key name is the same every call; ReplaceKey=true
            // lets it be overwritten.
            Guid keyId = default(Guid);
            keyName = keyName + keyId.ToString();

            certMgr.CreateKey(keyName);
            // The store may give the key a different name, so the name it reports is used to load
            // the certificate.
            string createdKeyName = certMgr.Config("CreatedKey");

            //Export the PPK File
            certMgr.ExportPrivateKey = true;
            certMgr.ExportFormat = "PPK";
            certMgr.Cert = new Certificate(CertStoreTypes.cstAuto, createdKeyName, Password, "");
            certMgr.ExportCertificate(keyFileSpec, Password);

            // Export the public key with the same name but with a .pub File format
            certMgr.ExportFormat = "SSH2PublicKey";
            certMgr.ExportPrivateKey = false;
            string pubKeySpec = keyFileSpec;
            // key.ppk yields key.pub; any other name gets .pub appended, e.g. key becomes key.pub.
            if( pubKeySpec.EndsWith(".ppk") )
                pubKeySpec = pubKeySpec.Replace(".ppk", ".pub");
            else
                pubKeySpec += ".pub";

            certMgr.ExportCertificate(pubKeySpec, Password);

            return true;
        }
    }
}
