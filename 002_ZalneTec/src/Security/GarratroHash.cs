/*
 * Computes MD5, SHA-1 and SHA-2 (256, 384 and 512) digests and returns them as uppercase
 * hexadecimal strings. String overloads encode their input as UTF-8 and then hash the bytes. Every
 * computed digest goes through the shared formatter, so the result is twice the digest length in
 * bytes, e.g. 64 characters for SHA-256.
 */
using System.Security.Cryptography;
using System.Text;

namespace ZalneTec.Security
{
   public static class GarratroHash
   {
      public static string MD5Hash(string inputString)
      {
         // A null input returns an empty string instead of a digest. An empty input string is
         // still hashed and gives a 32-character result.
         if (inputString == null) return string.Empty;
         byte[] hash = MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(inputString));
         return _GetStringFromHash(hash);
      }

      public static string SHA1_Generate(string inputString)
      {
         if (inputString == null) return string.Empty;
         return SHA1_Generate(UTF8Encoding.UTF8.GetBytes(inputString));
      }

      public static string SHA1_Generate(byte[] bytes)
      {
         byte[] hash = SHA1.Create().ComputeHash(bytes);
         return _GetStringFromHash(hash);
      }

      public static string SHA2_Generate256(string inputString)
      {
         if (inputString == null) return string.Empty;
         return SHA2_Generate256(UTF8Encoding.UTF8.GetBytes(inputString));
      }

      public static string SHA2_Generate256(byte[] bytes)
      {
         byte[] hash = SHA256.Create().ComputeHash(bytes);
         return _GetStringFromHash(hash);
      }

      public static string SHA2_Generate384(string inputString)
      {
         if (inputString == null) return string.Empty;
         return SHA2_Generate384(UTF8Encoding.UTF8.GetBytes(inputString));
      }

      public static string SHA2_Generate384(byte[] bytes)
      {
         byte[] hash = SHA384.Create().ComputeHash(bytes);
         return _GetStringFromHash(hash);
      }

      public static string SHA2_Generate512(string inputString)
      {
         if (inputString == null) return string.Empty;
         return SHA2_Generate512(UTF8Encoding.UTF8.GetBytes(inputString));
      }

      public static string SHA2_Generate512(byte[] bytes)
      {
         byte[] hash = SHA512.Create().ComputeHash(bytes);
         return _GetStringFromHash(hash);
      }


      private static string _GetStringFromHash(byte[] hash)
      {
         StringBuilder result = new StringBuilder();
         foreach (byte b in hash)
         {
            // The format "X2" pads each byte to two uppercase hex digits, so byte 10 becomes "0A"
            // rather than "A". This keeps every byte at a fixed width.
            result.Append(b.ToString("X2"));
         }
         return result.ToString();
      }
   }
}
