/*
 * Wraps native AES from the platform cryptography library behind a block-oriented encrypt/decrypt
 * API with ECB, CBC, CFB, CTR and XTS modes, plus its own padding. Initialize or InitializeXts
 * opens an algorithm provider, imports the key and stores the IV, feedback size and padding
 * settings in fields. EncryptBlocks, DecryptBlocks and ProcessXts then read those fields. CTR is
 * built here from ECB plus a counter taken from the IV. XTS uses the native XTS-AES provider when
 * the static constructor finds it. Otherwise XTS is built from two ECB keys, a tweak mask and
 * ciphertext stealing. Dispose releases native key handles, their key-object memory and the
 * provider handle.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Cryptography;
using System.Text;

namespace App.Crypto
{
    /// <summary>
    /// Instances hold native handles and unmanaged memory, so every Initialize path releases
    /// earlier keys before importing new ones, and the finalizer and Dispose both release them.
    /// </summary>
    internal class NativeSymmetricTransform
    {
        /// <summary>
        /// Runs only if Dispose was not called, since Dispose suppresses finalization after
        /// releasing the handles.
        /// </summary>
        ~NativeSymmetricTransform()
		{	
			Dispose(false);
		}

		/// <summary>
		/// AES block length in bytes; counters, tweaks, masks and padding are all sized in units of
		/// this value.
		/// </summary>
		public const int BlockSizeBytes = 16;
		/// <summary>
		/// Default XTS sector length in bytes: the tweak changes once per 512 bytes, which is 32
		/// AES blocks.
		/// </summary>
		public const int XtsMessageBlockSize = 512; 

		/// <summary>
		/// Values cast into CipherMode that the enum does not name; they only act as internal
		/// markers for CTR and XTS and are never passed to the native library.
		/// </summary>
		private const CipherMode CtrMode = (CipherMode) 6;
		private const CipherMode XtsMode = (CipherMode) 7;

		/// <summary>
		/// Provider handle opened in Initialize or InitializeXtsKey and closed only in Dispose.
		/// </summary>
		private nint _algorithmHandle = nint.Zero;  // algorithm provider
        private nint _keyHandle = nint.Zero;  // symmetric key
        /// <summary>
        /// Unmanaged buffer that backs _keyHandle; it must stay allocated while the key exists, so
        /// ReleaseKeys destroys the key before freeing this buffer.
        /// </summary>
        private nint _keyObject = nint.Zero;  // buffer for key blob
        /// <summary>
        /// Used only by the software XTS path, where the second half of the XTS key encrypts sector
        /// numbers into tweaks.
        /// </summary>
        private nint _tweakKeyHandle = nint.Zero;  // tweak symmetric key
        private nint _tweakKeyObject = nint.Zero;   // buffer for tweak key blob

        /// <summary>
        /// Scratch buffer for CTR keystream; ProcessCtr replaces it with a larger one when a call
        /// needs more bytes and otherwise reuses it.
        /// </summary>
        private byte[] _counterBuffer = FipsPolicy.EmptyBytes;	//internal buffer

        /// <summary>
        /// 16 for every mode except CFB, where it is the feedback size in bytes (feedbackSize 8
        /// gives 1).
        /// </summary>
        private int _inputBlockSize = BlockSizeBytes;

        private CipherMode _cipherMode;

        private PaddingMode _paddingMode;

        /// <summary>
        /// Chaining state for CBC, CFB and CTR. The same array is passed to every native call, and
        /// for CTR it is incremented here, so state carries across successive block calls.
        /// </summary>
        private byte[] _iv;

		private int _ivLength;
		/// <summary>
		/// XTS sector number used by EncryptBlocks and DecryptBlocks; set through SetPosition and
		/// advanced by ProcessXts by whole sectors processed.
		/// </summary>
		private long _position;
        /// <summary>
        /// Bytes per XTS sector; ProcessXts divides by it and re-encrypts the tweak every
        /// _messageBlockLength / 16 blocks.
        /// </summary>
        private int _messageBlockLength;

        /// <summary>
        /// Shared by all instances and fixed once per process; it chooses between the native XTS
        /// calls and the software XTS built on ECB.
        /// </summary>
        private static bool _xtsSupported;

		/// <summary>
		/// Probes once whether the XTS-AES provider opens; a success result of 0 sets the flag, and
		/// the probe handle is closed immediately.
		/// </summary>
		static NativeSymmetricTransform()
        {
			// Open a native XTS-AES provider. If the provider is not available, then _xtsSupported is false.
			nint handle = nint.Zero;
			_xtsSupported = BCryptNative.OpenAlgorithmProvider(out handle, "XTS-AES", null, 0) == 0;
			if (handle != nint.Zero) BCryptNative.CloseAlgorithmProvider(handle, 0);
        }

        /// <summary>
        /// Must be called before EncryptBlocks or DecryptBlocks. For XTS the iv and feedbackSize
        /// are ignored and the full key is handed to InitializeXtsKey.
        /// </summary>
        public void Initialize(byte[] key, byte[] iv, bool encrypt, CipherMode mode, PaddingMode padding, int feedbackSize)
        {
            int k = 0;

            _paddingMode = padding;
            _cipherMode = mode;

            if (_cipherMode == XtsMode)
			{
				InitializeXtsKey(key, XtsMessageBlockSize);
				return;
			}

			//ECB has no IV
			if (mode == CipherMode.ECB)
			{
				_iv = null;
				_ivLength = 0;
			}
			else
			{
				// The IV buffer is always 16 bytes; iv.Length bytes are copied into it, so a
				// shorter iv leaves the trailing bytes zero.
				_iv = new byte[BlockSizeBytes];
				_ivLength = BlockSizeBytes;
				BlockCopier.Copy(iv, 0, _iv, 0, iv.Length);
			}
			
            // Open a strong provider. If the provider is not available, then we throw an exception.
			k = BCryptNative.OpenAlgorithmProvider(out _algorithmHandle, "AES", null, 0);
			// Any nonzero native status is treated as failure.
			if (k != 0)
			{
				throw new EngineException(0x003eb, "Cannot open AES algorithm provider.");
			}

			// Set the CipherMode
			byte[] chainMode;
			if (mode == CipherMode.CBC)
			{
                chainMode = Encoding.Unicode.GetBytes(BCryptNative.ChainModeCbc);
			}
			else if (mode == CipherMode.ECB)
			{
                chainMode = Encoding.Unicode.GetBytes(BCryptNative.ChainModeEcb);
			}
			else if (mode == CipherMode.CFB)
			{
                chainMode = Encoding.Unicode.GetBytes(BCryptNative.ChainModeCfb);
			}
			else if (mode == CtrMode)
			{
                // CTR uses plain ECB underneath: ProcessCtr encrypts counter blocks built from _iv
                // and XORs the result with the data.
                chainMode = Encoding.Unicode.GetBytes(BCryptNative.ChainModeEcb);
			}
			else
			{
				throw new EngineException(0x003e9, "Invalid cipher mode.");
			}
			// The chaining-mode name is sent as a UTF-16 string because the native property
			// expects a wide string.
			BCryptNative.SetProperty(_algorithmHandle, BCryptNative.ChainingMode, chainMode);

			// Set CFB block length
			if (mode == CipherMode.CFB)
			{
				// Feedback size arrives in bits; for example 8 gives a 1-byte CFB segment and 128
				// gives 16.
				_inputBlockSize = feedbackSize / 8;
				byte[] blockLength = BitConverter.GetBytes(_inputBlockSize);
				k = BCryptNative.SetAlgorithmProperty(_algorithmHandle, BCryptNative.MessageBlockLength, blockLength, 0);
				// One specific status is tolerated here unless the requested segment is a full 16
				// bytes; in that case it is reported as unsupported CFB-128. Any other nonzero
				// status always throws.
				if (k == unchecked((int) 0xC00000BB))
				{
					if (_inputBlockSize == BlockSizeBytes)
					{
						throw new EngineException(0x003e9, "CFB 128 cipher mode is not supported.");
					}
				}
				else if (k != 0)
				{
					throw new EngineException(0x003e9, "Failed to set cipher mode. Error code: " + k);
				}
			}
			else
			{
				_inputBlockSize = BlockSizeBytes;
			}
			
			// Compute the size of the buffer need to hold the symmetric key.
			ReleaseKeys();
			// ObjectLength reports how many bytes the provider needs to hold a key object; that
			// buffer is allocated here and handed to ImportKey.
			byte[] objectLengthBytes = BCryptNative.GetProperty(_algorithmHandle, BCryptNative.ObjectLength);
			int objectLength = BitConverter.ToInt32(objectLengthBytes, 0);
			_keyObject = Marshal.AllocHGlobal(objectLength);

			// Generate the symmetric key from the user-supplied key value
			byte[] keyBlob = new byte[BCryptNative.KeyDataBlobMagic.Length + sizeof(int) + sizeof(int) + key.Length];
				
			// Format the buffer.
			// The key should be in a BCRYPT_KEY_DATA_BLOB_HEADER structure. The information is provided in
			// http://msdn.microsoft.com/en-us/library/windows/desktop/aa375520.aspx.
			int blobOffset = 0;
			// Blob layout: magic, a 4-byte version whose first byte is 1 (little-endian 1), a
			// 4-byte key length, then the raw key bytes. A 32-byte key gives a blob of magic
			// length + 8 + 32 bytes.
			BlockCopier.Copy(BCryptNative.KeyDataBlobMagic, 0, keyBlob, blobOffset, BCryptNative.KeyDataBlobMagic.Length);
			blobOffset += BCryptNative.KeyDataBlobMagic.Length;
			keyBlob[blobOffset] = 1;
			blobOffset += sizeof(int);
			BlockCopier.Copy(BitConverter.GetBytes(key.Length), 0, keyBlob, blobOffset, sizeof(int));
			blobOffset += sizeof(int);
			BlockCopier.Copy(key, 0, keyBlob, blobOffset, key.Length);

			// The imported key's state lives in _keyObject, which ReleaseKeys frees only after
			// destroying _keyHandle.
			k = (int) BCryptNative.ImportKey(_algorithmHandle, nint.Zero, BCryptNative.KeyDataBlob, out _keyHandle, _keyObject, objectLength, keyBlob, keyBlob.Length, 0);
			if (k != 0)
			{
				throw new EngineException(0x003ec, "Cannot import key. Error code: " + k);
			}
		}

        /// <summary>
        /// Uses the default 512-byte sector length.
        /// </summary>
        public void InitializeXts(byte[] key) //xts-aes
        {
			InitializeXtsKey(key, XtsMessageBlockSize);
        }

		/// <summary>
		/// Sets the mode to XTS before anything else, so later EncryptBlocks and DecryptBlocks
		/// calls route to ProcessXts. On the native path the whole key goes to the XTS-AES
		/// provider. On the software path the key is split into data and tweak halves.
		/// </summary>
		public void InitializeXtsKey(byte[] key, int messageBlockLength) //xts-aes
		{
            // Drops any previous data and tweak keys so re-initialization does not leak native
            // handles or key-object memory.
            ReleaseKeys();

            _cipherMode = XtsMode;
            _messageBlockLength = messageBlockLength;

            if (_xtsSupported)
            {
                int k = 0;

                // Open a strong provider. If the provider is not available, then we throw an exception.
                k = BCryptNative.OpenAlgorithmProvider(out _algorithmHandle, "XTS-AES", null, 0);
                if (k != 0)
                {
                    throw new EngineException(0x003eb, "Cannot open XTS-AES algorithm provider.");
                }

                // Generate the symmetric key from the user-supplied key value
                k = BCryptNative.GenerateSymmetricKey(_algorithmHandle, out _keyHandle, null, 0, key, key.Length, 0);
                if (k != 0)
                {
                    throw new EngineException(0x003ec, "Failed to generate symmetric key.");
                }

                // Set MessageBlockLength property
                byte[] blockLength = BitConverter.GetBytes(messageBlockLength);
                // The native XTS key needs the sector length as a key property; it makes the
                // library advance the tweak once per messageBlockLength bytes within a single
                // call.
                if (BCryptNative.SetKeyProperty(_keyHandle, BCryptNative.MessageBlockLength, blockLength, blockLength.Length, 0) != 0)
                {
                    throw new EngineException(0x003ed, "Failed to set MessageBlockLength property.");
                }
            }
            else
            {
                // First half becomes the data key and second half the tweak key; a 64-byte key
                // gives two 32-byte AES keys.
                byte[] dataKey = ByteArrayHelper.CopyRange(key, 0, key.Length / 2);
                byte[] tweakKey = ByteArrayHelper.CopyRange(key, key.Length / 2, key.Length / 2);

                int k = BCryptNative.OpenAlgorithmProvider(out _algorithmHandle, "AES", null, 0);
                if (k != 0)
                {
                    throw new EngineException(0x003eb, "Cannot open AES algorithm provider.");
                }

                // Both halves run as plain ECB; the XTS mask arithmetic is done in managed code in
                // ProcessXts and the sector methods.
                BCryptNative.SetProperty(_algorithmHandle, BCryptNative.ChainingMode, Encoding.Unicode.GetBytes(BCryptNative.ChainModeEcb));
                byte[] objectLengthBytes = BCryptNative.GetProperty(_algorithmHandle, BCryptNative.ObjectLength);
                int objectLength = BitConverter.ToInt32(objectLengthBytes, 0);
                _keyObject = Marshal.AllocHGlobal(objectLength);

                // Builds the same data-blob header as Initialize: magic, version 1, key length,
                // key bytes.
                ByteMatcher dataBlob = new ByteMatcher();
                dataBlob.Append(BCryptNative.KeyDataBlobMagic);
                dataBlob.Append(new byte[] { 0x01, 0x00, 0x00, 0x00 });
                dataBlob.Append(BitConverter.GetBytes(dataKey.Length), 0, sizeof(int));
                dataBlob.Append(dataKey, 0, dataKey.Length);

                k = (int) BCryptNative.ImportKey(_algorithmHandle, nint.Zero, BCryptNative.KeyDataBlob, out _keyHandle, _keyObject, objectLength, dataBlob.GetBuffer(), dataBlob.GetLength(), 0);
                if (k != 0)
				{
					throw new EngineException(0x003ec, "Cannot import key. Error code: " + k);
				}

				// The tweak key gets its own key-object buffer of the same size, since each
				// imported key needs separate backing memory.
				_tweakKeyObject = Marshal.AllocHGlobal(objectLength);

                ByteMatcher tweakBlob = new ByteMatcher();
                tweakBlob.Append(BCryptNative.KeyDataBlobMagic);
                tweakBlob.Append(new byte[] { 0x01, 0x00, 0x00, 0x00 });
                tweakBlob.Append(BitConverter.GetBytes(tweakKey.Length), 0, sizeof(int));
                tweakBlob.Append(tweakKey, 0, tweakKey.Length);

                k = (int) BCryptNative.ImportKey(_algorithmHandle, nint.Zero, BCryptNative.KeyDataBlob, out _tweakKeyHandle, _tweakKeyObject, objectLength, tweakBlob.GetBuffer(), tweakBlob.GetLength(), 0);
                if (k != 0)
				{
					throw new EngineException(0x003ec, "Cannot import key. Error code: " + k);
				}
            }
        }

		/// <summary>
		/// Returns 16, or the CFB segment size in bytes chosen in Initialize.
		/// </summary>
		public int GetInputBlockSize()
		{
            return _inputBlockSize;
		}

		public CipherMode GetCipherMode()
        {
			return _cipherMode;
		}

		public PaddingMode GetPaddingMode()
        {
			return _paddingMode;
		}

		/// <summary>
		/// Returns the number of bytes written to output. Non-final calls must supply whole blocks.
		/// With padding, a final call always appends one padded block, so 16 whole input bytes
		/// produce 32 output bytes.
		/// </summary>
		public int EncryptBlocks(byte[] input, int inputOffset, int inputCount, byte[] output, int outputOffset, bool isFinal)
        {
			// XTS always uses the current _position as the starting sector, not an explicit one.
			if (_cipherMode == XtsMode)
			{
				return ProcessXts(input, inputOffset, inputCount, output, outputOffset, _position, true, isFinal);
			}

			int k = 0;
			bool ctr = (_cipherMode == CtrMode);
			int remainder;

			// With no padding and a 1-byte segment (CFB8) any length is a whole number of
			// segments, so there is never a partial block.
			if (_paddingMode == PaddingMode.None && _inputBlockSize == 1)
            {
				remainder = 0;
			}
			else
            {
				// Partial-block size is computed against 16 even in CFB, because padding always
				// fills out a 16-byte block.
				remainder = inputCount % BlockSizeBytes;
			}

			if (isFinal)
			{
				if (remainder > 0 && _paddingMode == PaddingMode.None)
				{
					throw new EngineException(0x003ea, "Length is not a multiple of InputBlockSize and Padding is set to None.");
				}

				// A padded final call writes the full blocks plus one padded block. For example,
				// inputCount 40 with remainder 8 needs 40 + 16 - 8 = 48 bytes of output.
				if (_paddingMode != PaddingMode.None && output.Length - outputOffset < (inputCount + _inputBlockSize - remainder))
				{
					throw new EngineException(0x003ed, "The output buffer is too small.");
				}
			}
			else if (remainder > 0)
			{
				throw new EngineException(0x003ed, "Length must be a multiple of InputBlockSize.");
			}

			// totalEncrypted counts bytes already written and drives the offsets for the next
			// pass.
			int totalEncrypted = 0;
			int encrypted = 0;
			// Bytes covered by whole blocks; for 40 input bytes this is 32, and the trailing 8 are
			// handled by the padding step.
			int blockSize = inputCount - remainder;
			byte[] inputBuffer = input;
			byte[] outputBuffer = output;

			// Repeats while the bytes requested on the previous pass exceed those completed,
			// recomputing what is left each time. A single pass normally covers everything,
			// because the native call usually returns all requested bytes.
			while (blockSize > totalEncrypted)
			{
				blockSize = inputCount - remainder - totalEncrypted;

				// CTR writes straight into output at the given offsets, so it needs no temporary
				// buffers.
				if (ctr)
                {
					encrypted = ProcessCtr(input, inputOffset, blockSize, output, outputOffset);
				}
				else
				{
					//Copy the input when it does not start at index zero
					if (inputOffset > 0)
					{
						// The native call reads from index 0, so data at a nonzero offset is first
						// copied into a fresh array of exactly the bytes to encrypt.
						inputBuffer = new byte[blockSize];
						Array.Copy(input, inputOffset, inputBuffer, 0, inputBuffer.Length);
					}

					//Use a temporary buffer when the output does not start at index zero
					if (outputOffset > 0) outputBuffer = new byte[blockSize];

					// _iv is passed on every CBC or CFB call, so chaining continues across
					// successive calls on the same instance; ECB passes a null IV with length 0.
					k = BCryptNative.Encrypt(_keyHandle, inputBuffer, blockSize, nint.Zero, _iv, _ivLength, outputBuffer, outputBuffer.Length, out encrypted, 0);
					if (k != 0)
					{
						throw new EngineException(0x003ed, "Encrypt Error: " + k);
					}

					//Copy the result to the output offset
					if (outputOffset > 0) Array.Copy(outputBuffer, 0, output, outputOffset, encrypted);
				}

				// Advancing both offsets by the bytes produced puts the next pass, and the padding
				// step, right after the data already handled.
				totalEncrypted += encrypted;
				inputOffset += encrypted;
				outputOffset += encrypted;
			}

			// Pad last block and encrypt
			if (isFinal && _paddingMode != PaddingMode.None)
			{
				// A fresh 16-byte block holds the leftover input bytes, so padding never touches
				// the caller's input array.
				inputBuffer = new byte[BlockSizeBytes];
				// inputOffset has been advanced past the whole blocks, so this copies only the
				// trailing partial bytes (0 when the input was block-aligned).
				Array.Copy(input, inputOffset, inputBuffer, 0, remainder);

				// Pad length is 16 - remainder; when remainder is 0 this fills an entire extra
				// block with padding.
				ApplyPadding(inputBuffer, remainder, BlockSizeBytes - remainder, _paddingMode);

				if (ctr)
                {
					// The padded block is encrypted in place; for CTR this uses the next counter
					// value after those the loop consumed.
					encrypted = ProcessCtr(inputBuffer, 0, inputBuffer.Length, inputBuffer, 0);
				}
				else
				{
					k = BCryptNative.Encrypt(_keyHandle, inputBuffer, inputBuffer.Length, nint.Zero, _iv, _ivLength, inputBuffer, inputBuffer.Length, out encrypted, 0);
					if (k != 0)
					{
						throw new EngineException(0x003ed, "Encrypt Error: " + k);
					}
				}

				// Writes the final padded block right after the whole blocks already in output.
				Array.Copy(inputBuffer, 0, output, outputOffset, encrypted);

				totalEncrypted += encrypted;
			}

			return totalEncrypted;
		}

		/// <summary>
		/// Mirrors EncryptBlocks. Input must be whole segments, and on a final call with padding
		/// the returned count excludes the padding bytes removed by RemovePadding.
		/// </summary>
		public int DecryptBlocks(byte[] input, int inputOffset, int inputCount, byte[] output, int outputOffset, bool isFinal)
        {
			if (_cipherMode == XtsMode)
            {
				return ProcessXts(input, inputOffset, inputCount, output, outputOffset, _position, false, isFinal);
			}

			// An empty input returns 0 before any size or padding check, so an empty final call
			// removes no padding.
			if (inputCount == 0) return 0;

			int k = 0;
			bool ctr = (_cipherMode == CtrMode);

			// A final call must have room for at least one segment at outputOffset.
			if (isFinal && output.Length - outputOffset < _inputBlockSize)
            {
				throw new EngineException(0x003ed, "The output buffer is too small.");
			}

			// Unlike EncryptBlocks, the check uses _inputBlockSize, so CFB8 accepts any length.
			if (inputCount % _inputBlockSize > 0)
			{
				throw new EngineException(0x003ed, "Length must be a multiple of InputBlockSize.");
			}

			int totalDecrypted = 0;
			int decrypted = 0;
			int blockSize = inputCount;
			byte[] inputBuffer = input;
			byte[] outputBuffer = output;

			// Same repeat-until-done pattern as EncryptBlocks. Here only inputOffset advances, and
			// output positions are outputOffset + totalDecrypted.
			while (blockSize > totalDecrypted)
			{
				blockSize = inputCount - totalDecrypted;

				if (ctr)
				{
					// CTR decryption is the same keystream XOR as encryption, so ProcessCtr serves
					// both directions.
					decrypted = ProcessCtr(input, inputOffset, blockSize, output, outputOffset + totalDecrypted);
				}
				else
				{
					if (inputOffset > 0)//Copy the input when it does not start at index zero
					{
						inputBuffer = new byte[blockSize];
						Array.Copy(input, inputOffset, inputBuffer, 0, inputBuffer.Length);
					}

					//Use a temporary buffer when the output does not start at index zero
					if (outputOffset > 0) outputBuffer = new byte[blockSize];

					// Passing _iv keeps the CBC or CFB chain in step with the matching
					// EncryptBlocks calls.
					k = BCryptNative.Decrypt(_keyHandle, inputBuffer, blockSize, nint.Zero, _iv, _ivLength, outputBuffer, outputBuffer.Length, out decrypted, 0);
					if (k != 0)
					{
						throw new EngineException(0x003ed, "Decrypt Error: " + k);
					}

					//Copy the result to the output offset
					if (outputOffset > 0)
						Array.Copy(outputBuffer, 0, output, outputOffset + totalDecrypted, decrypted);
				}

				// inputOffset moves forward by bytes produced, and the next pass recomputes what
				// is left from totalDecrypted.
				totalDecrypted += decrypted;
				inputOffset += decrypted;
			}

			if (isFinal && _paddingMode != PaddingMode.None)
			{
				// Padding is read from the end of the decrypted bytes. For example, 32 decrypted
				// bytes ending in PKCS7 byte 0x05 give 27 bytes, which are copied back to
				// outputOffset.
				var unpadded = RemovePadding(output, outputOffset, totalDecrypted, _paddingMode);
				Array.Copy(unpadded, 0, output, outputOffset, unpadded.Length);

				// The return value becomes the unpadded length, so callers must ignore output
				// bytes beyond it.
				totalDecrypted = unpadded.Length;
			}

			return totalDecrypted;
		}

		/// <summary>
		/// Builds CTR keystream by copying successive counter values from _iv into _counterBuffer,
		/// encrypting them with the ECB key and XORing with input. _iv is left at the next unused
		/// counter, so the following call continues the sequence.
		/// </summary>
		private int ProcessCtr(byte[] input, int inputOffset, int inputCount, byte[] output, int outputOffset)
        {
			int k = 0;
			int encrypted = 0;

			int bytesToEncrypt = inputCount;
			// Rounds up to whole counter blocks: inputCount 20 with 16-byte blocks gives 2 blocks
			// and 32 keystream bytes.
			long blockCount = (inputCount + _ivLength - 1) / _ivLength;
			int dataToEncrypt = (int) (blockCount * _ivLength);

			// The buffer only grows; a larger earlier buffer is reused and only its first
			// dataToEncrypt bytes are used.
			if (_counterBuffer.Length < dataToEncrypt)
            {
				_counterBuffer = new byte[dataToEncrypt];
			}

			// Each block gets the current counter, and then _iv is incremented. With 2 blocks,
			// counters iv and iv+1 are used and _iv ends at iv+2.
			for (int i = 0; i < blockCount; i++)
            {
				Array.Copy(_iv, 0, _counterBuffer, i * _ivLength, _ivLength);
				IncrementCounter(_iv, 1);
			}

			// A null IV with the ECB chaining set in Initialize encrypts each counter block
			// independently.
			k = BCryptNative.Encrypt(_keyHandle, _counterBuffer, dataToEncrypt, nint.Zero, null, 0, _counterBuffer, dataToEncrypt, out encrypted, 0);
			if (k != 0)
			{
				throw new EngineException(0x003ed, "ProcessCTR Error: " + k);
			}

			// Only inputCount bytes are XORed. For 20 bytes the last 12 keystream bytes are not
			// kept, and the next call starts from the next counter value.
			if (encrypted > bytesToEncrypt)
            {
				encrypted = bytesToEncrypt;
			}

			for (int i = 0; i < encrypted; i++)
			{
				output[i + outputOffset] = (byte) (input[i + inputOffset] ^ _counterBuffer[i]);
			}

			return encrypted;
		}

		/// <summary>
		/// Adds to a big-endian counter in place. The mod == 1 path is the one ProcessCtr uses.
		/// </summary>
		private void IncrementCounter(byte[] bytes, int mod)
		{
			// Walks from the last byte toward the first: FF bytes become 00 and carry on, and the
			// first non-FF byte is incremented. So ..01 FF FF becomes ..02 00 00, and all-FF wraps
			// to all zero.
			if (mod == 1)
			{
				for (int i = bytes.Length - 1; i >= 0; i--)
				{
					if ((bytes[i] & 0xFF) == 0xFF)
					{
						bytes[i] = 0;
					}
					else
					{
						bytes[i]++;
						break;
					}
				}
			}
			else
			{
				for (int i = bytes.Length - 1; i >= 0; i--)
				{
					int mod8 = mod & 0xFF;
					mod >>= 8;
					if (bytes[i] + mod8 > 255)
					{
						bytes[i] = (byte) ((bytes[i] + mod8) & 0xFF);
						mod++;
					}
					else
					{
						bytes[i] = (byte) (bytes[i] + mod8);
						if (mod == 0)
							break;
					}
				}
			}
		}

		/// <summary>
		/// Sets the XTS sector number used by the next EncryptBlocks or DecryptBlocks call.
		/// </summary>
		public void SetPosition(long start)
		{
			_position = start;
		}

		/// <summary>
		/// Changes the sector length for later XTS calls. On the native path the key must already
		/// exist, because the property is set on _keyHandle.
		/// </summary>
		public void SetMessageBlockLength(int length)
		{
			_messageBlockLength = length;
			if (_xtsSupported)
            {
				byte[] blockLength = BitConverter.GetBytes(length);
				if (BCryptNative.SetKeyProperty(_keyHandle, BCryptNative.MessageBlockLength, blockLength, blockLength.Length, 0) != 0)
				{
					throw new EngineException(0x003ed, "Failed to set MessageBlockLength property.");
				}
			}
		}

		/// <summary>
		/// XTS for a run of bytes starting at sector pos: natively when available, otherwise with
		/// the software tweak mask and ciphertext stealing. Returns bytes processed and advances
		/// _position by the whole sectors covered.
		/// </summary>
		public int ProcessXts(byte[] data, int offset, int len, byte[] output, int outputOffset, long pos, bool encrypt, bool isFinal)
		{
			// An empty call returns 0 and leaves _position unchanged.
			if (len == 0) return 0;
			// Ciphertext stealing needs at least one full block, so inputs under 16 bytes are
			// rejected.
			if (len < BlockSizeBytes)
			{
				throw new EngineException(0x003ed, "Invalid Input.");
			}

			int encrypted = 0;
			byte[] inputBuffer = data;
			byte[] outputBuffer = output;
			
			//Copy the input when it does not start at index zero
			if (offset > 0)
            {
				// Both paths index input from 0, so offset data is copied out first, and offset
				// output is written to a temporary buffer that is copied back at the end.
				inputBuffer = new byte[len];
				Array.Copy(data, offset, inputBuffer, 0, inputBuffer.Length);
			}
			//Use a temporary buffer when the output does not start at index zero
			if (outputOffset > 0) outputBuffer = new byte[len];

			if (_xtsSupported)
            {
				// The native provider takes the sector number as the IV argument, here the 8-byte
				// form of pos from BitConverter.
				byte[] sectorTweak = BitConverter.GetBytes(pos);

				int k;
				if (encrypt)
				{
					k = BCryptNative.Encrypt(_keyHandle, inputBuffer, len, nint.Zero, sectorTweak, sectorTweak.Length, outputBuffer, len, out encrypted, 0);
				}
				else
				{
					k = BCryptNative.Decrypt(_keyHandle, inputBuffer, len, nint.Zero, sectorTweak, sectorTweak.Length, outputBuffer, len, out encrypted, 0);
				}

				if (k != 0)
				{
					throw new EngineException(0x003ed, "Encrypt Error: " + k);
				}

				//Copy the result to the output offset
				if (outputOffset > 0) Array.Copy(outputBuffer, 0, output, outputOffset, len);

				// Whole sectors only: 4096 bytes with 512-byte sectors adds 8, while 100 bytes
				// adds nothing.
				_position = _position + (encrypted / _messageBlockLength);
				return encrypted;
			}

			// xor plain text with cipher bits made by encrypting the tweak
			long sector = pos;
			// From here the software path runs: mask = encrypted sector tweak multiplied by x per
			// block, then XOR, ECB, XOR on each full block, then stealing for a short tail.
			int status = 0;
			int processed = 0;	// numbers of bytes processed with the data key
			// For len 40: blockCount 2 and remaining 8, so lenBlock is 1. The last full block and
			// the 8-byte tail go through ciphertext stealing.
			int blockCount = len / BlockSizeBytes;	// number of blocks
			int remaining = len % BlockSizeBytes;	// remaining bytes which is smaller than a block

			// A partial tail is allowed only on a final call, because stealing rewrites the last
			// full block.
			if (remaining > 0 && !isFinal)
			{
				throw new EngineException(0x003ed, "Length is not a multiple of InputBlockSize.");
			}

			// The last full block is kept out of the bulk pass when there is a tail, since
			// stealing handles it separately.
			int lenBlock = remaining == 0 ? blockCount : blockCount - 1; // blocks except last block

			byte[] tweak = new byte[BlockSizeBytes];
			// Mask length is len rounded up to whole blocks (40 becomes 48), leaving room for the
			// extra tweak the stealing step needs.
			byte[] mask = new byte[(len + BlockSizeBytes - 1) / BlockSizeBytes * BlockSizeBytes];

			// create an xor mask
			// encrypt the tweak once per sector
			int i = 0;
			// Produces one 16-byte mask slot per full block. At each sector boundary (every 32
			// blocks for 512-byte sectors) the tweak is rebuilt from the next sector number.
			for (; i < blockCount || (i == 0); i++)
			{
				// encrypt the tweak
				if (i % (_messageBlockLength / BlockSizeBytes) == 0)
				{
					// The tweak input is the sector number written into the first 8 bytes with the
					// rest zero, then encrypted with the tweak key.
					Array.Clear(tweak, 0, BlockSizeBytes);
					ByteArrayHelper.WriteInt64(sector++, tweak, 0, 8);

					status = BCryptNative.Encrypt(_tweakKeyHandle, tweak, tweak.Length, nint.Zero, null, 0, tweak, tweak.Length, out encrypted, 0);
					if (status != 0)
					{
						throw new EngineException(0x003ed, "Encrypt Error: " + status);
					}
				}

				// copy result
				Array.Copy(tweak, 0, mask, i * BlockSizeBytes, BlockSizeBytes);

				// Multiplying after copying means block i of a sector gets the sector tweak times
				// x to the power i.
				MultiplyTweak(tweak);
			}

			// mask for the remaining block
			if (remaining > 0)
				Array.Copy(tweak, 0, mask, i * BlockSizeBytes, BlockSizeBytes);

			// First half of XOR-encrypt-XOR: the plaintext or ciphertext is masked into
			// outputBuffer, which the native call then processes in place.
			for (i = 0; i < lenBlock; i++)
			{
				int i_16 = i * BlockSizeBytes;

				outputBuffer[i_16]   = (byte) (inputBuffer[i_16]   ^ mask[i_16]);
				outputBuffer[1+i_16] = (byte) (inputBuffer[1+i_16] ^ mask[1+i_16]);
				outputBuffer[2+i_16] = (byte) (inputBuffer[2+i_16] ^ mask[2+i_16]);
				outputBuffer[3+i_16] = (byte) (inputBuffer[3+i_16] ^ mask[3+i_16]);
				outputBuffer[4+i_16] = (byte) (inputBuffer[4+i_16] ^ mask[4+i_16]);
				outputBuffer[5+i_16] = (byte) (inputBuffer[5+i_16] ^ mask[5+i_16]);
				outputBuffer[6+i_16] = (byte) (inputBuffer[6+i_16] ^ mask[6+i_16]);
				outputBuffer[7+i_16] = (byte) (inputBuffer[7+i_16] ^ mask[7+i_16]);
				outputBuffer[8+i_16] = (byte) (inputBuffer[8+i_16] ^ mask[8+i_16]);
				outputBuffer[9+i_16] = (byte) (inputBuffer[9+i_16] ^ mask[9+i_16]);
				outputBuffer[10+i_16] = (byte) (inputBuffer[10+i_16] ^ mask[10+i_16]);
				outputBuffer[11+i_16] = (byte) (inputBuffer[11+i_16] ^ mask[11+i_16]);
				outputBuffer[12+i_16] = (byte) (inputBuffer[12+i_16] ^ mask[12+i_16]);
				outputBuffer[13+i_16] = (byte) (inputBuffer[13+i_16] ^ mask[13+i_16]);
				outputBuffer[14+i_16] = (byte) (inputBuffer[14+i_16] ^ mask[14+i_16]);
				outputBuffer[15+i_16] = (byte) (inputBuffer[15+i_16] ^ mask[15+i_16]);
			}

			// process the full blocks
			if (encrypt)
				status = BCryptNative.Encrypt(_keyHandle, outputBuffer, lenBlock * BlockSizeBytes, nint.Zero, null, 0, outputBuffer, lenBlock * BlockSizeBytes, out encrypted, 0);
			else
				status = BCryptNative.Decrypt(_keyHandle, outputBuffer, lenBlock * BlockSizeBytes, nint.Zero, null, 0, outputBuffer, lenBlock * BlockSizeBytes, out encrypted, 0);

			// Only one native call covers all lenBlock blocks here, because ECB treats each block
			// independently and the per-block tweak is carried by the mask.
			if (status != 0)
			{
				throw new EngineException(0x003ed, "Encrypt Error: " + status);
			}

			processed += encrypted;

			// xor with cipher bits
			for (i = 0; i < lenBlock; i++)
			{
				int i_16 = i * BlockSizeBytes;

				outputBuffer[i_16] = (byte) (outputBuffer[i_16] ^ mask[i_16]);
				outputBuffer[1+i_16] = (byte) (outputBuffer[1+i_16] ^ mask[1+i_16]);
				outputBuffer[2+i_16] = (byte) (outputBuffer[2+i_16] ^ mask[2+i_16]);
				outputBuffer[3+i_16] = (byte) (outputBuffer[3+i_16] ^ mask[3+i_16]);
				outputBuffer[4+i_16] = (byte) (outputBuffer[4+i_16] ^ mask[4+i_16]);
				outputBuffer[5+i_16] = (byte) (outputBuffer[5+i_16] ^ mask[5+i_16]);
				outputBuffer[6+i_16] = (byte) (outputBuffer[6+i_16] ^ mask[6+i_16]);
				outputBuffer[7+i_16] = (byte) (outputBuffer[7+i_16] ^ mask[7+i_16]);
				outputBuffer[8+i_16] = (byte) (outputBuffer[8+i_16] ^ mask[8+i_16]);
				outputBuffer[9+i_16] = (byte) (outputBuffer[9+i_16] ^ mask[9+i_16]);
				outputBuffer[10+i_16] = (byte) (outputBuffer[10+i_16] ^ mask[10+i_16]);
				outputBuffer[11+i_16] = (byte) (outputBuffer[11+i_16] ^ mask[11+i_16]);
				outputBuffer[12+i_16] = (byte) (outputBuffer[12+i_16] ^ mask[12+i_16]);
				outputBuffer[13+i_16] = (byte) (outputBuffer[13+i_16] ^ mask[13+i_16]);
				outputBuffer[14+i_16] = (byte) (outputBuffer[14+i_16] ^ mask[14+i_16]);
				outputBuffer[15+i_16] = (byte) (outputBuffer[15+i_16] ^ mask[15+i_16]);
			}

			// Ciphertext stealing for a short tail. On encrypt, the last full block uses mask slot
			// lenBlock and the stolen block uses slot lenBlock+1. On decrypt the order is swapped,
			// so the stolen block is undone with the later tweak first.
			if (remaining != 0)
			{
				byte[] lastEncryptedBlock = new byte[BlockSizeBytes];
				int xorBlockOffset, lastCipherBlockOffset;

				if (encrypt)
				{
					xorBlockOffset = lenBlock * BlockSizeBytes;
					lastCipherBlockOffset = (lenBlock + 1) * BlockSizeBytes;
				}
				else
				{
					lastCipherBlockOffset = lenBlock * BlockSizeBytes;
					xorBlockOffset = (lenBlock + 1) * BlockSizeBytes;
				}

				// Processes the last full input block with its chosen tweak, giving an
				// intermediate block whose leading bytes become the output tail.
				for (int j = 0; j < BlockSizeBytes; j++)
					outputBuffer[j + lenBlock * BlockSizeBytes] = (byte) (inputBuffer[j + lenBlock * BlockSizeBytes] ^ mask[j + xorBlockOffset]);

				Array.Copy(outputBuffer, lenBlock * BlockSizeBytes, lastEncryptedBlock, 0, BlockSizeBytes);

				if (encrypt)
				{
					status = BCryptNative.Encrypt(_keyHandle, lastEncryptedBlock, BlockSizeBytes, nint.Zero, null, 0, lastEncryptedBlock, lastEncryptedBlock.Length, out encrypted, 0);
				}
				else
				{
					status = BCryptNative.Decrypt(_keyHandle, lastEncryptedBlock, BlockSizeBytes, nint.Zero, null, 0, lastEncryptedBlock, lastEncryptedBlock.Length, out encrypted, 0);
				}

				if (status != 0)
				{
					throw new EngineException(0x003ed, "Encrypt Error: " + status);
				}

				// Counts the full block just processed; the tail is added separately below.
				processed += encrypted;

				for (int j = 0; j < BlockSizeBytes; j++)
					outputBuffer[j + lenBlock * BlockSizeBytes] = (byte) (lastEncryptedBlock[j] ^ mask[j + xorBlockOffset]);

				// this rest code is executed once per one disk writing
				byte[] stolenBlock = lastEncryptedBlock;
				// The first remaining intermediate bytes move to the tail position. The input tail
				// bytes fill the front of the stolen block, and the rest of the stolen block comes
				// from the intermediate block.
				for (i = 0; i < remaining; i++)
				{
					stolenBlock[i] = inputBuffer[i + (lenBlock + 1) * BlockSizeBytes];
					outputBuffer[i + (lenBlock + 1) * BlockSizeBytes] = outputBuffer[i + lenBlock * BlockSizeBytes];
				}
				for (i = remaining; i < BlockSizeBytes; i++)
					stolenBlock[i] = outputBuffer[i + lenBlock * BlockSizeBytes];

				// The stolen block gets XOR-encrypt-XOR with the other tweak, and its result
				// replaces the last full block position.
				for (int j = 0; j < BlockSizeBytes; j++)
					stolenBlock[j] ^= mask[j + lastCipherBlockOffset];

				if (encrypt)
					status = BCryptNative.Encrypt(_keyHandle, stolenBlock, BlockSizeBytes, nint.Zero, null, 0, stolenBlock, BlockSizeBytes, out encrypted, 0);
				else
					status = BCryptNative.Decrypt(_keyHandle, stolenBlock, BlockSizeBytes, nint.Zero, null, 0, stolenBlock, BlockSizeBytes, out encrypted, 0);

				if (status != 0)
				{
					throw new EngineException(0x003ed, "Encrypt Error: " + status);
				}

				// Adds the tail length, so for len 40 processed ends at 16 + 16 + 8 = 40.
				processed += remaining;

				for (int j = 0; j < BlockSizeBytes; j++)
					outputBuffer[j + lenBlock * BlockSizeBytes] = (byte) (stolenBlock[j] ^ mask[j + lastCipherBlockOffset]);
			}

			// Integer division counts whole sectors only, as on the native path.
			_position = _position + (processed / _messageBlockLength);

			//Copy the result to the output offset
			if (outputOffset > 0) Array.Copy(outputBuffer, 0, output, outputOffset, len);

			return processed;
		}

		/// <summary>
		/// Encrypts whole 512-byte sectors in place, starting at a byte position that must fall on
		/// a sector boundary; sector number = position / 512. Position 4096 gives sector 8.
		/// </summary>
		public void EncryptXtsSector(byte[] data, long position)
		{
			if (position % XtsMessageBlockSize != 0)
			{
				throw new EngineException(0x003ed, "Position should be positive multiple of MessageBlockLength");
			}

			if (data.Length % XtsMessageBlockSize != 0)
			{
				throw new EngineException(0x003ed, "The length of the data should be positive multiple of MessageBlockLength");
			}

			int encrypted = 0;

			// The native path passes the sector number as the 8-byte IV, and the provider advances
			// it per 512 bytes.
			if (_xtsSupported)
            {
				byte[] sectorTweak = BitConverter.GetBytes(position / XtsMessageBlockSize);
				int k = BCryptNative.Encrypt(_keyHandle, data, data.Length, nint.Zero, sectorTweak, sectorTweak.Length, data, data.Length, out encrypted, 0);
				if (k != 0)
				{
					throw new EngineException(0x003ed, "Encrypt Error: " + k);
				}

				return;
			}

			// xor plain text with cipher bits made by encrypting the tweak
			long sector = position / XtsMessageBlockSize;
			// Software path: with 512-byte sectors every sector is exactly 32 blocks, and the mask
			// has one slot per block of data.
			int status = 0;

			int blockCount = data.Length / BlockSizeBytes;	// number of blocks
			int remaining = data.Length % BlockSizeBytes;		// remaining bytes which is smaller than a block
			int fullBlocks = remaining == 0 ? blockCount : blockCount - 1; // blocks except last block

			byte[] tweak = null;
			byte[] mask = new byte[data.Length];

			// create an xor mask
			// encrypt the tweak once per sector
			for (int i = 0; i < blockCount || i == 0; i++)
			{
				// encrypt the tweak
				if (i % (XtsMessageBlockSize / BlockSizeBytes) == 0)
				{
					tweak = new byte[BlockSizeBytes];

					// The sector number goes into the first 8 bytes of a zeroed 16-byte block,
					// which is encrypted into a new tweak array with the tweak key.
					byte[] sectorNumber = new byte[tweak.Length];
					byte[] sectorBytes = ByteArrayHelper.GetInt64Bytes(sector++, 8);
					Array.Copy(sectorBytes, 0, sectorNumber, 0, sectorBytes.Length);

					status = BCryptNative.Encrypt(_tweakKeyHandle, sectorNumber, sectorNumber.Length, nint.Zero, null, 0, tweak, tweak.Length, out encrypted, 0);
					if (status != 0)
					{
						throw new EngineException(0x003ed, "Encrypt Error: " + status);
					}

					// advance the tweak to the block inside the sector
					if ((position % XtsMessageBlockSize) / BlockSizeBytes != 0 && i == 0)
                    {
						for (int j = 0; j < (position % XtsMessageBlockSize) / BlockSizeBytes; j++)
                        {
							MultiplyTweak(tweak);
						}
					}
				}

				// copy result
				Array.Copy(tweak, 0, mask, i * BlockSizeBytes, BlockSizeBytes);
				// Each block's mask is the sector tweak multiplied by x once per earlier block in
				// that sector. For 1024 bytes, slots 0 and 32 start from sectors 8 and 9.
				MultiplyTweak(tweak);
			}

			// xor plain text with the mask
			for (int i = 0; i < fullBlocks; i++)
			{
				// XOR before and after a single ECB pass gives XTS for each full block.
				int block16 = i * BlockSizeBytes;
				data[block16] ^= mask[block16];
				data[1 + block16] ^= mask[1 + block16];
				data[2 + block16] ^= mask[2 + block16];
				data[3 + block16] ^= mask[3 + block16];
				data[4 + block16] ^= mask[4 + block16];
				data[5 + block16] ^= mask[5 + block16];
				data[6 + block16] ^= mask[6 + block16];
				data[7 + block16] ^= mask[7 + block16];
				data[8 + block16] ^= mask[8 + block16];
				data[9 + block16] ^= mask[9 + block16];
				data[10 + block16] ^= mask[10 + block16];
				data[11 + block16] ^= mask[11 + block16];
				data[12 + block16] ^= mask[12 + block16];
				data[13 + block16] ^= mask[13 + block16];
				data[14 + block16] ^= mask[14 + block16];
				data[15 + block16] ^= mask[15 + block16];
			}

			// ECB reads from a copy of the masked blocks and writes back into data, so the result
			// lands in place.
			byte[] fullData = ByteArrayHelper.CopyRange(data, 0, fullBlocks * BlockSizeBytes);
			status = BCryptNative.Encrypt(_keyHandle, fullData, fullData.Length, nint.Zero, null, 0, data, data.Length, out encrypted, 0);
			if (status != 0)
			{
				throw new EngineException(0x003ed, "Encrypt Error: " + status);
			}

			// encrypted data xor with the mask
			for (int i = 0; i < fullBlocks; i++)
			{
				int block16 = i * BlockSizeBytes;
				data[block16] ^= mask[block16];
				data[1 + block16] ^= mask[1 + block16];
				data[2 + block16] ^= mask[2 + block16];
				data[3 + block16] ^= mask[3 + block16];
				data[4 + block16] ^= mask[4 + block16];
				data[5 + block16] ^= mask[5 + block16];
				data[6 + block16] ^= mask[6 + block16];
				data[7 + block16] ^= mask[7 + block16];
				data[8 + block16] ^= mask[8 + block16];
				data[9 + block16] ^= mask[9 + block16];
				data[10 + block16] ^= mask[10 + block16];
				data[11 + block16] ^= mask[11 + block16];
				data[12 + block16] ^= mask[12 + block16];
				data[13 + block16] ^= mask[13 + block16];
				data[14 + block16] ^= mask[14 + block16];
				data[15 + block16] ^= mask[15 + block16];
			}

			if (remaining != 0) // there are remaining bytes which smaller than block size,
			{
				byte[] lastEncryptedBlock = new byte[BlockSizeBytes];
			
				for (int i = 0; i < BlockSizeBytes; i++)
					data[i + fullBlocks * BlockSizeBytes] ^= tweak[i];

				status = BCryptNative.Encrypt(_keyHandle, ByteArrayHelper.CopyRange(data, fullBlocks * BlockSizeBytes,
											     BlockSizeBytes), BlockSizeBytes, nint.Zero, null,
											     0, lastEncryptedBlock, lastEncryptedBlock.Length, out encrypted, 0);

				if (status != 0)
				{
					throw new EngineException(0x003ed, "Encrypt Error: " + status);
				}

				for (int i = 0; i < BlockSizeBytes; i++)
					data[i + fullBlocks * BlockSizeBytes] = (byte)(lastEncryptedBlock[i] ^ tweak[i]);

				MultiplyTweak(tweak);

				// this rest code is executed once per one disk writing
				byte[] stolenBlock = new byte[BlockSizeBytes];
				for (int i = 0; i < remaining; i++)
				{
					stolenBlock[i] = data[i + (fullBlocks + 1) * BlockSizeBytes];
					data[i + (fullBlocks + 1) * BlockSizeBytes] = data[i + fullBlocks * BlockSizeBytes];
				}
				for (int i = remaining; i < BlockSizeBytes; i++)
					stolenBlock[i] = data[i + fullBlocks * BlockSizeBytes];

				for (int i = 0; i < BlockSizeBytes; i++)
					stolenBlock[i] ^= tweak[i];

				status = BCryptNative.Encrypt(_keyHandle, stolenBlock, BlockSizeBytes, nint.Zero, null, 0, lastEncryptedBlock, lastEncryptedBlock.Length, out encrypted, 0);
				if (status != 0)
				{
					throw new EngineException(0x003ed, "Encrypt Error: " + status);
				}

				for (int i = 0; i < BlockSizeBytes; i++)
					data[i + fullBlocks * BlockSizeBytes] = (byte)(lastEncryptedBlock[i] ^ tweak[i]);
			}
		}

		/// <summary>
		/// Inverse of EncryptXtsSector with the same sector rules and tweak mask. The only
		/// difference on full blocks is the ECB direction, since XOR with the mask is its own
		/// inverse.
		/// </summary>
		public void DecryptXtsSector(byte[] data, long position)
		{
			if (position % XtsMessageBlockSize != 0)
			{
				throw new EngineException(0x003ed, "Position should be positive multiple of MessageBlockLength");
			}

			if (data.Length % XtsMessageBlockSize != 0)
			{
				throw new EngineException(0x003ed, "The length of the data should be positive multiple of MessageBlockLength");
			}

			int encrypted = 0;

			if (_xtsSupported)
            {
				// Must use the same position as the matching EncryptXtsSector call, or the sector
				// tweak differs.
				byte[] sectorTweak = BitConverter.GetBytes(position / XtsMessageBlockSize);
				int k = BCryptNative.Decrypt(_keyHandle, data, data.Length, nint.Zero, sectorTweak, sectorTweak.Length, data, data.Length, out encrypted, 0);
				if (k != 0)
				{
					throw new EngineException(0x003ed, "Decrypt Error: " + k);
				}

				return;
			}

			// xor cipher text with cipher bits made by encrypting the tweak
			long sector = position / XtsMessageBlockSize;
			// The mask is built exactly as in EncryptXtsSector, since XTS decryption uses the same
			// tweaks as encryption.
			int status = 0;

			int blockCount = data.Length / BlockSizeBytes;		// number of blocks
			int remaining = data.Length % BlockSizeBytes;		// remaining bytes which is smaller than a block
			int fullBlocks = remaining == 0 ? blockCount : blockCount - 1; // blocks except last block

			byte[] tweak = null;
			byte[] mask = new byte[data.Length];
			// create an xor mask
			// encrypt the tweak once per sector
			for (int i = 0; i < blockCount || i == 0; i++)
			{
				// encrypt the tweak
				if (i % (XtsMessageBlockSize / BlockSizeBytes) == 0)
				{
					tweak = new byte[BlockSizeBytes];

					byte[] sectorNumber = new byte[tweak.Length];
					byte[] sectorBytes = ByteArrayHelper.GetInt64Bytes(sector++, 8);
					Array.Copy(sectorBytes, 0, sectorNumber, 0, sectorBytes.Length);

					// Tweaks are always encrypted, never decrypted, even when the data is being
					// decrypted.
					status = BCryptNative.Encrypt(_tweakKeyHandle, sectorNumber, sectorNumber.Length, nint.Zero, null, 0, tweak, tweak.Length, out encrypted, 0);
					if (status != 0)
					{
						throw new EngineException(0x003ed, "Encrypt Error: " + status);
					}

					// advance the tweak to the block inside the sector
					if ((position % XtsMessageBlockSize) / BlockSizeBytes != 0 && i == 0)
                    {
						for (int j = 0; j < (position % XtsMessageBlockSize) / BlockSizeBytes; j++)
                        {
							MultiplyTweak(tweak);
						}
					}
				}

				// copy result
				Array.Copy(tweak, 0, mask, i * BlockSizeBytes, BlockSizeBytes);
				MultiplyTweak(tweak);
			}

			// xor cipher text with the mask
			for (int i = 0; i < fullBlocks; i++)
			{
				int block16 = i * BlockSizeBytes;
				data[block16] ^= mask[block16];
				data[1 + block16] ^= mask[1 + block16];
				data[2 + block16] ^= mask[2 + block16];
				data[3 + block16] ^= mask[3 + block16];
				data[4 + block16] ^= mask[4 + block16];
				data[5 + block16] ^= mask[5 + block16];
				data[6 + block16] ^= mask[6 + block16];
				data[7 + block16] ^= mask[7 + block16];
				data[8 + block16] ^= mask[8 + block16];
				data[9 + block16] ^= mask[9 + block16];
				data[10 + block16] ^= mask[10 + block16];
				data[11 + block16] ^= mask[11 + block16];
				data[12 + block16] ^= mask[12 + block16];
				data[13 + block16] ^= mask[13 + block16];
				data[14 + block16] ^= mask[14 + block16];
				data[15 + block16] ^= mask[15 + block16];
			}

			// Same copy-then-write-back pattern as encryption, using the inverse ECB operation.
			byte[] fullData = ByteArrayHelper.CopyRange(data, 0, fullBlocks * BlockSizeBytes);
			status = BCryptNative.Decrypt(_keyHandle, fullData, fullData.Length,
								    nint.Zero, null, 0, data, data.Length, out encrypted, 0);
			if (status != 0)
			{
				throw new EngineException(0x003ed, "Encrypt Error: " + status);
			}

			// decrypted data xor with the mask
			for (int i = 0; i < fullBlocks; i++)
			{
				int block16 = i * BlockSizeBytes;
				data[block16] ^= mask[block16];
				data[1 + block16] ^= mask[1 + block16];
				data[2 + block16] ^= mask[2 + block16];
				data[3 + block16] ^= mask[3 + block16];
				data[4 + block16] ^= mask[4 + block16];
				data[5 + block16] ^= mask[5 + block16];
				data[6 + block16] ^= mask[6 + block16];
				data[7 + block16] ^= mask[7 + block16];
				data[8 + block16] ^= mask[8 + block16];
				data[9 + block16] ^= mask[9 + block16];
				data[10 + block16] ^= mask[10 + block16];
				data[11 + block16] ^= mask[11 + block16];
				data[12 + block16] ^= mask[12 + block16];
				data[13 + block16] ^= mask[13 + block16];
				data[14 + block16] ^= mask[14 + block16];
				data[15 + block16] ^= mask[15 + block16];
			}

			if (remaining != 0) // there are remaining bytes which smaller than block size,
			{
				byte[] lastEncryptedBlock = new byte[BlockSizeBytes];

                byte[] nextTweak = new byte[tweak.Length];
                Array.Copy(tweak, 0, nextTweak, 0, tweak.Length);
                MultiplyTweak(nextTweak);

				for (int i = 0; i < BlockSizeBytes; i++)
					data[i + fullBlocks * BlockSizeBytes] ^= nextTweak[i];

				status = BCryptNative.Decrypt(_keyHandle, ByteArrayHelper.CopyRange(data, fullBlocks * BlockSizeBytes,
											     BlockSizeBytes), BlockSizeBytes, nint.Zero, null,
											     0, lastEncryptedBlock, lastEncryptedBlock.Length, out encrypted, 0);

				if (status != 0)
				{
					throw new EngineException(0x003ed, "Encrypt Error: " + status);
				}

				for (int i = 0; i < BlockSizeBytes; i++)
					data[i + fullBlocks * BlockSizeBytes] = (byte)(lastEncryptedBlock[i] ^ nextTweak[i]);

                // this rest code is executed once per one disk writing
                byte[] stolenBlock = new byte[BlockSizeBytes];
                for (int i = 0; i < remaining; i++)
                {
                    stolenBlock[i] = data[i + (fullBlocks + 1) * BlockSizeBytes];
                    data[i + (fullBlocks + 1) * BlockSizeBytes] = data[i + fullBlocks * BlockSizeBytes];
                }
                for (int i = remaining; i < BlockSizeBytes; i++)
                    stolenBlock[i] = data[i + fullBlocks * BlockSizeBytes];

                for (int i = 0; i < BlockSizeBytes; i++)
                    stolenBlock[i] ^= tweak[i];

                status = BCryptNative.Decrypt(_keyHandle, stolenBlock, BlockSizeBytes, nint.Zero, null, 0, lastEncryptedBlock, lastEncryptedBlock.Length, out encrypted, 0);

                if (status != 0)
                {
                    throw new EngineException(0x003ed, "Encrypt Error: " + status);
                }

                for (int i = 0; i < BlockSizeBytes; i++)
                    data[i + fullBlocks * BlockSizeBytes] = (byte)(lastEncryptedBlock[i] ^ tweak[i]);
            }
		}

		/// <summary>
		/// Multiplies a 16-byte tweak by x in GF(2^128) using the XTS little-endian byte order.
		/// Bits shift toward higher bytes from byte 0 up to byte 15, and a bit carried out of byte
		/// 15 is reduced with 0x87 (from x^128 + x^7 + x^2 + x + 1) into byte 0.
		/// </summary>
		private void MultiplyTweak(byte[] tweak)
		{
			byte carryIn = 0;
			byte carryOut = 0;

			// carryIn takes the top bit of the previous byte into bit 0 of the next. Byte 0x80
			// followed by 0x00 becomes 0x00 followed by 0x01.
			for (int i = 0; i < BlockSizeBytes; i++)
			{
				carryOut = (byte) (tweak[i] >> 7);
				tweak[i] = (byte) ((tweak[i] << 1 | carryIn) & 0xff);
				carryIn = carryOut;
			}

			// If byte 15 had its top bit set, the overflowing x^128 term folds back. A tweak with
			// only byte 15 = 0x80 becomes byte 0 = 0x87 and the rest zero.
			if (carryOut > 0)
			{
				tweak[0] ^= 0x87;
			}
		}

		/// <summary>
		/// Releases native resources now and stops the finalizer from repeating the work.
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Both Dispose and the finalizer take the same steps: keys and key memory first, then the
		/// provider handle.
		/// </summary>
		private void Dispose(bool disposing)
		{
			// Keys are destroyed before their provider is closed.
			ReleaseKeys();

			if (_algorithmHandle != nint.Zero)
			{
				BCryptNative.CloseAlgorithmProvider(_algorithmHandle, 0);
				_algorithmHandle = nint.Zero;
			}
		}

		/// <summary>
		/// Each handle is zeroed after release, so calling this more than once, as Initialize and
		/// Dispose do, releases nothing twice.
		/// </summary>
		private void ReleaseKeys()
		{
			// Each key is destroyed before its key-object memory is freed, because the native key
			// uses that memory until it is destroyed.
			if (_keyHandle != nint.Zero)
			{
				BCryptNative.DestroyKey(_keyHandle);
				_keyHandle = nint.Zero;
			}

			if (_keyObject != nint.Zero)
			{
				Marshal.FreeHGlobal(_keyObject);
				_keyObject = nint.Zero;
			}

			if (_tweakKeyHandle != nint.Zero)
			{
				BCryptNative.DestroyKey(_tweakKeyHandle);
				_tweakKeyHandle = nint.Zero;
			}

			if (_tweakKeyObject != nint.Zero)
			{
				Marshal.FreeHGlobal(_tweakKeyObject);
				_tweakKeyObject = nint.Zero;
			}
		}

		/// <summary>
		/// Writes padLength bytes starting at offset. For remainder 10, padLength is 6: PKCS7
		/// writes six 06 bytes, ANSIX923 writes five 00 bytes then 06, ISO10126 writes five random
		/// bytes then 06, and Zeros writes six 00 bytes.
		/// </summary>
		private static void ApplyPadding(byte[] buffer, int offset, int padLength, PaddingMode padding)
		{
			// A zero pad length writes nothing; EncryptBlocks always passes 1 to 16.
			if (padLength > 0)
            {
				switch (padding)
				{
					// Random filler comes from CryptoProviderFactory, and only the last byte
					// carries the length.
					case PaddingMode.ISO10126:
						CryptoProviderFactory.FillRandom(buffer, offset, padLength - 1);
						buffer[offset + padLength - 1] = (byte) (padLength & 0xFF);
						break;
					case PaddingMode.ANSIX923:
						for (int i = 0; i < padLength - 1; i++)
						{
							buffer[offset + i] = 0;
						}
						buffer[offset + padLength - 1] = (byte) (padLength & 0xFF);
						break;
					case PaddingMode.Zeros:
						for (int i = 0; i < padLength; i++)
						{
							buffer[offset + i] = 0;
						}
						break;
					// Every pad byte equals the pad length, which lets RemovePadding read the
					// length from the final byte.
					case PaddingMode.PKCS7:
						for (int i = 0; i < padLength; i++)
                        {
							buffer[offset + i] = (byte) (padLength & 0xFF);
						}
						break;
				}
			}
		}

		/// <summary>
		/// Returns a new array holding the bytes at offset minus the trailing padding. For PKCS7,
		/// ANSIX923 and ISO10126 the pad length is the last byte's value; for Zeros it is the count
		/// of trailing zero bytes.
		/// </summary>
		private static byte[] RemovePadding(byte[] buffer, int offset, int length, PaddingMode padding)
		{
			int padLength = 0;
			// An empty region skips all checks and returns an empty array.
			if (length > 0)
            {
				switch (padding)
				{
					case PaddingMode.ISO10126:
					{
						padLength = buffer[offset + length - 1];
					}
					break;
					case PaddingMode.ANSIX923:
					{
						padLength = buffer[offset + length - 1];
					}
					break;
					case PaddingMode.Zeros:
					{
						// Counts trailing zeros from the end: a region ending 41 00 00 gives
						// padLength 2. An all-zero region is removed entirely.
						while (length > padLength)
						{
							if (buffer[offset + length - padLength - 1] != 0)
								break;
							++padLength;
						}
					}
					break;
					case PaddingMode.PKCS7:
					{
						padLength = buffer[offset + length - 1];
					}
					break;
				}

				// A pad length beyond the region length cannot be valid, so it is reported as bad
				// padding instead of causing an out-of-range copy.
				if (padLength > length)
				{
					throw new EngineException(0x003ea,
								  "Invalid padding. This may be an indication that the key is incorrect.");
				}
			}

			// The result is a separate copy; DecryptBlocks copies it back over the front of the
			// decrypted region.
			byte[] result = new byte[length - padLength];
			Array.Copy(buffer, offset, result, 0, result.Length);

			return result;
		}
	}
}
