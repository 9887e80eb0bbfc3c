using System;
using System.IO;
using System.Security.Cryptography;

namespace App.Crypto {
	/// <summary>
	/// Base of the engines' crypto components: Config(name=value) settings and whether only
	/// FIPS-approved algorithms may be used (UseFIPSCompliantAPI).
	/// </summary>
	internal class FipsPolicy {
		public static bool Enabled = false;
		public static readonly byte[] EmptyBytes = new byte[0];
		/// <summary>The size of the buffer input is read in.</summary>
		public const int ReadBufferSize = 65536;
		protected const int ErrorWriteFailed = 105;
		protected const int ErrorReadFailed = 104;
		protected internal object Context;

		public FipsPolicy() { }
		public FipsPolicy(object context) { Context = context; }

		public string Config(string setting) { return ProcessProperty(new ArgumentReader(setting)); }

		protected internal virtual string ProcessProperty(ArgumentReader r) {
			if (r.Is("UseFIPSCompliantAPI")) {
				if (r.IsQuery()) return Enabled ? "True" : "False";
				Enabled = r.GetBool();
				return "";
			}
			throw new EngineException(202, "Unknown configuration setting: " + r.GetName());
		}

		public virtual void ReportStatus(int code, string message) { }
	}

	/// <summary>Creates and sets up the .NET ciphers.</summary>
	internal static class CryptoProviderFactory {
		public static SymmetricAlgorithm Create(string name) {
			switch (name.ToLowerInvariant()) {
				case "aes": return Aes.Create();
				case "tripledes": return TripleDES.Create();
				default: throw new EngineException(2801, "Unsupported algorithm: " + name);
			}
		}
		public static void SetCipherMode(SymmetricAlgorithm a, CipherMode mode) { a.Mode = mode; }
		public static void SetPadding(SymmetricAlgorithm a, PaddingMode padding) { a.Padding = padding; }
		public static int GetInputBlockSize(ICryptoTransform t) { return t.InputBlockSize; }
		public static int GetOutputBlockSize(ICryptoTransform t) { return t.OutputBlockSize; }

		/// <summary>A hash by name; the provider choice (1 default, 2 FIPS, 3 platform) is .NET's own in every case.</summary>
		public static HashAlgorithm CreateHash(string name, int provider) {
			switch (name.ToLowerInvariant()) {
				case "sha1": return SHA1.Create();
				case "sha256": return SHA256.Create();
				case "sha384": return SHA384.Create();
				case "sha512": return SHA512.Create();
				case "md5": return MD5.Create();
				case "sha3_256": if (SHA3_256.IsSupported) return new Sha3(SHA3_256.HashData, 256); break;
				case "sha3_384": if (SHA3_384.IsSupported) return new Sha3(SHA3_384.HashData, 384); break;
				case "sha3_512": if (SHA3_512.IsSupported) return new Sha3(SHA3_512.HashData, 512); break;
			}
			throw new CryptoFailure(2801, "Unsupported hash algorithm: " + name);
		}
		public static KeyedHashAlgorithm CreateHmac(string name) {
			switch (name.ToLowerInvariant()) {
				case "hmacmd5": return new HMACMD5();
				case "hmacsha1": return new HMACSHA1();
				case "hmacsha256": return new HMACSHA256();
				case "hmacsha384": return new HMACSHA384();
				case "hmacsha512": return new HMACSHA512();
			}
			throw new CryptoFailure(2801, "Unsupported hash algorithm: " + name);
		}
		/// <summary>The hash size in bits.</summary>
		public static int GetHashSize(HashAlgorithm h) { return h.HashSize; }
		public static byte[] GetHashValue(HashAlgorithm h) { return h.Hash; }
		public static void SetHmacKey(KeyedHashAlgorithm h, byte[] key) { h.Key = key; }

		/// <summary>SHA-3 over .NET's one-shot SHA3 functions (the input is kept until the final block).</summary>
		private class Sha3 : HashAlgorithm, ISha3Hash {
			private Func<byte[], byte[]> hash;
			private MemoryStream data = new MemoryStream();
			public Sha3(Func<byte[], byte[]> hash, int bits) { this.hash = hash; HashSizeValue = bits; }
			public void SetSha3Version(int version) { if (version != 1) throw new CryptoFailure(2801, "Only SHA-3 version 1 is available."); }
			public override void Initialize() { data.SetLength(0); }
			protected override void HashCore(byte[] array, int ibStart, int cbSize) { data.Write(array, ibStart, cbSize); }
			protected override byte[] HashFinal() { byte[] r = hash(data.ToArray()); data.SetLength(0); return r; }
		}
	}

	/// <summary>
	/// A decryptor handed on to .NET. Only AES (algorithm 0) and TripleDES (algorithm 8) are
	/// available; the other algorithms' decryptors refuse when created.
	/// </summary>
	internal class NetDecryptor : ICryptoTransform {
		private ICryptoTransform inner;
		protected NetDecryptor(string algorithm, byte[] key, byte[] iv, CipherMode mode, PaddingMode padding, int feedback) {
			if (algorithm == null) throw new EngineException(2801, "This encryption algorithm is not available.");
			SymmetricAlgorithm a = CryptoProviderFactory.Create(algorithm);
			a.Mode = mode;
			a.Padding = padding;
			if (feedback > 0) a.FeedbackSize = feedback;
			inner = a.CreateDecryptor(key, iv);
		}
		public bool CanReuseTransform { get { return inner.CanReuseTransform; } }
		public bool CanTransformMultipleBlocks { get { return inner.CanTransformMultipleBlocks; } }
		public int InputBlockSize { get { return inner.InputBlockSize; } }
		public int OutputBlockSize { get { return inner.OutputBlockSize; } }
		public int TransformBlock(byte[] i, int io, int ic, byte[] o, int oo) { return inner.TransformBlock(i, io, ic, o, oo); }
		public byte[] TransformFinalBlock(byte[] i, int io, int ic) { return inner.TransformFinalBlock(i, io, ic); }
		public void Dispose() { inner.Dispose(); }
	}
	internal class AesCbcDecryptor : NetDecryptor { public AesCbcDecryptor(byte[] k, byte[] iv, CipherMode m, PaddingMode p, int f) : base("aes", k, iv, m, p, f) { } }
	internal class TripleDesDecryptor : NetDecryptor { public TripleDesDecryptor(byte[] k, byte[] iv, CipherMode m, PaddingMode p, int f) : base("tripledes", k, iv, m, p, f) { } }
	internal class Block64DecryptorA : NetDecryptor { public Block64DecryptorA(byte[] k, byte[] iv, CipherMode m, PaddingMode p, int f) : base(null, k, iv, m, p, f) { } }
	internal class Block64DecryptorB : NetDecryptor { public Block64DecryptorB(byte[] k, byte[] iv, CipherMode m, PaddingMode p, int f) : base(null, k, iv, m, p, f) { } }
	internal class Block64DecryptorC : NetDecryptor { public Block64DecryptorC(byte[] k, byte[] iv, CipherMode m, PaddingMode p, int f) : base(null, k, iv, m, p, f) { } }
	internal class Block64DecryptorD : NetDecryptor { public Block64DecryptorD(byte[] k, byte[] iv, CipherMode m, PaddingMode p, int f) : base(null, k, iv, m, p, f) { } }
	internal class Block64DecryptorE : NetDecryptor { public Block64DecryptorE(byte[] k, byte[] iv, CipherMode m, PaddingMode p, int f) : base(null, k, iv, m, p, f) { } }
	internal class Block64DecryptorF : NetDecryptor { public Block64DecryptorF(byte[] k, byte[] iv, CipherMode m, PaddingMode p, int f) : base(null, k, iv, m, p, f) { } }
	internal class StreamlessDecryptor : NetDecryptor { public StreamlessDecryptor(byte[] k, byte[] iv, CipherMode m, PaddingMode p) : base(null, k, iv, m, p, 0) { } }
	internal class Block128Decryptor : NetDecryptor { public Block128Decryptor(byte[] k, byte[] iv, CipherMode m, PaddingMode p, int f) : base(null, k, iv, m, p, f) { } }
	internal class Block128Decryptor16 : NetDecryptor { public Block128Decryptor16(byte[] k, byte[] iv, CipherMode m, PaddingMode p, int r, int f) : base(null, k, iv, m, p, f) { } }
	internal class Block0Decryptor : NetDecryptor { public Block0Decryptor(byte[] k, byte[] iv, CipherMode m, PaddingMode p, int f) : base(null, k, iv, m, p, f) { } }
	internal class KeyedBlockDecryptor : NetDecryptor { public KeyedBlockDecryptor(byte[] k, byte[] iv, CipherMode m, PaddingMode p, int f, int rounds, int v) : base(null, k, iv, m, p, f) { } }

	/// <summary>Derives a key and IV from a password (PBKDF2 with SHA-1).</summary>
	internal class KeyDeriver {
		private string password = "";
		public void SetPassword(string value) { password = value ?? ""; }
		public void Derive(int iterations, byte[] key, byte[] iv, bool unused) {
			byte[] all = Rfc2898DeriveBytes.Pbkdf2(System.Text.Encoding.UTF8.GetBytes(password), new byte[8], iterations, HashAlgorithmName.SHA1, key.Length + iv.Length);
			Array.Copy(all, key, key.Length);
			Array.Copy(all, key.Length, iv, 0, iv.Length);
		}
	}

	/// <summary>A one-shot digest of bytes. The one algorithm the engines ask for (8) is MD5.</summary>
	internal class Md5Hasher {
		private byte[] input = new byte[0], hash = new byte[0];
		private bool encode = true;
		private int algorithm;
		public Md5Hasher(object consumer, object context) { }
		public void SetEncodeOutput(bool value) { encode = value; }
		public void SetInput(byte[] value) { input = value ?? new byte[0]; }
		public void SetAlgorithm(int value) { algorithm = value; }
		public void Compute() {
			if (algorithm != 8) throw new EngineException(2801, "Unsupported hash algorithm.");
			hash = MD5.HashData(input);
			if (encode) hash = System.Text.Encoding.ASCII.GetBytes(Convert.ToBase64String(hash));
		}
		public byte[] GetHash() { return hash; }
	}

	/// <summary>
	/// Encrypts or decrypts bytes, a file or a stream, into bytes or a file, handed on to .NET:
	/// algorithm 0 is AES and 8 is TripleDES (CBC, PKCS7); the others are not available here.
	/// </summary>
	internal class BlockCipherBase {
		private int algorithm, keySize = 256, teaAlgorithm;
		private bool overwrite, closeInput = true;
		private string outputFile = "", inputFile = "", password = "";
		private byte[] inputBytes, outputBytes = new byte[0], key = new byte[0], iv = new byte[0];
		private SharedCore.StreamAdapter inputStream;

		public BlockCipherBase(object consumer, object runtime, int algorithm) { this.algorithm = algorithm; }

		protected internal virtual string ProcessProperty(ArgumentReader r) { return ""; }
		public int GetAlgorithm() { return algorithm; }
		public void SetAlgorithm(int value) { algorithm = value; }
		public void Reset() { outputFile = inputFile = password = ""; inputBytes = null; inputStream = null; outputBytes = key = iv = new byte[0]; keySize = 256; }
		public int GetTeaAlgorithm() { return teaAlgorithm; }
		public void SetTeaAlgorithm(int value) { teaAlgorithm = value; }
		public int GetKeySize() { return keySize; }
		public void SetKeySize(int value) { keySize = value; }
		public int GetBlockSize() { return algorithm == 8 ? 64 : 128; }
		public int GetIvLength(int blockSize) { return blockSize / 8; }
		public void SetOverwrite(bool value) { overwrite = value; }
		public void SetOutputFile(string value) { outputFile = value ?? ""; }
		public void SetCloseInputStream(bool value) { closeInput = value; }
		public void SetInputStream(SharedCore.StreamAdapter value) { inputStream = value; }
		public void SetInputBytes(byte[] value) { inputBytes = value; }
		public void SetInputFile(string value) { inputFile = value ?? ""; }
		public void SetPassword(string value) { password = value ?? ""; }
		public void SetIV(byte[] value) { iv = value; }
		public void SetKey(byte[] value) { key = value; }
		public byte[] GetOutputBytes() { return outputBytes; }
		public void Encrypt() { Run(true); }
		public void Decrypt() { Run(false); }

		private void Run(bool encrypt) {
			string name = algorithm == 0 ? "aes" : algorithm == 8 ? "tripledes" : null;
			if (name == null) throw new EngineException(2801, "This encryption algorithm is not available.");
			SymmetricAlgorithm a = CryptoProviderFactory.Create(name);
			a.Mode = CipherMode.CBC;
			a.Padding = PaddingMode.PKCS7;
			byte[] k = key, v = iv;
			if (password.Length > 0) {
				k = new byte[(algorithm == 8 ? 192 : keySize) / 8];
				v = new byte[GetIvLength(GetBlockSize())];
				KeyDeriver d = new KeyDeriver();
				d.SetPassword(password);
				d.Derive(10, k, v, false);
			}
			if (outputFile.Length > 0 && !overwrite && File.Exists(outputFile)) throw new EngineException(2801, "Output file exists and Overwrite is set to False.");
			Stream src = inputStream != null ? inputStream.BaseStream : inputFile.Length > 0 ? File.OpenRead(inputFile) : new MemoryStream(inputBytes ?? new byte[0]);
			Stream dst = outputFile.Length > 0 ? File.Create(outputFile) : new MemoryStream();
			try {
				using (ICryptoTransform t = encrypt ? a.CreateEncryptor(k, v) : a.CreateDecryptor(k, v))
				using (CryptoStream cs = new CryptoStream(dst, t, CryptoStreamMode.Write, true)) {
					src.CopyTo(cs);
				}
				if (dst is MemoryStream) outputBytes = ((MemoryStream) dst).ToArray();
			} catch (CryptographicException ex) {
				throw new EngineException(ex, 2801, EngineException.GetMessage(ex));
			} finally {
				if (inputStream == null || closeInput) src.Dispose();
				dst.Dispose();
			}
		}
	}
}
namespace App.Crypto { /// <summary>Told of a hash's progress (status messages, bytes done and percent).</summary>
	internal interface HashProgressListener { void OnHashStatus(int code, string message); void OnHashProgress(long bytes, int percent); }
	/// <summary>A SHA-3 hash whose version (padding variant) can be set; .NET's SHA-3 has only the standard one (1).</summary>
	internal interface ISha3Hash { void SetSha3Version(int version); }
	}
