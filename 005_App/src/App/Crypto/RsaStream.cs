/*
 * Performs RSA key generation, encryption with a recipient key, a private-key transform of the
 * whole input, and hash signing and verification. Input comes from a caller stream, a file path or
 * a byte array. Each whole-data operation loads a key, opens streams with OpenStreams, reads all
 * input into memory with ReadInput, calls the RsaWrapper, writes the result and closes streams in
 * a finally block. SignHash and VerifyHash first make sure hashValue holds a digest. A result
 * written to memory reaches outputBuffer when CloseStreams runs. RsaWrapper forwards each key and
 * crypto call to an AsymmetricAlgorithm cast to IRsaEngine.
 */
using System;
using System.IO;
using System.Resources;
namespace App.Crypto {
	[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
	internal class RsaStream:App.Crypto.FipsPolicy {
		/// <summary>
		/// Holds the working key. LoadKey and LoadPublicKey import into it before each operation,
		/// and ResetState gives it a freshly generated key.
		/// </summary>
		private App.Crypto.RsaWrapper rsa;
		/// <summary>
		/// Mapped to a hash name by CryptoHelper.GetHashAlgorithmName for hashing, signing,
		/// verifying and OAEP. ResetState sets it to 2.
		/// </summary>
		private int digestId;
		private App.Crypto.CertificateData privateKeyCertificate;

		private App.Crypto.CertificateData signerCertificate;

		private App.Crypto.CertificateData recipientCertificate;

		private RsaProgressListener progressListener;
		
		protected internal SharedCore.StreamAdapter InputStream;
		private SharedCore.StreamAdapter outputStream;
		/// <summary>
		/// Expected input length for progress percentages. OpenStreams sets it to -1 when the
		/// length cannot be read.
		/// </summary>
		private long totalBytes;
		private long processedBytes;
		
		private bool allowOverwrite;

		private bool encodeOutput;

		private bool useOaep;

		/// <summary>
		/// Size used by GenerateKey and when the wrapper is rebuilt. LoadKey and LoadPublicKey
		/// overwrite it with the size of the key they import.
		/// </summary>
		private int keySize;

		/// <summary>
		/// Passed with usePss to signing and verification. It starts at -1 and ResetState leaves it
		/// unchanged.
		/// </summary>
		private int saltLength;

		private bool usePss;

		/// <summary>
		/// Key data that takes precedence over the matching certificate. A certificate is used only
		/// when the corresponding key data is empty.
		/// </summary>
		private App.Crypto.RsaKeyData encryptionKeys = new App.Crypto.RsaKeyData();

		private App.Crypto.RsaKeyData recipientKeys = new App.Crypto.RsaKeyData();

		private App.Crypto.RsaKeyData signerKeys = new App.Crypto.RsaKeyData();
		
		protected internal App.Crypto.ByteBuffer PendingBuffer = new App.Crypto.ByteBuffer();

		private App.Crypto.TextBuffer signature = new App.Crypto.TextBuffer();

		/// <summary>
		/// Set directly by SetHashValue or filled by ComputeHash. Setting any input source clears
		/// it, and SetHashValue clears the input sources.
		/// </summary>
		private App.Crypto.TextBuffer hashValue = new App.Crypto.TextBuffer();

		private App.Crypto.TextBuffer inputPath = new App.Crypto.TextBuffer();

		private App.Crypto.TextBuffer outputPath = new App.Crypto.TextBuffer();
		
		private App.Crypto.ByteBuffer inputData = new App.Crypto.ByteBuffer();
		/// <summary>
		/// Receives the contents of an internally created MemoryOutput when CloseStreams closes it.
		/// GetOutputBuffer returns it.
		/// </summary>
		private App.Crypto.TextBuffer outputBuffer = new App.Crypto.TextBuffer();
		private App.Crypto.TextBuffer oaepParameters = new App.Crypto.TextBuffer();
		private App.Crypto.TextBuffer mgf1HashName = new App.Crypto.TextBuffer();
		/// <summary>
		/// Passed to RsaWrapper.VerifySignature. It starts true and ResetState leaves it unchanged.
		/// </summary>
		private bool checkDigestInfo;
		private bool closeInput;
		private bool closeOutput;
		private bool closeInputStreamAfterProcessing;
		private bool closeOutputStreamAfterProcessing;

	/// <summary>
	/// rsa must exist before ResetState runs, because ResetState generates a key in it. The flags
	/// set here and the MGF1 name are not touched by ResetState, so they keep their values across
	/// Reset.
	/// </summary>
	public RsaStream(object e, object o) : base(o) {
		if (e is RsaProgressListener) {
			progressListener = (RsaProgressListener) e;
		}
		keySize = 1024;
		rsa = new App.Crypto.RsaWrapper(App.Crypto.CryptoHelper.LoadAsymmetricAlgorithm("rsa"), keySize);
		saltLength = -1;
		checkDigestInfo = true;
		closeInputStreamAfterProcessing = true;
		closeOutputStreamAfterProcessing = true;
		ResetState();
		mgf1HashName.Set("SHA256");
	}

	public byte[] GetHashValue() {
		return hashValue.ToBytes();
	}

	public void SetHashValue(byte[] e) {
		// Clears every input source so PrepareHash uses this value instead of hashing input.
		// InputStream is dropped without being closed.
		InputStream = null;
		inputData.Clear();
		inputPath.Clear();
		hashValue.SetBytes(e);
	}

	public byte[] GetSignature() {
		return signature.ToBytes();
	}

	public void SetSignature(byte[] e) {
		signature.SetBytes(e);
	}

	public int GetDigestId() {
		return digestId;
	}

	public void SetDigestId(int e) {
		digestId = e;
	}

	public bool GetUseOaep() {
		return useOaep;
	}

	public void SetUseOaep(bool e) {
		useOaep = e;
	}

	public bool GetUsePss() {
		return usePss;
	}

	public void SetUsePss(bool e) {
		usePss = e;
	}

	public byte[] GetInputData() {
		return inputData.ToArray();
	}

	public void SetInputData(byte[] e) {
		// Setting input clears hashValue, so PrepareHash computes a fresh digest from this data.
		hashValue.Clear();
		inputData.Set(e);
	}

	public byte[] GetOutputBuffer() {
		return outputBuffer.ToBytes();
	}

	public String GetInputPath() {
		return inputPath.ToText();
	}

	public void SetInputPath(String e) {
		hashValue.Clear();
		inputPath.Set(e);
	}

	public String GetOutputPath() {
		return outputPath.ToText();
	}

	public void SetOutputPath(String e) {
		outputPath.Set(e);
	}

	public bool GetAllowOverwrite() {
		return allowOverwrite;
	}

	public void SetAllowOverwrite(bool e) {
		allowOverwrite = e;
	}

	public bool GetEncodeOutput() {
		return encodeOutput;
	}

	public void SetEncodeOutput(bool e) {
		encodeOutput = e;
	}

	public String GetMgf1HashName() {
		return mgf1HashName.ToText();
	}

	public void SetMgf1HashName(String e) {
		mgf1HashName.Set(e);
	}

	public String GetOaepParameters() {
		return oaepParameters.ToText();
	}

	public void SetOaepParameters(String e) {
		oaepParameters.Set(e);
	}

	public void SetPrivateKeyCertificate(App.Crypto.CertificateData e) {
		privateKeyCertificate = e;
	}

	public App.Crypto.CertificateData GetPrivateKeyCertificate() {
		return privateKeyCertificate;
	}

	public void SetSignerCertificate(App.Crypto.CertificateData e) {
		signerCertificate = e;
	}

	public App.Crypto.CertificateData GetSignerCertificate() {
		return signerCertificate;
	}

	public void SetRecipientCertificate(App.Crypto.CertificateData e) {
		recipientCertificate = e;
	}

	public App.Crypto.CertificateData GetRecipientCertificate() {
		return recipientCertificate;
	}

	public App.Crypto.RsaKeyData GetEncryptionKeys() {
		return encryptionKeys;
	}

	public void SetEncryptionKeys(App.Crypto.RsaKeyData e) {
		encryptionKeys = e;
	}

	public App.Crypto.RsaKeyData GetSignerKeys() {
		return signerKeys;
	}

	public void SetSignerKeys(App.Crypto.RsaKeyData e) {
		signerKeys = e;
	}

	public App.Crypto.RsaKeyData GetRecipientKeys() {
		return recipientKeys;
	}

	public void SetRecipientKeys(App.Crypto.RsaKeyData e) {
		recipientKeys = e;
	}




	/// <summary>
	/// Setter branches return an empty string, and unknown names go to the base class.
	/// ExchangeAlgorithm and SignatureAlgorithm answer queries only and report fixed strings.
	/// </summary>
	protected internal override String ProcessProperty(App.Crypto.ArgumentReader e) {
		if (e.IsName("UseOAEP")) {
			if (e.IsQuery()) {
				return useOaep + "";
			}
			useOaep = e.GetBool();
		} else if (e.IsName("UsePSS")) {
			if (e.IsQuery()) {
				return usePss + "";
			}
			usePss = e.GetBool();
		} else if (e.IsName("SaltLength")) {
			if (e.IsQuery()) {
				return saltLength + "";
			}
			saltLength = e.GetInt();
		} else if (e.IsName("KeySize")) {
			if (e.IsQuery()) {
				return keySize + "";
			}
			// Changes only the size used by the next GenerateKey or wrapper rebuild. The key
			// currently in the wrapper is untouched.
			keySize = e.GetInt();
		} else if (e.IsName("ExchangeAlgorithm") && e.IsQuery()) {
			return "RSA-PKCS1-KeyEx";
		} else if (e.IsName("SignatureAlgorithm") && e.IsQuery()) {
			return "http://www.w3.org/2000/09/xmldsig#rsa-sha1";
		} else if (e.IsName("CloseInputStreamAfterProcessing")) {
			if (e.IsQuery()) {
				return closeInputStreamAfterProcessing + "";
			}
			closeInputStreamAfterProcessing = e.GetBool();
		} else if (e.IsName("CloseOutputStreamAfterProcessing")) {
			if (e.IsQuery()) {
				return closeOutputStreamAfterProcessing + "";
			}
			closeOutputStreamAfterProcessing = e.GetBool();
		} else if (e.IsName("KeyFormat")) {
			if (e.IsQuery()) {
				return encryptionKeys.GetKeyFormat() + "";
			}
			// The same format value is applied to all three key holders, and a query reports the
			// encryptionKeys value.
			encryptionKeys.SetKeyFormat(e.GetInt());
			signerKeys.SetKeyFormat(e.GetInt());
			recipientKeys.SetKeyFormat(e.GetInt());
		} else if (e.IsName("UseFIPSCompliantAPI")) {
			if (e.IsQuery()) {
				return base.ProcessProperty(e);
			}
			// The wrapper is rebuilt only when the FIPS setting really changes, so the algorithm
			// loaded through CryptoHelper follows the new setting. The new wrapper gets the stored
			// keySize but no key.
			if (App.Crypto.FipsPolicy.Enabled != e.GetBool()) {
				base.ProcessProperty(e);
				rsa = new App.Crypto.RsaWrapper(App.Crypto.CryptoHelper.LoadAsymmetricAlgorithm("rsa"), keySize);
			}
		} else if (e.IsName("MGF1HashAlgorithm")) {
			if (e.IsQuery()) {
				return GetMgf1HashName() + "";
			}
			SetMgf1HashName(e.GetString());
		} else if (e.IsName("OAEPparams")) {
			if (e.IsQuery()) {
				return GetOaepParameters() + "";
			}
			SetOaepParameters(e.GetString());
		} else if (e.IsName("CheckDigestInfo")) {
			if (e.IsQuery()) {
				return checkDigestInfo + "";
			}
			checkDigestInfo = e.GetBool();
		} else {
			return base.ProcessProperty(e);
		}
		return "";
	}

	public void GenerateKey() {
		try {
			// The size is applied before generation, and the generated private parameters go into
			// encryptionKeys, so a later LoadKey imports this key.
			ApplyKeySize(keySize);
			rsa.GenerateKey();
			System.Security.Cryptography.RSAParameters pr = rsa.ExportRsaParameters(true, false);
			encryptionKeys.ImportPrivateParameters(pr);
		}
		catch (App.Crypto.CryptoFailure e) {
			throw new App.Crypto.EngineException(e);
		}
	}

	public void Reset() {
		ResetState();
	}

	public void SignData() {
        App.Crypto.TextBuffer to = new App.Crypto.TextBuffer();
		App.Crypto.TextBuffer oh = new App.Crypto.TextBuffer();
		String hashAlgo = App.Crypto.CryptoHelper.GetHashAlgorithmName(digestId);
        App.Crypto.TextBuffer encod = new App.Crypto.TextBuffer();
		// The OAEP label is read from oaepParameters as hex text only when OAEP is on and
		// parameters are set. Otherwise encod stays empty.
		if (useOaep && oaepParameters.ByteLength() > 0) {
			App.Crypto.CryptoHelper.AppendHexBytes(oaepParameters.ToText(), encod);
		}
		// The private key is loaded before any stream is opened, so a missing key fails with error
		// 102 without touching input or output.
		LoadKey();
		OpenStreams();
		try {
			// The whole input is read into memory and handed to the wrapper as one array.
			ReadInput(to);
			if (encodeOutput) {
				App.Crypto.CryptoHelper.AppendHexBytes(to.ToText(), oh);
				to.AppendBytes(oh.ToBytes(), oh.ByteLength());
				oh.Clear();
			}
			oh.SetBytes(rsa.DecryptData(to.ToBytes(), useOaep, encod.ToBytes(), hashAlgo, mgf1HashName.ToText()));
			outputStream._mt(oh.ToBytes()); // writes out to file if necessary
		}
		catch (IOException ie) {
			throw new App.Crypto.EngineException(104, "An I/O exception has occurred: " + App.Crypto.EngineException.GetMessage(ie));
		}
		catch (App.Crypto.CryptoFailure e) {
			throw new App.Crypto.EngineException(e);

        }
		finally {
			// Streams are closed on success and on failure. An in-memory result is copied into
			// outputBuffer at this point.
			CloseStreams();
		}
	}

	public void EncryptData() {
        App.Crypto.TextBuffer to = new App.Crypto.TextBuffer();
		App.Crypto.TextBuffer oh = new App.Crypto.TextBuffer();
		String hashAlgo = App.Crypto.CryptoHelper.GetHashAlgorithmName(digestId);
        App.Crypto.TextBuffer encod = new App.Crypto.TextBuffer();
		if (useOaep && oaepParameters.ByteLength() > 0) {
			App.Crypto.CryptoHelper.AppendHexBytes(oaepParameters.ToText(), encod);
		}
		// Passing true selects the recipient key or recipient certificate.
		LoadPublicKey(true);
		OpenStreams();
		try {
			ReadInput(to);
			oh.SetBytes(rsa.EncryptData(to.ToBytes(), useOaep, encod.ToBytes(), hashAlgo, mgf1HashName.ToText()));
			if (encodeOutput) {
				to.AppendBytes(oh.ToBytes(), oh.ByteLength());
				oh.Clear();
				App.Crypto.CryptoHelper.AppendEncodedDigest(to.ToBytes(), to.ByteLength(), oh);
			} 
			outputStream._mt(oh.ToBytes()); // writes out to file if necessary
		}
		catch (IOException ie) {
			throw new App.Crypto.EngineException(104, "An I/O exception has occurred: " + App.Crypto.EngineException.GetMessage(ie));
		}
		catch (App.Crypto.CryptoFailure e) {
			throw new App.Crypto.EngineException(e);
		}
		finally {
			CloseStreams();
		}
	}

	/// <summary>
	/// PrepareHash must run first so hashValue holds the digest to sign or verify.
	/// </summary>
	public void SignHash() {
		PrepareHash();
		CreateSignature();
	}
	
	public bool VerifyHash() {
		PrepareHash();
		return CheckSignature();
	}

	public void SetInputStream(SharedCore.StreamAdapter e) {
		hashValue.Clear();
		InputStream = e;
	}

	public void SetOutputStream(SharedCore.StreamAdapter e) {
		outputStream = e;
	}

	protected internal virtual void ResetState() {
		// The wrapper gets a newly generated key, replacing any imported one. saltLength, keySize,
		// checkDigestInfo, the close flags, the MGF1 name and the OAEP parameters keep their
		// values.
		rsa.GenerateKey();
		PendingBuffer.Clear();
		encryptionKeys.ResetBuffers();
		recipientKeys.ResetBuffers();
		signerKeys.ResetBuffers();
		hashValue.Clear();
		signature.Clear();
		inputData.Clear();
		outputBuffer.Clear();
		inputPath.Clear();
		outputPath.Clear();
		CloseStreams();
		digestId = 2;
		useOaep = false;
		allowOverwrite = false;
		encodeOutput = false;
		usePss = false;
		totalBytes = 0L;
		processedBytes = 0L;
	}

	private void LoadKey() {
		// Explicit encryptionKeys win over privateKeyCertificate, and with neither set error 102
		// is raised. After import, keySize is refreshed from the loaded key. For example,
		// importing a 2048-bit key changes a configured 1024 to 2048.
		bool store = privateKeyCertificate != null;
		if (encryptionKeys.IsEmpty() && !store) 
			throw new App.Crypto.EngineException(102, "No Key specified.");
		System.Security.Cryptography.RSAParameters k = new System.Security.Cryptography.RSAParameters();
		if (store && encryptionKeys.IsEmpty()) {
			k = GetCertificateKey(privateKeyCertificate, false);
		} else {
			encryptionKeys.ExportPrivateParameters(ref k);
		}
		try {
			rsa.ImportParameters(k);
		}
		catch (App.Crypto.CryptoFailure e) {
			throw new App.Crypto.EngineException(e);
		}
		keySize = rsa.GetKeySize();
	}

	private void LoadPublicKey(bool decrypt) {
		// decrypt true uses the recipient key or certificate (EncryptData), and false uses the
		// signer key or certificate (CheckSignature). Key data takes precedence over a
		// certificate, and having neither raises error 102.
		bool store = signerCertificate != null;
		bool store1 = recipientCertificate != null;
		if (decrypt && recipientKeys.IsEmpty() && !store1) 
			throw new App.Crypto.EngineException(102, "No RecipientKey specified.");
		if (!decrypt && signerKeys.IsEmpty() && !store) 
			throw new App.Crypto.EngineException(102, "No SignerKey specified.");
		System.Security.Cryptography.RSAParameters k = new System.Security.Cryptography.RSAParameters();
		if (decrypt)
		{
			if (store1 && recipientKeys.IsEmpty()) {
				k = GetCertificateKey(recipientCertificate, true);
			} else {
				recipientKeys.ExportPrivateParameters(ref k);
			}
		} else {
			if (store && signerKeys.IsEmpty()) {
				k = GetCertificateKey(signerCertificate, true);
			} else {
				signerKeys.ExportPrivateParameters(ref k);
			}
		}
		try {
			rsa.ImportParameters(k);
		}
		catch (App.Crypto.CryptoFailure e) {
			throw new App.Crypto.EngineException(e);
		}
		keySize = rsa.GetKeySize();
	}

    
    private void PrepareHash() {
         // Any input source (path, data or stream) forces a fresh digest into hashValue, replacing
         // a preset one. With no input, a previously set hashValue is used, and an empty one
         // raises error 113.
         if (inputPath.ByteLength() > 0 || inputData._kDC() > 0 || InputStream != null) {
            ComputeHash(hashValue);
			if (encodeOutput) {
				App.Crypto.TextBuffer val = new App.Crypto.TextBuffer();
				App.Crypto.CryptoHelper.AppendEncodedDigest(hashValue.ToBytes(), hashValue.ByteLength(), val);
				hashValue.AppendBytes(val.ToBytes(), val.ByteLength());
			}
		} else if (hashValue.ByteLength() <= 0) {
			throw new App.Crypto.EngineException(113, "Input data or HashValue must be specified.");
		}
    }

	private System.Security.Cryptography.RSAParameters GetCertificateKey(App.Crypto.CertificateData cer, bool decr) {
		// Any failure while reading or adjusting the certificate key is reported as error 121.
		try {
            System.Security.Cryptography.RSAParameters res = (System.Security.Cryptography.RSAParameters) App.Crypto.KeyFileParser._NmA(cer, decr);
            App.Crypto.CryptoProviderFactory._6kC(ref res);
            return res;
        }catch(Exception){
            throw new App.Crypto.EngineException(121, "The specified certificate is not suitable for this operation.");
        }
	}

	private void OpenStreams() {
		totalBytes = processedBytes = 0L;
		// The overwrite check applies only when output goes to a file this class creates, never to
		// a caller-supplied stream.
		if (outputStream == null && outputPath.ByteLength() > 0 && !allowOverwrite && File.Exists(outputPath.ToText())) {
			throw new App.Crypto.EngineException(111, "OutputFile already exists and Overwrite is False.");
		}
		closeInput = closeOutput = false;
		// Same source order as elsewhere: caller stream, then input path, then inputData. Sources
		// created here are always marked for closing.
		if (InputStream == null) {
			closeInput = true;
			if (inputPath.ByteLength() > 0) {
				try {
					InputStream = new SharedCore.FileDataSource(inputPath.ToText());
				}
				catch (FileNotFoundException ie) {
					throw new App.Crypto.EngineException(ErrorReadFailed, "An I/O exception has occurred: " + App.Crypto.EngineException.GetMessage(ie));
				}
			} else {
				InputStream = new SharedCore.BytesInputStream(inputData.ToArray());
			}
		} else {
			closeInput = closeInputStreamAfterProcessing;
		}
		try {
			// A value of -1 marks an unknown length, which turns off percentage reporting in
			// UpdateProgress.
			totalBytes = InputStream.GetBytesLeft();
		}
		catch (Exception) {
			totalBytes = -1;
		}
		// Output goes to the caller's stream, otherwise to a new file at outputPath, otherwise to
		// an in-memory buffer read back by CloseStreams.
		if (outputStream == null) {
			closeOutput = true;
			if (outputPath.ByteLength() > 0) {
				try {
					outputStream = new SharedCore.FileOutputStream(outputPath.ToText());
				}
				catch (FileNotFoundException ie) {
					throw new App.Crypto.EngineException(_6OB, "An I/O exception has occurred: " + App.Crypto.EngineException.GetMessage(ie));
				}
			} else {
				outputStream = new SharedCore.MemoryOutput();
				return;
			}
		} else {
			closeOutput = closeOutputStreamAfterProcessing;
		}
	}

	private void CloseStreams() {
		try {
			// Only streams marked for closing are closed and cleared. A caller stream left open
			// stays assigned for the next operation.
			if (closeInput && InputStream != null) {
				InputStream.Close();
				InputStream = null;
			}
			if (closeOutput && outputStream != null) {
				// The memory contents are read before Close, and this copy is the only path by
				// which results reach GetOutputBuffer.
				if (outputStream is SharedCore.MemoryOutput) {
					outputBuffer.SetBytes(((SharedCore.MemoryOutput) outputStream)._0Sc());
				}
				outputStream.Close();
				outputStream = null;
			}
		}
		catch (IOException) {
			throw new App.Crypto.EngineException(ErrorWriteFailed, "Error writing data.");
		}
	}

	/// <summary>
	/// Hashes the input chunk by chunk with the algorithm named by digestId, then sends a final
	/// empty block with lastChunk true so the digest is written into res. OpenStreams also prepares
	/// an output target, and CloseStreams closes both in finally.
	/// </summary>
	private void ComputeHash(App.Crypto.TextBuffer res) {
		String hashAlgo = App.Crypto.CryptoHelper.GetHashAlgorithmName(digestId);
		byte[] buf = new byte[ReadBufferSize];
		int ic = 0;
		OpenStreams();
		try {
			System.Security.Cryptography.HashAlgorithm hash = App.Crypto.CryptoProviderFactory._4zB(hashAlgo);
			do {
				ic = InputStream.Read(buf);
				if (ic > 0) {
					App.Crypto.CryptoHelper.ProcessHashBlock(hash, buf, ic, false, res);
				}
                 UpdateProgress(ic);
			} while (ic > 0);
			App.Crypto.CryptoHelper.ProcessHashBlock(hash, EmptyBytes, 0, true, res);
		}
		catch (IOException ie) {
			throw new App.Crypto.EngineException(104, "An I/O exception has occurred: " + App.Crypto.EngineException.GetMessage(ie));
		}
        catch (App.Crypto.CryptoFailure e){
            throw new App.Crypto.EngineException(106, App.Crypto.EngineException.GetMessage(e));
        }
		finally {
			CloseStreams();
		}
	}

	private void CreateSignature() 	// generate signature
	{
		// signature is cleared before signing, so a failed signing leaves it empty. With
		// encodeOutput, hashValue is read as text and converted by AppendHexBytes before signing,
		// and the result is encoded by AppendEncodedDigest. Otherwise raw bytes are used both
		// ways.
		String hashAlgo = App.Crypto.CryptoHelper.GetHashAlgorithmName(digestId);
		LoadKey();
        signature.Clear();
		try {
            if (encodeOutput) {
				App.Crypto.TextBuffer val = new App.Crypto.TextBuffer();
				App.Crypto.TextBuffer ar = new App.Crypto.TextBuffer();
                App.Crypto.CryptoHelper.AppendHexBytes(hashValue.ToText(), ar);
                val.SetBytes(rsa.SignData(ar.ToBytes(), hashAlgo, usePss, saltLength));
                App.Crypto.CryptoHelper.AppendEncodedDigest(val.ToBytes(), val.ByteLength(), signature);
            } else {
                signature.SetBytes(rsa.SignData(hashValue.ToBytes(), hashAlgo, usePss, saltLength));
            }
		} catch (App.Crypto.CryptoFailure e) {
			throw new App.Crypto.EngineException(e);
		}
	}

	private bool CheckSignature() {		// verify signature
		String hashAlgo = App.Crypto.CryptoHelper.GetHashAlgorithmName(digestId);
		App.Crypto.TextBuffer val = new App.Crypto.TextBuffer();
		App.Crypto.TextBuffer ar = new App.Crypto.TextBuffer();
		LoadPublicKey(false);
		// The signer key is loaded first, so a missing key reports error 102 before a missing
		// signature reports 124.
		if (signature.ByteLength() <= 0) {
			throw new App.Crypto.EngineException(124, "HashSignature must be specified.");
		}
		// With encodeOutput, both the signature and the hash are read as text through
		// AppendHexBytes. Otherwise they are copied as raw bytes.
		if (encodeOutput) {
			App.Crypto.CryptoHelper.AppendHexBytes(signature.ToText(), ar);
			App.Crypto.CryptoHelper.AppendHexBytes(hashValue.ToText(), val);
		} else {
			val.AppendBytes(hashValue.ToBytes(), hashValue.ByteLength());
			ar.AppendBytes(signature.ToBytes(), signature.ByteLength());
		}
		try {
			// checkDigestInfo is passed to the engine along with the PSS flag and the salt length.
			return rsa.VerifySignature(val.ToBytes(), hashAlgo, ar.ToBytes(), usePss, saltLength, checkDigestInfo);
		} catch (App.Crypto.CryptoFailure e) {
			throw new App.Crypto.EngineException(e);
		}
	}

	private void ReadInput(App.Crypto.TextBuffer to) {
		byte[] bigbuf = new byte[ReadBufferSize];
		int ic = 0;
		// Reads until Read returns zero or less and appends only the bytes actually read, so the
		// whole input ends up in memory.
		do {
			ic = InputStream.Read(bigbuf);
			if (ic > 0) {
				to.AppendBytes(bigbuf, ic);
			}
		} while (ic > 0);
	}

	private int GetCurrentKeySize() {
		return rsa.GetKeySize();
	}

	private void ApplyKeySize(int e) {
		rsa.SetKeySize(e);
	}

    public virtual void UpdateProgress(long e) {
        // Zero-length reads are ignored. Example: 512 of 2048 bytes gives 25, a count above the
        // total is capped at 100, and an unknown total reports -1.
        if (e <= 0) return;
        processedBytes += e;
        int x = -1;
        if (totalBytes > 0) {
            x = (int) ((processedBytes * 100) / (totalBytes));
            if (x > 100) {
                x = 100;
            }
        }
         NotifyProgress(processedBytes, x);
    }
			
    public override void ReportStatus(int e, String x) {
        if (progressListener != null)
            progressListener._nHC(e, x);
    }

    public virtual void NotifyProgress(long e, int x) {
        if (progressListener != null)
            progressListener._O6A(e, x);
    }
	} // class

	/// <summary>
	/// Every key and crypto call casts the held AsymmetricAlgorithm to IRsaEngine, so an algorithm
	/// lacking that interface throws InvalidCastException at its first such call.
	/// </summary>
	[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
	internal class RsaWrapper {
		private System.Security.Cryptography.AsymmetricAlgorithm algorithm;
		private int keySize;
		
		internal RsaWrapper(System.Security.Cryptography.AsymmetricAlgorithm e) {
			algorithm = e;
		}
		
		internal RsaWrapper(System.Security.Cryptography.AsymmetricAlgorithm e, int o) {
			algorithm = e;
			keySize = o;
		}

		protected internal System.Security.Cryptography.AsymmetricAlgorithm GetAlgorithm() {
			return algorithm;
		}

		/// <summary>
		/// Reads the size from the algorithm, not from the keySize field, so the result reflects an
		/// imported key.
		/// </summary>
		public int GetKeySize() {
			try {
				return App.Crypto.CryptoProviderFactory._nPc(algorithm);
			}
			catch (App.Crypto.CryptoFailure e) {
				throw new App.Crypto.EngineException(e);
			}
		}

		/// <summary>
		/// keySize is stored only after the algorithm accepts the new size.
		/// </summary>
		public void SetKeySize(int e) {
			try {
				App.Crypto.CryptoProviderFactory._5bB(algorithm, e);
				keySize = e;
			}
			catch (App.Crypto.CryptoFailure x) {
				throw new App.Crypto.EngineException(x);
			}
		}

		public void GenerateKey() { // generateKey
			((IRsaEngine)algorithm)._Yac();
		}

		public void ImportParameters(System.Security.Cryptography.RSAParameters e) { //addKey
			((IRsaEngine)algorithm)._6Fb(e);
		}

		/// <summary>
		/// Forwards with the second flag set to true. RsaStream.GenerateKey calls the two-argument
		/// form with false instead.
		/// </summary>
		public System.Security.Cryptography.RSAParameters ExportParameters(bool e) { // getKey
			return ExportRsaParameters(e, true);
		}

		public System.Security.Cryptography.RSAParameters ExportRsaParameters(bool o, bool a) { // getKey
			return ((IRsaEngine)algorithm)._K3b(o, a);
		}

		public byte[] EncryptData(byte[] o, bool a, byte[] e, object i, String ic) { 
        		return ((IRsaEngine)algorithm)._Pvb(o, a, e, i, ic);
		}

		public byte[] DecryptData(byte[] o, bool a, byte[] e, object i, String ic) { 
        		return ((IRsaEngine)algorithm)._b3b(o, a, e, i, ic);
		}

		
		public byte[] SignData(byte[] o, String a, bool e, int i) { // sign
			return ((IRsaEngine)algorithm)._lvA(o, a, e, a, i);
		}

		public bool VerifySignature(byte[] o, String a, byte[] e, bool i, int ic, bool r) { // verify
			return ((IRsaEngine)algorithm)._jBB(o, a, e, i, a, ic, r);
		}
	}
}
#pragma warning restore 1591
