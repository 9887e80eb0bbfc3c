/*
 * Offers RC4 methods shaped like the RC2 helpers in Rc2Cipher, but each one throws
 * System.Exception with the same message whatever arguments it gets, so no RC4 work is done here.
 */
namespace App.Crypto
{
    class Rc4Unsupported
    {
        public static byte[] Rc4Encrypt(byte[] data, byte[] key)
        {
            throw new System.Exception("RC4 is not supported unless UseCryptoAPI is true.");
        }
        public static byte[] Rc4Decrypt(byte[] data, byte[] key)
        {
            throw new System.Exception("RC4 is not supported unless UseCryptoAPI is true.");
        }
        public static void Rc4EncryptStream(byte[] prefix, SharedCore.StreamAdapter input, SharedCore.StreamAdapter output, byte[] key, System.Security.Cryptography.HashAlgorithm[] hashes)
        {
            throw new System.Exception("RC4 is not supported unless UseCryptoAPI is true.");
        }
        public static void Rc4DecryptStream(SharedCore.StreamAdapter input, SharedCore.StreamAdapter output, byte[] key)
        {
            throw new System.Exception("RC4 is not supported unless UseCryptoAPI is true.");
        }
        /// <summary>
        /// Even the block-size query throws, so a caller cannot use it to check for RC4 without
        /// catching the exception.
        /// </summary>
        public static int Rc4GetBlockSize(byte[] key, byte[] iv)
        {
            throw new System.Exception("RC4 is not supported unless UseCryptoAPI is true.");
        }
    }
}
