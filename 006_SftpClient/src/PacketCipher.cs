/*
 * Transforms whole SSH packets with an authenticated cipher, either CHACHA20-POLY1305 with a
 * separate length key or aes-gcm. ProcessPacket first sizes a pending buffer from the 4-byte
 * length, decrypting that length first for ChaCha decryption. It returns 0 until the caller passes
 * at least that many bytes from the packet's first byte, then runs TransformPacket and clears the
 * size. GetBufferedLength exposes the size, so receive code can learn a packet's length before all
 * of it has arrived.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Security;
using System.Security.Cryptography;

namespace SftpClient {
	sealed class PacketCipher : ICryptoTransform, IDisposable {
		private iK cipher = null;
		private bool encrypting = false;
		private byte[] pending = null;
		private bool chaCha = false;
		private QS lengthCipher = null;
		private byte[] lengthKey = null;
		private bool disposed = false;
		/// <summary>
		/// For ChaCha, lengthKey and the packet key come from h at offsets 32 and 0, 32 bytes each.
		/// The FIPS-mode SftpException escapes, since only CryptographicException is caught.
		/// </summary>
		public PacketCipher(byte[] key, byte[] iv, int tagSize, bool encrypt, bool useChaCha) {
			try {
				this.chaCha = useChaCha;
				if (useChaCha) {
					if (GlobalSettings.adk) throw new SftpException("Chacha is not supported in FIPS compliance mode.");
					this.cipher = (iK) CryptoUtil.b("CHACHA20-POLY1305");
					(this.cipher as ij).f(true);
					this.lengthKey = FileHelper.h(key, 32, 32);
					key = FileHelper.h(key, 0, 32);
					this.lengthCipher = new QS();
				} else {
					this.cipher = (iK) CryptoUtil.b("aes-gcm");
				}
				this.cipher.t(key);
				this.cipher.Uc(iv);
				this.cipher.g(tagSize);
			} catch (CryptographicException) {
			}
			this.encrypting = encrypt;
		}
		/// <summary>
		/// lengthCipher is reset and keyed with lengthKey and the packet nonce on every call, and
		/// the 4 bytes at offset go through p. With an output array the result is written there and
		/// 0 returned; with null, K turns it into the returned int.
		/// </summary>
		public int ReadEncryptedLength(byte[] data, int offset, byte[] nonce, byte[] output, int outputOffset) {
			if (GlobalSettings.adk) throw new SftpException("Chacha is not supported in FIPS compliance mode.");
			this.lengthCipher.j();
			this.lengthCipher.T(this.lengthKey, nonce, 0L);
			byte[] header = FileHelper.h(data, offset, 4);
			this.lengthCipher.p(header);
			if (output != null) {
				Array.Copy(header, 0, output, outputOffset, 4);
				return 0;
			} else return FileHelper.K(header, 0, 4);
		}
		public int ProcessPacket(byte[] nonce, byte[] input, int offset, int count, byte[] output, int outputOffset) {
			if (this.pending == null) {
				if (count < 4) {
					return 0;
				}
				if (this.chaCha && !this.encrypting) {
					// The pending size is 4 + length + n()/8 tag bytes; a length of 32 with n()
					// 128 gives 4 + 32 + 16 = 52.
					this.pending = new byte[4 + ReadEncryptedLength(input, offset, nonce, null, 0) + this.cipher.n() / 8];
				} else {
					this.pending = new byte[4 + FileHelper.K(input, offset, 4) + this.cipher.n() / 8];
				}
			}
			// The whole pending length is copied from input at offset, so the completing call must
			// pass the packet from its first byte; earlier calls only fix the size.
			if (!(count < this.pending.Length)) {
				try {
					// For aes-gcm the body between length and tag must be a multiple of 16: 52 - 4
					// - 16 = 32 passes. This runs inside the try, so its failure surfaces as code
					// 1015.
					if (!this.chaCha && (this.GetBufferedLength() - 4 - this.cipher.n() / 8) % 16 != 0) {
						throw new SftpException(1014, "Invalid packet.");
					}
					// When encrypting with ChaCha, the plaintext length in input is overwritten in
					// place with its encrypted form before the copy.
					if (this.chaCha && this.encrypting) ReadEncryptedLength(input, offset, nonce, input, offset);
					Array.Copy(input, offset, this.pending, 0, this.pending.Length);
					this.TransformPacket(nonce, this.pending, output, outputOffset);
				} catch (Exception ex) {
					string message = "Packet " + (this.encrypting ? "encryption" : "decryption") + " failed: " + SftpException.V(ex);
					throw new SftpException(1015, message);
				}
				int length = this.pending.Length;
				this.pending = null;
				return length;
			} else return 0;
		}
		/// <summary>
		/// The 4 header bytes go to output unchanged and are also passed to the cipher through e.
		/// Decryption takes the tag from the last tagLength bytes; encryption appends t() after the
		/// body. IncrementCounter receives nonce after every packet in both directions.
		/// </summary>
		private void TransformPacket(byte[] nonce, byte[] packet, byte[] output, int outputOffset) {
			int length = packet.Length;
			byte[] header = new byte[4];
			Array.Copy(packet, 0, header, 0, header.Length);
			Array.Copy(packet, 0, output, outputOffset, 4);
			outputOffset += 4;
			int tagLength = this.cipher.n() / 8;
			pZ transform = null;
			if (this.encrypting) {
				this.cipher.e(header);
				this.cipher.Uc(nonce);
				transform = (pZ) this.cipher.CreateEncryptor();
			} else {
				this.cipher.e(header);
				this.cipher.Uc(nonce);
				byte[] tag = new byte[tagLength];
				Array.Copy(packet, length - tagLength, tag, 0, tagLength);
				this.cipher.K(tag);
				transform = (pZ) this.cipher.CreateDecryptor();
			}
			byte[] result = transform.TransformFinalBlock(packet, 4, length - 4 - tagLength);
			Array.Copy(result, 0, output, outputOffset, result.Length);
			if (this.encrypting) {
				byte[] tag = transform.t();
				Array.Copy(tag, 0, output, outputOffset + result.Length, tag.Length);
			}
			KeyExchangeAlgorithm.IncrementCounter(nonce);
		}
		public int GetBufferedLength() {
			return (this.pending == null ? 0 : this.pending.Length);
		}
		public bool IsReusable() {
			return true;
		}
		public bool SupportsMultipleBlocks() {
			return true;
		}
		public int GetBlockSize() {
			return 16;
		}
		public int GetOutputBlockSize() {
			return 16;
		}
		/// <summary>
		/// The ICryptoTransform calls do no work here; packets go through ProcessPacket.
		/// </summary>
		public int TransformBlock(byte[] inputBuffer, int inputOffset, int inputCount, byte[] outputBuffer, int outputOffset) {
			return 0;
		}
		public byte[] TransformFinalBlock(byte[] inputBuffer, int inputOffset, int inputCount) {
			return null;
		}
		public bool CanReuseTransform {
			get {
				return this.IsReusable();
			}
		}
		public bool CanTransformMultipleBlocks {
			get {
				return this.SupportsMultipleBlocks();
			}
		}
		public int InputBlockSize {
			get {
				return this.GetBlockSize();
			}
		}
		public int OutputBlockSize {
			get {
				return this.GetOutputBlockSize();
			}
		}
		/// <summary>
		/// Only sets disposed; later calls from Dispose or the finalizer return early.
		/// </summary>
		protected void ReleaseResources(bool disposing) {
			if (this.disposed) return;
			this.disposed = true;
		}
		~PacketCipher() {
			this.ReleaseResources(false);
		}
		public void Dispose() {
			this.ReleaseResources(true);
		}
	}
}
