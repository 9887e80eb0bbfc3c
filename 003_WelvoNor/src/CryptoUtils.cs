/*
 * Encrypts and decrypts strings with AES and packs the result as Base64 text. Encrypt draws a
 * fresh random IV from Aes.Create, encrypts the UTF-8 text and returns Base64 of the IV followed
 * by the ciphertext. Decrypt reverses this by taking the first 16 bytes as the IV. EncryptJson and
 * DecryptJson add and strip a "v1:" marker, so DecryptJson passes any text without the marker
 * through unchanged.
 */
using static System.Buffer;
using System.Security.Cryptography;
using System.Text;

namespace WelvoNor;

public class CryptoUtils
{
    private const string _key = "REPLACE_WITH_32_CHARACTER_KEY_XX"; // 32 bytes

    public string? Encrypt(string? plainText)
    {
        var encrypted = "";

        if (!string.IsNullOrEmpty(plainText))
        {
            // The UTF-8 bytes of _key are the AES key, so their count must be 16, 24 or 32 or
            // creating the encryptor or decryptor throws.
            var keyBytes = Encoding.UTF8.GetBytes(_key);

            using var aesAlg = Aes.Create();

            // The IV comes from the new Aes instance, which makes it random for each call, so the
            // same text encrypts differently each time.
            using var encryptor = aesAlg.CreateEncryptor(keyBytes, aesAlg.IV); // AES key and IV

            using var msEncrypt = new MemoryStream();
            // The writer and crypto stream are closed at the end of this block, which writes the
            // final padded block; msEncrypt must be read only after that.
            using (var csEncrypt = new CryptoStream(msEncrypt, encryptor, CryptoStreamMode.Write))
            using (var swEncrypt = new StreamWriter(csEncrypt))
            {
                swEncrypt.Write(plainText); // plain text
            }

            var iv = aesAlg.IV;
            var cypherText = msEncrypt.ToArray();
            // Layout is IV then ciphertext; Decrypt depends on this order and on the 16-byte AES
            // IV length.
            var result = new byte[iv.Length + cypherText.Length];
            BlockCopy(iv, 0, result, 0, iv.Length);
            BlockCopy(cypherText, 0, result, iv.Length, cypherText.Length);

            encrypted = Convert.ToBase64String(result);
        }

        // Null or empty input returns an empty string, never null.
        return encrypted;
    }

    public string? Decrypt(string? cypherText)
    {
        // Null or empty input is returned as it came in.
        var plainText = cypherText;

        if (!string.IsNullOrEmpty(cypherText))
        {
            var fullCipher = Convert.FromBase64String(cypherText ?? "");

            var ivector = new byte[16];
            // Input that decodes to fewer than 16 bytes gives a negative array length here and
            // throws.
            var cypher = new byte[fullCipher.Length - ivector.Length];

            BlockCopy(fullCipher, 0, ivector, 0, ivector.Length);
            BlockCopy(fullCipher, ivector.Length, cypher, 0, fullCipher.Length - ivector.Length);

            var keyBytes = Encoding.UTF8.GetBytes(_key);

            using var aesAlg = Aes.Create();
            // The same key bytes and the stored IV must pair with the default mode and padding
            // used by Encrypt, or reading throws or returns garbled text.
            using var decryptor = aesAlg.CreateDecryptor(keyBytes, ivector); // AES key and IV

            using var msDecrypt = new MemoryStream(cypher);
            using var csDecrypt = new CryptoStream(msDecrypt, decryptor, CryptoStreamMode.Read);
            using var srDecrypt = new StreamReader(csDecrypt);
            plainText = srDecrypt.ReadToEnd();
        }

        return plainText;
    }

    public string? DecryptJson(string? cypherText)
    {
        // Null and empty pass through unchanged.
        if (string.IsNullOrEmpty(cypherText))
        {
            return cypherText;
        }

        // Only text prefixed "v1:" is decrypted; any other text is treated as plain and returned
        // as is, so values written before encryption still load.
        if (cypherText.StartsWith("v1:"))
        {
            return Decrypt(cypherText[3..]);
        }

        return cypherText;
    }

    public string? EncryptJson(string? text)
    {
        if (string.IsNullOrEmpty(text))
        {
            return text;
        }

        // Example: "abc" becomes "v1:" followed by the Base64 of a 16-byte IV and one 16-byte
        // cipher block.
        return "v1:" + Encrypt(text);
    }
}
