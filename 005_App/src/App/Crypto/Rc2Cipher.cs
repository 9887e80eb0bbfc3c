/*
 * Runs RC2 with PKCS7 padding through Rc2Provider, for one-shot and streamed encryption and
 * decryption, and reports the block size. Every method first checks FipsPolicy.FipsMode and throws
 * CryptoFailure if it is set, before any key is used. Each call builds its own provider and
 * transform, so calls share no state.
 */
namespace App.Crypto
{
    class Rc2Cipher
    {
        /// <summary>
        /// keySize is set on the provider before the key is handed to CreateEncryptor. Padding
        /// makes the output a whole number of blocks. Example: with an 8-byte block, 20 bytes
        /// encrypt to 24, and 16 bytes also become 24 because a full padding block is added.
        /// </summary>
        public static byte[] EncryptRc2(byte[] data, byte[] key, byte[] iv, int keySize)
        {
            if (FipsPolicy.FipsMode)
            {
                throw new CryptoFailure("Symmetric algorithm \"RC2\" is not supported in FIPS compliance mode.");
            }
            Rc2Provider cipher = new Rc2Provider();
            cipher.KeySize = keySize;
            cipher.Padding = System.Security.Cryptography.PaddingMode.PKCS7;
            return cipher.CreateEncryptor(key, iv).TransformFinalBlock(data, 0, data.Length);
        }
        /// <summary>
        /// The decryptor removes the PKCS7 padding added on encryption, so the result has the
        /// original plaintext length.
        /// </summary>
        public static byte[] DecryptRc2(byte[] data, byte[] key, byte[] iv, int keySize)
        {
            if (FipsPolicy.FipsMode)
            {
                throw new CryptoFailure("Symmetric algorithm \"RC2\" is not supported in FIPS compliance mode.");
            }
            Rc2Provider cipher = new Rc2Provider();
            cipher.KeySize = keySize;
            cipher.Padding = System.Security.Cryptography.PaddingMode.PKCS7;
            return cipher.CreateDecryptor(key, iv).TransformFinalBlock(data, 0, data.Length);
        }
        /// <summary>
        /// Encrypts input to output in chunks of 1000 blocks. prefix is placed in front of the
        /// first chunk as if it were part of the plaintext, and each non-null hash is fed the same
        /// plaintext. prefix has to fit in one chunk, since it is copied into the buffer whole.
        /// </summary>
        public static void EncryptStreamRc2(byte[] prefix, SharedCore.StreamAdapter input, SharedCore.StreamAdapter output, byte[] key, byte[] iv, int keySize, System.Security.Cryptography.HashAlgorithm[] hashes)
        {
            if (FipsPolicy.FipsMode)
            {
                throw new CryptoFailure("Symmetric algorithm \"RC2\" is not supported in FIPS compliance mode.");
            }
            System.Security.Cryptography.ICryptoTransform transform = null;
            Rc2Provider cipher = new Rc2Provider();
            cipher.KeySize = keySize;
            cipher.Padding = System.Security.Cryptography.PaddingMode.PKCS7;
            transform = cipher.CreateEncryptor(key, iv);
            // Example: with an 8-byte block, each chunk holds 8000 bytes.
            byte[] inputBuffer = new byte[transform.InputBlockSize * 1000];
            byte[] outputBuffer = new byte[transform.OutputBlockSize * 1000];
            int count = 0;
            int written = 0;
            if (prefix.Length != 0)
            {
                System.Array.Copy(prefix, inputBuffer, prefix.Length);
                count = prefix.Length;
            }
            // Hashes are reset here so their digests cover only this prefix and this input.
            for (int i = 0; i < hashes.Length; i++)
            {
                if (hashes[i] != null)
                {
                    hashes[i].Initialize();
                }
            }
            // Each pass tops the buffer up from count. A full buffer goes through TransformBlock;
            // a short read ends the loop and leaves its bytes for TransformFinalBlock, which adds
            // the padding. Example: with 8000-byte chunks and 20000 bytes of input, two chunks are
            // processed here and the last 4000 bytes are finalized below.
            while ((count = count + input.Read(inputBuffer, count, inputBuffer.Length - count)) > 0)
            {
                if (count != inputBuffer.Length)
                {
                    break;
                }
                written = transform.TransformBlock(inputBuffer, 0, count, outputBuffer, 0);
                for (int i = 0; i < hashes.Length; i++)
                {
                    if (hashes[i] != null)
                    {
                        hashes[i].TransformBlock(inputBuffer, 0, count, inputBuffer, 0);
                    }
                }
                output.Write(outputBuffer, 0, written);
                count = 0;
            }
            // A count of -1 is passed as zero bytes. The hashes are finalized on the same tail, so
            // their digests match the plaintext that was encrypted.
            output.WriteBytes(transform.TransformFinalBlock(inputBuffer, 0, count == -1 ? 0 : count));
            for (int i = 0; i < hashes.Length; i++)
            {
                if (hashes[i] != null)
                {
                    hashes[i].TransformFinalBlock(inputBuffer, 0, count == -1 ? 0 : count);
                }
            }
        }
        /// <summary>
        /// Reads whole chunks with ReadBlock and sends each full chunk through TransformBlock. The
        /// first shorter read is treated as the last one and goes to TransformFinalBlock, which
        /// removes the padding.
        /// </summary>
        public static void DecryptStreamRc2(SharedCore.StreamAdapter input, SharedCore.StreamAdapter output, byte[] key, byte[] iv, int keySize)
        {
            if (FipsPolicy.FipsMode)
            {
                throw new CryptoFailure("Symmetric algorithm \"RC2\" is not supported in FIPS compliance mode.");
            }
            System.Security.Cryptography.ICryptoTransform transform = null;
            Rc2Provider cipher = new Rc2Provider();
            cipher.KeySize = keySize;
            cipher.Padding = System.Security.Cryptography.PaddingMode.PKCS7;
            transform = cipher.CreateDecryptor(key, iv);
            byte[] inputBuffer = new byte[transform.InputBlockSize * 1000];
            int count = 0;
            while ((count = input.ReadBlock(inputBuffer)) > 0)
            {
                byte[] outputBuffer = new byte[transform.OutputBlockSize * 1000];
                if (count != inputBuffer.Length)
                {
                    break;
                }
                int written = transform.TransformBlock(inputBuffer, 0, count, outputBuffer, 0);
                output.Write(outputBuffer, 0, written);
            }
            output.WriteBytes(transform.TransformFinalBlock(inputBuffer, 0, count == -1 ? 0 : count));
        }
        /// <summary>
        /// Creates an encryptor only to read its InputBlockSize, which is why key and iv are needed
        /// for a size query.
        /// </summary>
        public static int GetRc2BlockSize(byte[] key, byte[] iv, int keySize)
        {
            if (FipsPolicy.FipsMode)
            {
                throw new CryptoFailure("Symmetric algorithm \"RC2\" is not supported in FIPS compliance mode.");
            }
            Rc2Provider cipher = new Rc2Provider();
            cipher.KeySize = keySize;
            cipher.Padding = System.Security.Cryptography.PaddingMode.PKCS7;
            return cipher.CreateEncryptor(key, iv).InputBlockSize;
        }
    }
}
