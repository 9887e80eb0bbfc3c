// Stand-in for the IPWorks certificate manager (nsoftware.IPWorks.Certmgr), called members only: CreateKey
// makes an RSA or DSA key with .NET crypto and keeps it under its name for this process (in place of the
// system key store); ExportCertificate writes the key of Cert as a PuTTY private key file ("PPK", version 2,
// aes256-cbc when a password is given) or as an RFC 4716 public key ("SSH2PublicKey").
using System.Security.Cryptography;
using System.Text;

namespace nsoftware.IPWorks
{
    public class Certmgr
    {
        /// <summary>The keys CreateKey made, by name.</summary>
        internal static readonly Dictionary<string, AsymmetricAlgorithm> Keys = new Dictionary<string, AsymmetricAlgorithm>();

        private readonly Dictionary<string, string> config = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            ["CSP"] = "in-process key store",
            ["CertPublicKeyAlgorithm"] = "RSA",
            ["CertKeyLength"] = "1024",
            ["ReplaceKey"] = "false",
            ["CreatedKey"] = string.Empty,
        };

        public string RuntimeLicense { get; set; } = string.Empty;
        public Certificate Cert { get; set; }
        public bool ExportPrivateKey { get; set; } = true;
        public string ExportFormat { get; set; } = "PPK";

        /// <summary>Reads a setting ("Name"), or sets one ("Name=Value") and returns an empty string.</summary>
        public string Config(string setting)
        {
            int eq = setting.IndexOf('=');
            if (eq < 0)
                return config.TryGetValue(setting, out string value) ? value : string.Empty;
            config[setting.Substring(0, eq).Trim()] = setting.Substring(eq + 1).Trim();
            return string.Empty;
        }

        /// <summary>Makes a key of CertPublicKeyAlgorithm and CertKeyLength; an existing name is replaced only with ReplaceKey=true.</summary>
        public void CreateKey(string keyName)
        {
            lock (Keys)
            {
                if (Keys.ContainsKey(keyName) && !Config("ReplaceKey").Equals("true", StringComparison.OrdinalIgnoreCase))
                    throw new InvalidOperationException($"Key '{keyName}' exists.");
                int length = int.Parse(Config("CertKeyLength"));
                string algorithm = Config("CertPublicKeyAlgorithm").ToUpperInvariant();
                Keys[keyName] = algorithm switch
                {
                    "RSA" => RSA.Create(length),
                    "DSA" => DSA.Create(length),
                    _ => throw new NotSupportedException($"Key algorithm '{algorithm}' is not supported."),
                };
            }
            config["CreatedKey"] = keyName;
        }

        public void ExportCertificate(string certFile, string password)
        {
            AsymmetricAlgorithm key = Cert?.Key ?? throw new InvalidOperationException("Cert holds no key.");
            string comment = Cert.KeyName;
            if (ExportFormat.Equals("PPK", StringComparison.OrdinalIgnoreCase))
            {
                if (!ExportPrivateKey)
                    throw new InvalidOperationException("PPK export needs ExportPrivateKey.");
                File.WriteAllText(certFile, Ppk(key, comment, password));
            }
            else if (ExportFormat.Equals("SSH2PublicKey", StringComparison.OrdinalIgnoreCase))
            {
                var text = new StringBuilder("---- BEGIN SSH2 PUBLIC KEY ----\n");
                text.Append("Comment: \"").Append(comment).Append("\"\n");
                text.Append(Lines(Convert.ToBase64String(PublicBlob(key)), 70));
                text.Append("---- END SSH2 PUBLIC KEY ----\n");
                File.WriteAllText(certFile, text.ToString());
            }
            else
            {
                throw new NotSupportedException($"Export format '{ExportFormat}' is not supported.");
            }
        }

        private static string Algorithm(AsymmetricAlgorithm key)
        {
            return key is RSA ? "ssh-rsa" : "ssh-dss";
        }

        /// <summary>The SSH wire form of the public key (RFC 4253 section 6.6).</summary>
        private static byte[] PublicBlob(AsymmetricAlgorithm key)
        {
            var blob = new MemoryStream();
            WriteString(blob, Encoding.ASCII.GetBytes(Algorithm(key)));
            if (key is RSA rsa)
            {
                RSAParameters p = rsa.ExportParameters(false);
                WriteMpint(blob, p.Exponent);
                WriteMpint(blob, p.Modulus);
            }
            else
            {
                DSAParameters p = ((DSA)key).ExportParameters(false);
                WriteMpint(blob, p.P);
                WriteMpint(blob, p.Q);
                WriteMpint(blob, p.G);
                WriteMpint(blob, p.Y);
            }
            return blob.ToArray();
        }

        private static byte[] PrivateBlob(AsymmetricAlgorithm key)
        {
            var blob = new MemoryStream();
            if (key is RSA rsa)
            {
                RSAParameters p = rsa.ExportParameters(true);
                WriteMpint(blob, p.D);
                WriteMpint(blob, p.P);
                WriteMpint(blob, p.Q);
                WriteMpint(blob, p.InverseQ);
            }
            else
            {
                WriteMpint(blob, ((DSA)key).ExportParameters(true).X);
            }
            return blob.ToArray();
        }

        /// <summary>PuTTY key file version 2: the private blob is padded and encrypted with aes256-cbc (zero IV) under a key
        /// made from the passphrase; an HMAC-SHA1 over the algorithm, encryption, comment and both blobs guards the file.</summary>
        private static string Ppk(AsymmetricAlgorithm key, string comment, string passphrase)
        {
            passphrase ??= string.Empty;
            bool encrypt = passphrase.Length > 0;
            string encryption = encrypt ? "aes256-cbc" : "none";
            byte[] publicBlob = PublicBlob(key);
            byte[] privateBlob = PrivateBlob(key);
            if (encrypt && privateBlob.Length % 16 != 0)
            {
                byte[] padded = new byte[(privateBlob.Length / 16 + 1) * 16];
                privateBlob.CopyTo(padded, 0);
                SHA1.HashData(privateBlob).AsSpan(0, padded.Length - privateBlob.Length).CopyTo(padded.AsSpan(privateBlob.Length));
                privateBlob = padded;
            }

            var macData = new MemoryStream();
            WriteString(macData, Encoding.ASCII.GetBytes(Algorithm(key)));
            WriteString(macData, Encoding.ASCII.GetBytes(encryption));
            WriteString(macData, Encoding.UTF8.GetBytes(comment));
            WriteString(macData, publicBlob);
            WriteString(macData, privateBlob);
            byte[] macKey = SHA1.HashData(Encoding.UTF8.GetBytes("putty-private-key-file-mac-key" + passphrase));
            string mac = Convert.ToHexString(HMACSHA1.HashData(macKey, macData.ToArray())).ToLowerInvariant();

            if (encrypt)
            {
                byte[] secret = Encoding.UTF8.GetBytes(passphrase);
                byte[] cipherKey = SHA1.HashData([0, 0, 0, 0, .. secret]).Concat(SHA1.HashData([0, 0, 0, 1, .. secret])).Take(32).ToArray();
                using Aes aes = Aes.Create();
                aes.Key = cipherKey;
                privateBlob = aes.EncryptCbc(privateBlob, new byte[16], PaddingMode.None);
            }

            string publicText = Lines(Convert.ToBase64String(publicBlob), 64);
            string privateText = Lines(Convert.ToBase64String(privateBlob), 64);
            return $"PuTTY-User-Key-File-2: {Algorithm(key)}\nEncryption: {encryption}\nComment: {comment}\n"
                + $"Public-Lines: {publicText.Count(c => c == '\n')}\n{publicText}"
                + $"Private-Lines: {privateText.Count(c => c == '\n')}\n{privateText}"
                + $"Private-MAC: {mac}\n";
        }

        private static string Lines(string text, int width)
        {
            var lines = new StringBuilder();
            for (int i = 0; i < text.Length; i += width)
                lines.Append(text, i, Math.Min(width, text.Length - i)).Append('\n');
            return lines.ToString();
        }

        private static void WriteString(Stream stream, byte[] data)
        {
            byte[] length = BitConverter.GetBytes(data.Length);
            if (BitConverter.IsLittleEndian)
                Array.Reverse(length);
            stream.Write(length);
            stream.Write(data);
        }

        /// <summary>An unsigned big-endian integer as an SSH mpint: no leading zeros, one zero byte added if the top bit is set.</summary>
        private static void WriteMpint(Stream stream, byte[] value)
        {
            int skip = 0;
            while (skip < value.Length && value[skip] == 0)
                skip++;
            byte[] trimmed = value[skip..];
            WriteString(stream, trimmed.Length > 0 && (trimmed[0] & 0x80) != 0 ? [0, .. trimmed] : trimmed);
        }
    }
}
