/*
 * Computes a message digest or HMAC over input from a caller-supplied stream, a file path or an
 * in-memory byte array, and reports progress to an optional listener. SetAlgorithm and the
 * platform and FIPS switches rebuild the hash object through CreateAlgorithm, which also sets the
 * starting hashState. ProcessStream runs a whole job: OpenInput picks the source, each chunk read
 * goes through ProcessBlock, and a final empty block with lastChunk set leaves the digest in
 * outputBuffer. Callers can also call ProcessBlock directly to hash in steps. ProcessBlock moves
 * the shared hashState through its plain or HMAC cycle, so one object can start a new message
 * after finishing one.
 */
using System;
using System.IO;
using System.Resources;
namespace App.Crypto {
	[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
	internal class HashStream:App.Crypto.FipsPolicy {
	/// <summary>
	/// Algorithm identifiers for SetAlgorithm. Each of these values has its own case in
	/// CreateAlgorithm, and any other value is rejected there as unsupported.
	/// </summary>
	public const int Sha1 = 0;
	public const int Sha224 = 1;
	public const int Sha256 = 2;
	public const int Sha384 = 3;
	public const int Sha512 = 4;
	public const int Md2 = 5;
	public const int Md4 = 6;
	public const int Md5 = 7;
	public const int RipeMd160 = 8;
	public const int Md5Sha1 = 9;
	public const int HmacMd5 = 10;
	public const int HmacSha1 = 11;
	public const int HmacSha224 = 12;
	public const int HmacSha256 = 13;
	public const int HmacSha384 = 14;
	public const int HmacSha512 = 15;
	public const int HmacRipeMd160 = 16;
	public const int Sha3224 = 17;
	public const int Sha3256 = 18;
	public const int Sha3384 = 19;
	public const int Sha3512 = 20;
	public const int Sha512T224 = 21;
	public const int Sha512T256 = 22;

	private const int StateHash = 0;
	private const int StateHmac = 1;
	private const int StateHmacKeyed = 2;
	private const int StateHmacDone = 3;
	private const int StateHashDone = 4;

	/// <summary>
	/// ModeHmac has the same value as StateHmac, so when CreateAlgorithm assigns it, the HMAC
	/// object is left waiting for its key.
	/// </summary>
	private const int ModeHmac = 1;
	private const int ModeHmacKeyed = 2;


	private int algorithm;
	/// <summary>
	/// ActiveHash serves the plain-hash states 0 and 4, and keyedHash serves the HMAC states 1 to
	/// 3. CreateAlgorithm clears both and then assigns only one of them.
	/// </summary>
	protected internal System.Security.Cryptography.HashAlgorithm ActiveHash;
	private System.Security.Cryptography.KeyedHashAlgorithm keyedHash;

	protected internal HashProgressListener ProgressListener;
	protected internal SharedCore.StreamAdapter InputStream;
	private int hashState; //0=hash, 1=HMAC, 2=HMAC keyed, 3=HMAC done, 4=hash done
	/// <summary>
	/// Expected input length, used for percentages. It is -1 when the source length could not be
	/// read, and UpdateProgress then reports -1 instead of a percentage.
	/// </summary>
	private long totalBytes;
	private long processedBytes;

	/// <summary>
	/// When true, GetOutputBytes returns the digest encoded by CryptoHelper.AppendEncodedDigest.
	/// ResetState sets it to true.
	/// </summary>
	private bool encrypting;

	protected internal App.Crypto.TextBuffer InputPathBuffer = new App.Crypto.TextBuffer();
	protected internal App.Crypto.ByteBuffer InputBytesBuffer = new App.Crypto.ByteBuffer();
	private App.Crypto.TextBuffer outputBuffer = new App.Crypto.TextBuffer();
	/// <summary>
	/// Read only when an HMAC message starts (hashState 1 in ProcessBlock), so a new key takes
	/// effect from the next message.
	/// </summary>
	private App.Crypto.TextBuffer hmacKey = new App.Crypto.TextBuffer();

	private bool usePlatformHash = false;

	private bool closeInput;

	/// <summary>
	/// Decides whether a caller-supplied InputStream is closed after processing. Streams that
	/// OpenInput creates itself are always marked for closing.
	/// </summary>
	private bool closeInputStreamAfterProcessing;

	/// <summary>
	/// Passed to SHA-3 hash objects on each ProcessBlock call while a plain hash is active. The
	/// SHA3Version property sets it.
	/// </summary>
	private int sha3Version;

	/// <summary>
	/// The listener is optional: any other object leaves ProgressListener null, and notifications
	/// are then skipped. ResetState runs first, so the default algorithm object exists before the
	/// close flag and the SHA-3 version are set.
	/// </summary>
	public HashStream(object e, object o) : base(o) {
		if (e is HashProgressListener) {
			ProgressListener = (HashProgressListener) e;
		}
		ResetState();
		closeInputStreamAfterProcessing = true;
		sha3Version = 1;
	}

	public byte[] GetInputBytes() {
		return InputBytesBuffer.ToArray();
	}

	public void SetInputBytes(byte[] o) {
		InputBytesBuffer.Set(o);
	}

		// InputFile
	public String GetInputPath() {
		return InputPathBuffer.ToText();
	}

	public void SetInputPath(String o) {
		InputPathBuffer.Set(o);
	}

	public byte[] GetOutputBytes() {
		App.Crypto.TextBuffer e;

		// A buffer whose length equals the digest size in bytes counts as a raw digest. For
		// example, SHA-256 reports 256 bits, so a 32-byte buffer is raw. Only a raw buffer is
		// encoded when encrypting, and only a non-raw buffer is converted when not encrypting. The
		// other two combinations return the buffer unchanged.
		bool fi = !(outputBuffer.ByteLength() == GetHashSize() / 8);
		if (encrypting || fi) {
			// The current contents are copied first because outputBuffer is cleared before the
			// converted form is written back into it.
			e = new App.Crypto.TextBuffer();
			e.AppendBytes(outputBuffer.ToBytes(), outputBuffer.ByteLength());
			
			if (encrypting && !fi) {
				outputBuffer.Clear();
				CryptoHelper.AppendEncodedDigest(e.ToBytes(), e.ByteLength(), outputBuffer);
			}
			else if (!encrypting && fi) {
				outputBuffer.Clear();
				CryptoHelper.AppendHexBytes(e.ToText(), outputBuffer);
			}
		}
		return outputBuffer.ToBytes();
	}

		// Algorithm
	public void SetAlgorithm(int e) {
		algorithm = e;
		CreateAlgorithm();
	}
	
	public int GetAlgorithm() {
		return algorithm;
	}

		// HashKey
	public void SetHmacKey(byte[] o) {
		hmacKey.SetBytes(o);
	}

	public byte[] GetHmacKey() {
		return hmacKey.ToBytes();
	}

	public void SetEncrypting(bool e) {
		encrypting = e;
	}

	public bool IsEncrypting() {
		return encrypting;
	}

	public int GetHashSize() {
		// States 0 and 4 mean the plain hash is active. Every other state reads the size from the
		// HMAC object.
		if (hashState == 0 || hashState == 4)
			return App.Crypto.CryptoProviderFactory.GetHashSize(ActiveHash);
		return App.Crypto.CryptoProviderFactory.GetHashSize(keyedHash);
	}

	public void SetUsePlatformHash(bool e) {
		// The object is rebuilt only on a real change, since rebuilding discards any message
		// hashed so far.
		if (e != usePlatformHash) {
			usePlatformHash = e;
			CreateAlgorithm();
		}
	}

	public void ProcessStream() {
		byte[] buf = new byte[App.Crypto.FipsPolicy.ReadBufferSize];
		int ic = 0;
		
		// Clearing first means a failed run leaves no stale digest behind.
		outputBuffer.Clear();
		OpenInput();
		try {
			do {
				ic = InputStream.Read(buf);
				if (ic > 0) {
					// Only the ic bytes actually read are copied, so a short last read never
					// passes leftover bytes from an earlier fill of buf.
					ProcessBlock(ByteArrayHelper.CopyRange(buf, 0, ic), false);
				}
				// Called for every read, including the final zero-length one, which UpdateProgress
				// ignores.
				UpdateProgress(ic);
			} while (ic > 0);
			// An empty final block finishes the digest and leaves it in outputBuffer for
			// GetOutputBytes.
			ProcessBlock(App.Crypto.FipsPolicy.EmptyBytes, true);
		}
		catch (IOException ie) {
			throw new App.Crypto.EngineException(104, "An I/O exception has occurred: " + App.Crypto.EngineException.GetMessage(ie));
		}
		finally {
			// Runs on success and on failure, so a file opened by OpenInput is closed and
			// InputStream is dropped.
			CloseInput();			
		}
	}

	/// <summary>
	/// Returns an empty array for a non-final block, because outputBuffer is cleared first and
	/// filled only when lastChunk is true. The final call returns the raw digest.
	/// </summary>
	public byte[] ProcessBlock(byte[] buf, bool lastChunk) {
		int l = buf.Length;
		outputBuffer.Clear();
		try {
			// A finished hash (4) or HMAC (3) is reinitialised here, so the first block after a
			// completed message starts a new message.
			if (hashState == 4) {
				ActiveHash.Initialize();
				hashState = 0;
			}
			else if (hashState == 3) {
				keyedHash.Initialize();
				hashState = 1;
			}
		}
		catch (App.Crypto.CryptoFailure e) {
			throw new App.Crypto.EngineException(e);
		}
		// The HMAC key is applied once per message, on its first block. The state then moves to 2,
		// so later blocks skip this step.
		if (hashState == 1) {
			try {
				App.Crypto.CryptoProviderFactory.SetHmacKey(keyedHash, hmacKey.ToBytes());							
			}
			catch (App.Crypto.CryptoFailure e) {
				throw new App.Crypto.EngineException(e);
			}
			hashState = 2;
		} else if (hashState == 0 && algorithm <= Sha3512 && algorithm >= Sha3224) {
			((ISha3Hash)ActiveHash).SetSha3Version(sha3Version);					
		}
		// The final block goes to TransformFinalBlock, the digest is read out, and the state moves
		// to done: 3 for HMAC, 4 for a plain hash.
		if (lastChunk) {
			try {
				if (hashState == 2) {
					keyedHash.TransformFinalBlock(buf, 0, l);
					outputBuffer.SetBytes(App.Crypto.CryptoProviderFactory.GetHashValue(keyedHash));
					hashState = 3;
				}
				else {
					ActiveHash.TransformFinalBlock(buf, 0, l);
					outputBuffer.SetBytes(App.Crypto.CryptoProviderFactory.GetHashValue(ActiveHash));
					hashState = 4;
				}
			}
			catch (Exception e) {
				throw new App.Crypto.EngineException(0, App.Crypto.EngineException.GetMessage(e));
			}
		} else {
			try {
				// The output array is null because intermediate blocks only update the internal
				// hash state.
				if (hashState == 2) {
					keyedHash.TransformBlock(buf, 0, l, null, 0);						
				}
				else {
					ActiveHash.TransformBlock(buf, 0, l, null, 0);
				}
			}
			catch (Exception e) {
				throw new App.Crypto.EngineException(0, App.Crypto.EngineException.GetMessage(e));
			}
		}
		return outputBuffer.ToBytes();
	}


	public void Reset() {
		ResetState();
	}

	public void SetInputStream(SharedCore.StreamAdapter e) {
		InputStream = e;
	}

	/// <summary>
	/// Setter branches fall through to return an empty string, and only queries return a value.
	/// Names not handled here go to the base class.
	/// </summary>
	protected internal override String ProcessProperty(App.Crypto.ArgumentReader e) {
		if (e.IsName("HashSize") && e.IsQuery()) {
			return GetHashSize() + "";
		} else if (e.IsName("SHA3Version")) {
			if (e.IsQuery()) {
				return sha3Version.ToString() + "";
			}
			sha3Version = e.GetInt();
		} else if (e.IsName("CloseInputStreamAfterProcessing")) {
			if (e.IsQuery()) {
				return closeInputStreamAfterProcessing.ToString() + "";
			}
			closeInputStreamAfterProcessing = e.GetBool();
		} else if (e.IsName("UseFIPSCompliantAPI")) {
			if (e.IsQuery()) {
				return base.ProcessProperty(e);
			}
			// The algorithm is recreated only when the FIPS setting really changes.
			// CreateAlgorithm picks its provider from FipsPolicy.Enabled and resets hashState,
			// which drops any message in progress.
			if (App.Crypto.FipsPolicy.Enabled != e.GetBool()) {
				base.ProcessProperty(e);
				CreateAlgorithm();
			}
		} else if (e.IsName("UsePlatformHash")) {
			if (e.IsQuery()) {
				if (!usePlatformHash) {
					return "False";
				} else {
					return "True";
				}
			}
			SetUsePlatformHash(e.GetBool());
		} else {
			return base.ProcessProperty(e);
		}
		return "";
	}

	protected internal virtual void ResetState() {
		// Algorithm 2 is Sha256, the default after construction or Reset.
		algorithm = 2;
		CreateAlgorithm();		
		hmacKey.Clear();
		InputBytesBuffer.Clear();
		InputPathBuffer.Clear();
		outputBuffer.Clear();
		// CloseInput also drops any caller-supplied InputStream, so SetInputStream must be called
		// again after a reset.
		CloseInput();
		totalBytes = processedBytes = 0L;
		hashState = 0;
		encrypting = true;
	}


	protected internal virtual void CreateAlgorithm() {
		// Both objects are cleared first so the catch block can tell a failed creation (both null)
		// from a failed Initialize.
		ActiveHash = null;
		keyedHash = null;
		
		// Provider selector for CreateHash: 1 by default, 2 when FIPS mode is on, 3 for the
		// platform hash. FIPS is checked first, so it wins over the platform setting. HMAC objects
		// are created without this selector.
		int i = 1;
		if (App.Crypto.FipsPolicy.Enabled) {
			i = 2;
		} else if (usePlatformHash) {
			i = 3;
		}
		
		try {
			switch (algorithm) {
				case 0:
					ActiveHash = App.Crypto.CryptoProviderFactory.CreateHash("sha1", i);
					ActiveHash.Initialize();
					hashState = 0;
					break;
				case 1:
					ActiveHash = App.Crypto.CryptoProviderFactory.CreateHash("sha224", i);
					ActiveHash.Initialize();
					hashState = 0;
					break;
				case 2:
					ActiveHash = App.Crypto.CryptoProviderFactory.CreateHash("sha256", i);
					ActiveHash.Initialize();
					hashState = 0;
					break;
				case 3:
					ActiveHash = App.Crypto.CryptoProviderFactory.CreateHash("sha384", i);
					ActiveHash.Initialize();
					hashState = 0;
					break;
				case 4:
					ActiveHash = App.Crypto.CryptoProviderFactory.CreateHash("sha512", i);
					ActiveHash.Initialize();
					hashState = 0;
					break;
				case 21:
					ActiveHash = App.Crypto.CryptoProviderFactory.CreateHash("SHA512/224", i);
					ActiveHash.Initialize();
					hashState = 0;
					break;
				case 22:
					ActiveHash = App.Crypto.CryptoProviderFactory.CreateHash("SHA512/256", i);
					ActiveHash.Initialize();
					hashState = 0;
					break;		
				case 5:
					ActiveHash = App.Crypto.CryptoProviderFactory.CreateHash("md2", i);
					ActiveHash.Initialize();
					hashState = 0;
					break;
				case 6:
					ActiveHash = App.Crypto.CryptoProviderFactory.CreateHash("md4", i);
					ActiveHash.Initialize();
					hashState = 0;
					break;
				case 7:
					ActiveHash = App.Crypto.CryptoProviderFactory.CreateHash("md5", i);
					ActiveHash.Initialize();
					hashState = 0;
					break;
				case 8:
					ActiveHash = App.Crypto.CryptoProviderFactory.CreateHash("ripemd160", i);
					ActiveHash.Initialize();
					hashState = 0;
					break;
				case 9:
					ActiveHash = App.Crypto.CryptoProviderFactory.CreateHash("md5sha1", i);
					ActiveHash.Initialize();
					hashState = 0;
					break;
				case 10:
					keyedHash = App.Crypto.CryptoProviderFactory.CreateHmac("hmacmd5");
					keyedHash.Initialize();
					hashState = ModeHmac;
					break;
				case 16:
					keyedHash = App.Crypto.CryptoProviderFactory.CreateHmac("hmacripemd160");
					keyedHash.Initialize();
					hashState = ModeHmac;
					break;
				case 11:
					keyedHash = App.Crypto.CryptoProviderFactory.CreateHmac("hmacsha1");
					keyedHash.Initialize();
					hashState = ModeHmac;
					break;
				case 13:
					keyedHash = App.Crypto.CryptoProviderFactory.CreateHmac("hmacsha256");
					keyedHash.Initialize();
					hashState = ModeHmac;
					break;
				case 14:
					keyedHash = App.Crypto.CryptoProviderFactory.CreateHmac("hmacsha384");
					keyedHash.Initialize();
					hashState = ModeHmac;
					break;
				case 15:
					keyedHash = App.Crypto.CryptoProviderFactory.CreateHmac("hmacsha512");
					keyedHash.Initialize();
					hashState = ModeHmac;
					break;
				case 12:
					keyedHash = App.Crypto.CryptoProviderFactory.CreateHmac("hmacsha224");
					keyedHash.Initialize();
					hashState = ModeHmac;
					break;
				case Sha3224:
					ActiveHash = App.Crypto.CryptoProviderFactory.CreateHash("sha3_224", i);
					ActiveHash.Initialize();
					hashState = 0;
					break;
				case Sha3256:
					ActiveHash = App.Crypto.CryptoProviderFactory.CreateHash("sha3_256", i);
					ActiveHash.Initialize();
					hashState = 0;
					break;
				case Sha3384:
					ActiveHash = App.Crypto.CryptoProviderFactory.CreateHash("sha3_384", i);
					ActiveHash.Initialize();
					hashState = 0;
					break;
				case Sha3512:
					ActiveHash = App.Crypto.CryptoProviderFactory.CreateHash("sha3_512", i);
					ActiveHash.Initialize();
					hashState = 0;
					break;
				default:
					hashState = 0;
					throw new App.Crypto.EngineException(101, "Unsupported algorithm");
			}
		} catch (App.Crypto.CryptoFailure) {
			// A non-null object means creation succeeded and Initialize failed.
			if (ActiveHash != null || keyedHash != null)
				throw new App.Crypto.EngineException(101, "Initialization error");
			throw new App.Crypto.EngineException(101, "Unsupported algorithm");
		}
	}

	private void OpenInput() {
		totalBytes = processedBytes = 0L;
		closeInput = false;
		bool fi = false;
		// Source order: a caller-supplied stream, then a non-empty path, then the input byte
		// array. Sources created here are always closed afterwards. A caller's stream is closed
		// only if closeInputStreamAfterProcessing is set.
		if (InputStream == null) {
			closeInput = true;
			if (InputPathBuffer.ByteLength() > 0) {
				fi = true;
				try {
					InputStream = new SharedCore.FileDataSource(InputPathBuffer.ToText());
				}
				catch (FileNotFoundException ie) {
					throw new App.Crypto.EngineException(ErrorReadFailed, "An I/O exception has occurred: " + App.Crypto.EngineException.GetMessage(ie));
				}
			} else {
				InputStream = new SharedCore.BytesInputStream(InputBytesBuffer.ToArray());
			}
		} else {
			closeInput = closeInputStreamAfterProcessing;
		}

		try {
			// A file's length comes from its path, and any other source's length comes from the
			// bytes left in the stream. Any exception leaves totalBytes at -1.
			if (fi) {
				totalBytes = App.Crypto.CryptoHelper.GetStreamLength(InputPathBuffer.ToText());
			} else {
				totalBytes = InputStream.GetBytesLeft();
			}
		}
		catch (Exception) {
			totalBytes = -1;
		}
	}

	private void CloseInput() {
		try {
			if (closeInput && InputStream != null) {
				InputStream.Close();
			}
		}
		catch (IOException) {
			throw new App.Crypto.EngineException(ErrorWriteFailed, "Error writing data.");
		}
	    finally {
            // InputStream is cleared whether or not it was closed, so the next run reopens its
            // source unless the caller sets a stream again.
            InputStream = null;
	    }
	}

    public virtual void UpdateProgress(long e) {
		// Zero or negative counts are ignored. Example: 3000 bytes processed against an expected
		// 2000 gives 150, capped at 100. An unknown total (-1) reports -1.
		if (e <= 0)  return;
		processedBytes += e;
	    int x = -1;
        if (totalBytes > 0) {
            x = (int)((processedBytes * 100) / (totalBytes));
            if (x > 100) { // if more bytes then we thought
                x = 100;
            }
        }
        NotifyProgress(processedBytes, x);
    }

	/// <summary>
	/// Both notification methods do nothing when no listener was supplied to the constructor.
	/// </summary>
	public override void ReportStatus(int e, String x) {
		if (ProgressListener != null)
			ProgressListener.OnHashStatus(e, x);
	}

	public virtual void NotifyProgress(long e, int x) {
		if (ProgressListener != null)
			ProgressListener.OnHashProgress(e, x);
	}
} // class
} // namespace
#pragma warning restore 1591
