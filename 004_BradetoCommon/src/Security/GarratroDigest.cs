/*
 * Implements the server side of HTTP Digest authentication with MD5. GenerateChallange builds a
 * challenge header whose nonce is self-checking: it holds a random salt, an expiry in Unix
 * seconds, and a SHA-256 hash over salt, secret and expiry. ParseResponse must run first on the
 * client's reply. It copies the reply's fields into the public fields and reports only whether the
 * nonce is authentic and unexpired. ValidateResponse then recomputes the expected response from
 * those fields and the caller's HA1 and compares the two. No nonce is stored between calls.
 */
using System;
using System.Linq;
using System.Text;
using System.Security.Cryptography;
using Bradeto.Common.Extensions;

namespace Bradeto.Common.Security
{
    public class GarratroDigest
    {
        /// <summary>
        /// ParseResponse fills these fields and ValidateResponse reads them. A key missing from the
        /// reply leaves its field null, not empty.
        /// </summary>
        public string Username = string.Empty, Uri = string.Empty, Realm = string.Empty, Nonce = string.Empty, Response = string.Empty;
        public string Qop = string.Empty, Cnonce = string.Empty, Nc = string.Empty, Alg = string.Empty;

        string Password = string.Empty;

        public string GenerateChallange(string realm)
        {
            // This is the same secret text that ParseResponse passes to CheckNonce, so a nonce
            // issued here verifies there. GenerateNonce throws ArgumentException if the text is
            // under 10 characters.
            var nonce = GarratroDigest.NonceUtil.GenerateNonce(
                Encoding.UTF8.GetString(_nxNonce._1).ToString());
            return $"Digest realm=\"{realm}\", qop=auth, algorithm=MD5, nonce=\"{nonce}\"";
        }

        public bool ParseResponse(string data)
        {
            try
            {
                // Each comma-separated part is split on its first '=' only. Keys are trimmed and
                // lowercased, and values are trimmed and unquoted, so nc="00000001" becomes nc ->
                // 00000001. A repeated key makes ToDictionary throw, and the fields keep their
                // earlier values.
                var d = data.Split(',').Select(s => s.Split(new[] { '=' }, 2)).ToDictionary(a => a[0].Trim().ToLower(), a => a.Length <= 1 ? a[0] : a[1].Trim().Trim('"'));
                d.TryGetValue("username", out Username);
                d.TryGetValue("uri", out Uri);
                d.TryGetValue("realm", out Realm);
                d.TryGetValue("nonce", out Nonce);
                d.TryGetValue("response", out Response);
                d.TryGetValue("qop", out Qop);
                d.TryGetValue("cnonce", out Cnonce);
                d.TryGetValue("nc", out Nc);
                d.TryGetValue("algorithm", out Alg);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Digest parsing error: " + ex.Message);
            }
            // The result reflects only the nonce, not the credentials. An empty or null Nonce
            // makes CheckNonce throw instead of returning false.
            return NonceUtil.CheckNonce(Encoding.UTF8.GetString(_nxNonce._1).ToString(), Nonce);
        }

        /// <summary>
        /// ParseResponse must have run first. HA1 is lowercased so that upper-case hex still
        /// matches. Any exception, such as one from a null field, yields false.
        /// </summary>
        public bool ValidateResponse(string method, string ourHa1String)
        {
            var result = false;
            try
            {

                var ha2 = GarratroHash.MD5Hash($"{method}:{Uri}");
                // Without qop the expected value is MD5(HA1:nonce:HA2). With qop it also includes
                // nc, cnonce and qop.
                if (String.IsNullOrEmpty(Qop))
                {
                    result = GarratroHash.MD5Hash($"{ourHa1String.ToLower()}:{Nonce}:{ha2.ToLower()}").NxIsEqual(Response);
                }
                else
                {
                    var data = Encoding.ASCII.GetBytes($"{ourHa1String.ToLower()}:{Nonce}:{Nc}:{Cnonce}:{Qop}:{ha2.ToLower()}");
                    var dd = System.Security.Cryptography.MD5.Create().ComputeHash(data);
                    // BitConverter gives upper-case hex with dashes. The dashes are removed and
                    // both sides are lowercased before comparing.
                    var hashed = BitConverter.ToString(dd, 0, 16).Replace("-", "");
                    result = (Response.ToLower() == hashed.ToLower());
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("error: " + ex.Message);
            }
            return result;
        }

        /// <summary>
        /// This class handles the creation and validation of nonce values
        /// </summary>
        private static class NonceUtil
        {
            /// <summary>
            /// Generates a new Nonce value based on the passed in parameters.
            /// </summary>
            /// <param name="secret">A string used to encode the nonce</param>
            /// <param name="nonceTimeoutSeconds">
            /// How long the nonce value should be valid from when generated. Default is 180 seconds (3 minutes).
            /// </param>
            public static string GenerateNonce(string secret, int nonceTimeoutSeconds = 180)
            {
                if (String.IsNullOrEmpty(secret) || secret.Length < 10)
                {
                    throw new ArgumentException("The Secret parameter is missing -or- less than 10 characters");
                }
                if (nonceTimeoutSeconds <= 0)
                {
                    throw new ArgumentException("The Nonce Timeout Seconds parameter must be greater than zero");
                }

                var salt = GenerateSalt();
                // The expiry is embedded, not the issue time. If now is 1000 seconds and the
                // default is 180, timeout is 1180.
                var timeout = GetSecondsSinceEpoch(nonceTimeoutSeconds);
                var hashString = BitConverter.ToString(
                    ComputeHash(Encoding.UTF8.GetBytes(salt), Encoding.UTF8.GetBytes(secret), Encoding.UTF8.GetBytes(timeout.ToString())))
                    .Replace("-", "").ToLower();

                // The result looks like salt.1180.hash, with 15 lowercase characters, then 64 hex
                // digits. None of the parts can contain a dot.
                return $"{salt}.{timeout}.{hashString}";
            }

            /// <summary>
            /// Checks the nonce value that was given to determine if it is still valid
            /// </summary>
            public static bool CheckNonce(string secret, string nonce)
            {
                if (String.IsNullOrEmpty(secret))
                {
                    throw new ArgumentException("The Secret parameter is missing");
                }
                if (String.IsNullOrEmpty(nonce))
                {
                    throw new ArgumentException("The Nonce parameter is missing");
                }

                var nonceArray = nonce.Split('.');

                // This check guarantees three non-empty parts and a numeric middle part, so
                // ulong.Parse below cannot throw.
                if (!ValidateNonceArray(nonceArray))
                {
                    return false;
                }

                var salt = nonceArray[0];
                var time = ulong.Parse(nonceArray[1]);
                var hash = nonceArray[2];

                // The hash is recomputed as GenerateNonce computed it, using the time re-rendered
                // from the parsed number. A padded time such as 01180 therefore hashes as 1180 and
                // fails.
                var hashString = BitConverter.ToString(
                    ComputeHash(Encoding.UTF8.GetBytes(salt), Encoding.UTF8.GetBytes(secret), Encoding.UTF8.GetBytes(time.ToString())))
                    .Replace("-", "").ToLower();

                if (hash != hashString)
                {
                    return false;
                }
                // With expiry 1180, a check at second 1180 passes and one at 1181 fails.
                if (GetSecondsSinceEpoch() > time)
                {
                    //Signal an expired nonce
                    return false;
                }
                return true;
            }

            //Support methods

            private const string SALT_CHARS = "1234567890qwertyuiopasdfghjklzxcvbnmQWERTYUIOPASDFGHJKLZXCVBNM";
            private const int SALT_LENGTH = 15;

            internal static string GenerateSalt()
            {
                var sb = new System.Text.StringBuilder();
                var chars = SALT_CHARS.ToCharArray();
                var maxValue = chars.Length - 1;

                while (sb.Length < SALT_LENGTH)
                {
                    sb.Append(chars[RandomNumberGenerator.GetInt32(0, maxValue)]);
                }
                return sb.ToString().ToLower();
            }


            /// <summary>
            /// The three arrays are concatenated in the given order with no separator. Both nonce
            /// methods pass salt, secret, time, and they must keep that order to agree.
            /// </summary>
            static byte[] ComputeHash(byte[] plainText, byte[] salt, byte[] timeout)
            {
                SHA256 sha = SHA256.Create();
                byte[] Conbined = new byte[plainText.Length + salt.Length + timeout.Length];
                for (int i = 0; i < plainText.Length; i++)
                {
                    Conbined[i] = plainText[i];
                }
                for (int j = 0; j < salt.Length; j++)
                {
                    Conbined[plainText.Length + j] = salt[j];
                }
                for (int j = 0; j < timeout.Length; j++)
                {
                    Conbined[plainText.Length + salt.Length + j] = timeout[j];
                }

                return sha.ComputeHash(Conbined);
            }

            static bool ValidateNonceArray(string[] nonceArray)
            {
                if (nonceArray.Length != 3)
                {
                    return false;
                }
                for (int inc = 0; inc < nonceArray.Length; inc++)
                {
                    if (String.IsNullOrEmpty(nonceArray[inc]))
                    {
                        return false;
                    }
                }
                ulong dummy;
                if (!ulong.TryParse(nonceArray[1], out dummy))
                {
                    return false;
                }
                return true;
            }

            private static ulong GetSecondsSinceEpoch(int secondsToAdd = 0)
            {
                // Casting to ulong drops the fractional seconds.
                return (ulong)((DateTime.UtcNow.AddSeconds(secondsToAdd)) - new DateTime(1970, 1, 1)).TotalSeconds;
            }
        }
    }
}
