/*
 * Signs a hash or verifies a DSA signature over it, where the hash is either supplied directly or
 * computed from a file, a byte array or a stream. ComputeHash and VerifyHash both run
 * PrepareHashValue first, which hashes any configured input into hashValue. Sign or Verify then
 * loads a key into the shared DsaProvider, trims the hash to the length of Q and calls the
 * provider. The key and signerKey objects, the input sources and hashValue are shared state that
 * ResetState clears together. When useBase64 is on, hashValue and signatureValue hold encoded text
 * rather than raw bytes, and both sides convert it on the way in and out.
 */
using System;
using System.IO;
using System.Text;

using SharedCore;

namespace App.Crypto {
    /// <summary>
    /// Computes hash values and creates and verifies DSA signatures over them.
    /// </summary>
    internal class DsaSignatureTransform : FipsPolicy {
        /// <summary>
        /// Shared by key generation, signing and verification. Sign and Verify import their key
        /// again on each call, so the provider holds whichever key was loaded last.
        /// </summary>
        private DsaProvider dsaProvider;
        private int hashAlgorithmId;
        private bool useBase64;
        private CertificateData keyCertificate;
        private CertificateData signerKeyCertificate;
        private ProgressReporter progressReporter;
        /// <summary>
        /// Either supplied by the caller or opened by OpenInputStream from inputFilePath or
        /// inputBytes; CloseInputStream sets it back to null when it closes it.
        /// </summary>
        protected internal SharedCore.StreamAdapter inputStream;
        /// <summary>
        /// Set from Available when the stream is opened, or to -1 if that call throws;
        /// UpdateProgress uses it as the 100 percent mark.
        /// </summary>
        private long totalBytes;
        private long processedBytes;
        private int keySize;
        private int hashSignatureFormat;
        /// <summary>
        /// True when this object must close inputStream after hashing. That is always the case for
        /// streams it opened itself, and for caller streams only when
        /// closeInputStreamAfterProcessing is set.
        /// </summary>
        private bool closeInputStream;
        private bool closeInputStreamAfterProcessing;

        private DsaKeyValue key = new DsaKeyValue();
        private DsaKeyValue signerKey = new DsaKeyValue();
        private TextBuffer signatureValue = new TextBuffer();
        private TextBuffer hashValue = new TextBuffer();
        protected internal TextBuffer inputFilePath = new TextBuffer();
        protected internal ByteBuffer inputBytes = new ByteBuffer();

        public DsaSignatureTransform (object consumer, object runtime) : base(runtime) {
            if (consumer is ProgressReporter) {
                this.progressReporter = (ProgressReporter) consumer;
            }

            // Defaults are 1024-bit keys, signature format 0, and caller streams closed after
            // hashing.
            this.keySize = 1024;
            this.hashSignatureFormat = 0;
            this.closeInputStreamAfterProcessing = true;
            // The provider must exist before ResetState runs, because ResetState calls
            // InitializeAlgorithm on it.
            this.dsaProvider = new DsaProvider(CryptoHelper.LoadAsymmetricAlgorithm("dsa"), this.keySize);
            this.ResetState();
        }

        #region Public methods

        /// <summary>
        /// Gets the hash or text to be signed.
        /// </summary>
        public byte[] GetInputData () {
            return this.hashValue.ToArray();
        }

        /// <summary>
        /// Sets the hash or text to be signed.
        /// </summary>
        public void SetInputData (byte[] data) {
            // Clearing the other inputs makes PrepareHashValue use this value as the finished hash
            // instead of hashing anything.
            this.inputStream = null;
            this.inputBytes.Clear();
            this.inputFilePath.Clear();
            this.hashValue.SetBytes(data);
        }

        /// <summary>
        /// Gets the hashed signature.
        /// </summary>
        public byte[] GetSignatureValue () {
            return this.signatureValue.ToArray();
        }

        /// <summary>
        /// Sets the hashed signature.
        /// </summary>
        public void SetSignatureValue (byte[] signature) {
            this.signatureValue.SetBytes(signature);
        }

        /// <summary>
        /// Gets the hash algorithm identifier.
        /// </summary>
        public int GetHashAlgorithmId () {
            return this.hashAlgorithmId;
        }

        /// <summary>
        /// Sets the hash algorithm identifier.
        /// </summary>
        public void SetHashAlgorithmId (int algorithmId) {
            this.hashAlgorithmId = algorithmId;
        }

        /// <summary>
        /// Gets the input data to be signed.
        /// </summary>
        public byte[] GetInputBytes () {
            return this.inputBytes.ToArray();
        }

        /// <summary>
        /// Sets the input data to be signed.
        /// </summary>
        public void SetInputBytes (byte[] data) {
            // Only the stored hash is cleared, so an earlier file path or stream still takes part:
            // OpenInputStream prefers a set stream, then the file path, then these bytes.
            this.hashValue.Clear();
            this.inputBytes.SetBytes(data);
        }

        /// <summary>
        /// Gets the input file to be signed.
        /// </summary>
        public string GetInputFilePath () {
            return this.inputFilePath.GetString();
        }

        /// <summary>
        /// Sets the input file to be signed.
        /// </summary>
        public void SetInputFilePath (string path) {
            this.hashValue.Clear();
            this.inputFilePath.SetText(path);
        }

        /// <summary>
        /// Gets whether the hash and signature values are encoded.
        /// </summary>
        public bool GetUseBase64 () {
            return this.useBase64;
        }

        /// <summary>
        /// Sets whether the hash and signature values are encoded.
        /// </summary>
        public void SetUseBase64 (bool value) {
            this.useBase64 = value;
        }

        /// <summary>
        /// Gets the key used in signing. 
        /// </summary>
        /// <returns>An instance of the DsaKeyValue class.</returns>
        public DsaKeyValue GetKeyValue () {
            return this.key;
        }

        /// <summary>
        /// Sets the key used in signing.
        /// </summary>
        /// <param name="value">An instance of the DsaKeyValue class.</param>
        public void SetKeyValue (DsaKeyValue value) {
            this.key = value;
        }

        /// <summary>
        /// Gets the public key for signature verification.
        /// </summary>
        /// <returns>An instance of the DsaKeyValue class.</returns>
        public DsaKeyValue GetSignerKeyValue () {
            return this.signerKey;
        }

        /// <summary>
        /// Sets the public key for signature verification.
        /// </summary>
        /// <param name="value">An instance of the DsaKeyValue class.</param>
        public void SetSignerKeyValue (DsaKeyValue value) {
            this.signerKey = value;
        }

        /// <summary>
        /// Sets the certificate used for signing when no key is set.
        /// </summary>
        public void SetKeyCertificate (CertificateData certificate) {
            this.keyCertificate = certificate;
        }

        /// <summary>
        /// Gets the certificate used for signing.
        /// </summary>
        public CertificateData GetKeyCertificate () {
            return this.keyCertificate;
        }

        /// <summary>
        /// Sets the certificate used for verification when no signer key is set.
        /// </summary>
        public void SetSignerKeyCertificate (CertificateData certificate) {
            this.signerKeyCertificate = certificate;
        }

        /// <summary>
        /// Gets the certificate used for verification.
        /// </summary>
        public CertificateData GetSignerKeyCertificate () {
            return this.signerKeyCertificate;
        }

        protected internal override string ProcessProperty (ArgumentReader request) {
            if (request.Is("ExchangeAlgorithm")) {
                // The query flag is read but no value is stored; both a query and a set return an
                // empty string.
                request.IsQuery();
                return "";
            }
            else if (request.Is("KeySize")) {
                if (request.IsQuery()) {
                    return string.Concat((object) this.keySize) ?? "";
                }
                // The value is only stored here. It reaches the provider on the next GenerateKey,
                // and loading a key for signing or verifying overwrites it with that key's size.
                this.keySize = request.GetInt();
            }
            else if (request.Is("SignatureAlgorithm")) {
                if (request.IsQuery()) {
                    return "http://www.w3.org/2000/09/xmldsig#dsa-sha1";
                }
            }
            else if (request.Is("CloseInputStreamAfterProcessing")) {
                if (request.IsQuery()) {
                    return this.closeInputStreamAfterProcessing.ToString() ?? "";
                }
                this.closeInputStreamAfterProcessing = request.GetBool();
            }
            else if (request.Is("KeyFormat")) {
                if (request.IsQuery()) {
                    return string.Concat((object) this.key.GetKeyFormat()) ?? "";
                }
                this.key.SetKeyFormat(request.GetInt());
                this.signerKey.SetKeyFormat(request.GetInt());
            }
            else if (request.Is("UseFIPSCompliantAPI")) {
                if (request.IsQuery()) {
                    return base.ProcessProperty(request);
                }
                // Only a change of setting goes to the base class, and then a new provider is
                // created. The new provider starts without a key, and Sign and Verify import
                // theirs on each call.
                if (FipsPolicy.UseFipsCompliantApi != request.GetBool()) {
                    base.ProcessProperty(request);
                    this.dsaProvider = new DsaProvider(CryptoHelper.LoadAsymmetricAlgorithm("dsa"), this.keySize);
                }
            }
            else if (request.Is("HashSignatureFormat")) {
                if (request.IsQuery()) {
                    return string.Concat((object) this.hashSignatureFormat) ?? "";
                }
                this.hashSignatureFormat = request.GetInt();
            }
            else {
                // Property names not handled here go to FipsPolicy.
                return base.ProcessProperty(request);
            }
            return "";
        }

        /// <summary>
        /// Generates a random key.
        /// </summary>
        public void GenerateKey () {
            try {
                // Applies the configured keySize to the provider before generating, so a KeySize
                // property set earlier takes effect here.
                this.SetKeySize(this.keySize);
                this.dsaProvider.InitializeAlgorithm();
                // Exports the parameters with X and without normalisation; SetFromParameters then
                // stores all five numbers in key with leading zeros trimmed. The signer key is
                // left as it was.
                System.Security.Cryptography.DSAParameters dsap = this.dsaProvider.ExportDsaParameters(true, false);
                this.key.SetFromParameters(dsap);
            }
            catch (CryptoFailure e) {
                throw new EngineException(e);
            }
        }

        public void ResetTransform () {
            this.ResetState();
        }

        public void ComputeHash () {
            // Hashing runs before signing, so Sign sees the finished hashValue in whichever form
            // useBase64 selects.
            this.PrepareHashValue();
            this.Sign();
        }

        public bool VerifyHash () {
            this.PrepareHashValue();
            return this.Verify();
        }

        public void SetInputStream (SharedCore.StreamAdapter stream) {
            // Clearing hashValue makes the next PrepareHashValue hash this stream rather than
            // treat an old value as the hash.
            this.hashValue.Clear();
            this.inputStream = stream;
        }
        #endregion


        #region Private support methods

        protected internal virtual void ResetState () {
            // This generates a key inside the provider, but key and signerKey are cleared
            // afterwards, so nothing from that generated key is kept here.
            this.dsaProvider.InitializeAlgorithm();
            this.key.Clear();
            this.signerKey.Clear();
            this.hashValue.Clear();
            this.signatureValue.Clear();
            this.inputBytes.Clear();
            this.inputFilePath.Clear();
            // Only a stream this object owns is closed; a caller stream left open by
            // closeInputStreamAfterProcessing stays referenced.
            this.CloseInputStream();
            // The hash algorithm id returns to 2; CryptoHelper.GetHashAlgorithmName turns the id
            // into the name used for hashing and signing.
            this.hashAlgorithmId = 2;
            this.totalBytes = 0;
            this.processedBytes = 0;
            this.useBase64 = false;
        }

        /// <summary>
        /// Loads the signing key, or the key of the signing certificate
        /// when no key is set, into the DSA provider.
        /// </summary>
        private void LoadSigningKey () {

            bool flag = this.keyCertificate != null;
            // An explicit key wins over the certificate, which is read only when key is empty;
            // with neither present, error 102 is thrown.
            if (this.key.IsEmpty() && !flag) {
                throw new EngineException(102, "No Key specified.");
            }

            System.Security.Cryptography.DSAParameters parameters4
                = new System.Security.Cryptography.DSAParameters();
            if (flag && this.key.IsEmpty()) {
                parameters4 = this.GetCertificateParameters(this.keyCertificate);
            }
            else {
                this.key.FillParameters(ref parameters4);
            }
            try {
                this.dsaProvider.ImportParameters(parameters4);
            }
            catch (CryptoFailure e) {
                throw new EngineException(e);
            }
            // keySize is overwritten with the loaded key's size, so a later GenerateKey uses that
            // size unless KeySize is set again.
            this.keySize = this.dsaProvider.GetKeySize();
        }

        /// <summary>
        /// Loads the signer key, or the key of the signer certificate
        /// when no signer key is set, into the DSA provider.
        /// </summary>
        private void LoadVerificationKey () {

            bool flag = this.signerKeyCertificate != null;
            if (this.signerKey.IsEmpty() && !flag) {
                throw new EngineException(102, "No SignerKey specified.");
            }

            System.Security.Cryptography.DSAParameters parameters4 
                = new System.Security.Cryptography.DSAParameters();
            if (flag && this.signerKey.IsEmpty()) {
                parameters4 = this.GetCertificateParameters(this.signerKeyCertificate);
            }
            else {
                this.signerKey.FillParameters(ref parameters4);
            }
            try {
                this.dsaProvider.ImportParameters(parameters4);
            }
            catch (CryptoFailure e) {
                throw new EngineException(e);
            }
            // As with signing, keySize follows the imported signer key.
            this.keySize = this.dsaProvider.GetKeySize();
        }

        private void PrepareHashValue () {
            // Any file path, byte input or stream means hashing. The path and bytes stay set
            // afterwards, so a repeated call hashes them again, but an owned stream is gone once
            // it has been closed.
            if (this.inputFilePath.Size() > 0 || this.inputBytes.Size() > 0 || this.inputStream != null) {
                this.HashInput(this.hashValue);
                // With useBase64 on, the raw digest in hashValue is replaced by its encoded text
                // form, which Sign and Verify convert back before use.
                if (this.useBase64) {
                    TextBuffer hex = new TextBuffer();
                    CryptoHelper.AppendEncodedDigest(this.hashValue.ToArray(), this.hashValue.Size(), hex);
                    this.hashValue.SetBytes(hex.ToArray(), hex.Size());
                }
            }
            else {
                // With no input source, a hash set through SetInputData is required, otherwise
                // error 113 is thrown.
                if (this.hashValue.Size() <= 0) {
                    throw new EngineException(113, "Input data or HashValue must be specified.");
                }
            }
        }


        /// <summary>
        /// Checks that the hash is at least as long as Q, ignoring the leading
        /// zero bytes of Q, and cuts a longer hash down to that length.
        /// </summary>
        /// <param name="hash">The hash value to check.</param>
        /// <param name="hashLength">The length of the hash value.</param>
        private void AdjustHashLength (TextBuffer hash, int hashLength) {
            System.Security.Cryptography.DSAParameters parameters2;
            DsaKeyValue keys = new DsaKeyValue();

            try {
                // Q is read from the key currently imported into the provider, so LoadSigningKey
                // or LoadVerificationKey has to run before this method.
                parameters2 = this.dsaProvider.ExportParameters(false);
                keys.SetFromParameters(parameters2);
            }
            catch (CryptoFailure e1) {
                throw new EngineException(e1);
            }

            int startIndex = 0;
            byte[] pData = keys.GetQBytes();
            startIndex = pData.Length;
            // Counts the length of Q without its leading zero bytes; an empty Q gives 0 and the
            // loop body never runs.
            for (int i = 0; startIndex > 0 && pData[i] == 0; startIndex--, i++) {

            }

            // Example: a 20-byte Q rejects a 16-byte hash with a message asking for a 160 bit or
            // larger hash, lets a 20-byte hash through unchanged, and cuts a 32-byte hash to 20
            // bytes.
            if (startIndex > hashLength) {
                TextBuffer data2 = new TextBuffer();
                data2.SetText("Incorrect hash size for DSA.  Requires a ");
                data2.AppendNumber(startIndex * 8);
                data2.Append(" bit or larger hash.");
                throw new EngineException(106, data2.GetString());
            }

            if (startIndex < hashLength) {
                hash.Slice(0, startIndex);
            }
        }

        private void SetKeySize (int size) {
            this.dsaProvider.SetKeySize(size);
        }


        /// <summary>
        /// Retrieves the DSA parameters from the specified certificate.
        /// </summary>
        private System.Security.Cryptography.DSAParameters GetCertificateParameters (CertificateData certificate) {
            try {
                // The certificate's key object is unboxed to DSAParameters, and any failure here,
                // including a certificate whose key is not DSA, becomes error 121.
                System.Security.Cryptography.DSAParameters key = (System.Security.Cryptography.DSAParameters)
                     KeyFileParser.GetKeyParameters(certificate);
                CryptoProviderFactory.NormalizeParameters(ref key);
                return key;
            }
            catch (Exception) {
                throw new EngineException(121, "The specified certificate is not suitable for this operation.");
            }
        }

        private void OpenInputStream () {
            this.totalBytes = 0;
            this.processedBytes = 0;
            this.closeInputStream = false;
            // Streams created here are always owned and are closed after hashing; a file path
            // takes precedence over inputBytes.
            if (this.inputStream == null) {
                this.closeInputStream = true;
                if (this.inputFilePath.Size() > 0) {
                    try {
                        this.inputStream = new FileDataSource(this.inputFilePath.GetString());
                    }
                    catch (FileNotFoundException e) {
                        throw new EngineException(ErrorFileNotFound, "An I/O exception has occurred: " + EngineException.GetMessage(e));
                    }
                }
                else {
                    this.inputStream = new BytesInputStream(this.inputBytes.ToArray());
                }
            }
            else {
                this.closeInputStream = this.closeInputStreamAfterProcessing;
            }

            try {
                // A failure to report the size is tolerated: -1 makes UpdateProgress report a
                // percent of -1.
                this.totalBytes = this.inputStream.Available();
            }
            catch (Exception) {
                this.totalBytes = -1;
            }
        }


        private void CloseInputStream () {
            try {
                if (this.closeInputStream && this.inputStream != null) {
                    this.inputStream.Close();
                    // Dropping the reference means the next hash will not reuse this stream, so a
                    // caller stream has to be set again.
                    this.inputStream = null;
                }
            }
            catch (IOException) {
                throw new EngineException(ErrorWriting, "Error writing data.");
            }
        }


        private void HashInput (TextBuffer output) {
            string str = CryptoHelper.GetHashAlgorithmName(this.hashAlgorithmId);
            byte[] buf = new byte[BufferSize];
            int num = 0;
            this.OpenInputStream();

            try {
                System.Security.Cryptography.HashAlgorithm part2
                    = CryptoProviderFactory.CreateHashAlgorithm(str);
                do {
                    // Reading stops at the first call that returns zero or less, and each chunk
                    // goes to the hash with the final flag off.
                    num = this.inputStream.Read(buf);
                    if (num > 0) {
                        CryptoHelper.ProcessHashBlock(part2, buf, num, false, output);
                    }
                    // Called for every read, including the last one; UpdateProgress ignores counts
                    // of zero or less.
                    this.UpdateProgress(num);
                }
                while (num > 0);
                // A last call with an empty buffer and the final flag set completes the hash
                // computation.
                CryptoHelper.ProcessHashBlock(part2, FipsPolicy.EmptyBuffer, 0, true, output);
            }
            catch (IOException e1) {
                throw new EngineException(104, "An I/O exception has occurred: " + EngineException.GetMessage(e1));
            }
            catch (CryptoFailure e1) {
                throw new EngineException(106, EngineException.GetMessage(e1));
            }
            finally {
                // Runs on success and on failure, so an owned stream is closed even when hashing
                // throws.
                this.CloseInputStream();
            }
        }

        private void Sign () {

            string str = CryptoHelper.GetHashAlgorithmName(this.hashAlgorithmId);
            TextBuffer data3 = new TextBuffer();
            // The key is loaded before AdjustHashLength, which reads Q from the provider.
            this.LoadSigningKey();

            if (this.useBase64) {
                // In encoded mode hashValue holds text, so it is passed through
                // CryptoHelper.AppendHexBytes to get the bytes that are signed.
                CryptoHelper.AppendHexBytes(this.hashValue.GetString(), data3);
            }
            else {
                data3.SetBytes(this.hashValue.ToArray(), this.hashValue.Size());
            }

            // Cleared before the length check, so a rejected hash leaves no old signature behind.
            this.signatureValue.Clear();
            this.AdjustHashLength(data3, data3.Size());

            try {
                if (this.useBase64) {
                    TextBuffer data2 = new TextBuffer();
                    data2.SetBytes(this.dsaProvider.CreateSignature(data3.ToArray(), str, this.hashSignatureFormat));
                    // The signature is stored in the same encoded text form as the hash.
                    CryptoHelper.AppendEncodedDigest(data2.ToArray(), data2.Size(), this.signatureValue);
                }
                else {
                    this.signatureValue.SetBytes(this.dsaProvider.CreateSignature(data3.ToArray(), str, this.hashSignatureFormat));
                }
            }
            catch (CryptoFailure e) {
                throw new EngineException(e);
            }
        }


        private bool Verify () {

            string str = CryptoHelper.GetHashAlgorithmName(this.hashAlgorithmId);
            TextBuffer data2 = new TextBuffer(), data3 = new TextBuffer();

            // The key is loaded first, so a missing signer key (error 102) is reported before a
            // missing signature (error 124).
            this.LoadVerificationKey();

            if (this.signatureValue.Size() <= 0) {
                throw new EngineException(124, "HashSignature must be specified.");
            }

            // In encoded mode both the hash and the signature are read as text.
            if (this.useBase64) {
                CryptoHelper.AppendHexBytes(this.hashValue.GetString(), data2);
                CryptoHelper.AppendHexBytes(this.signatureValue.GetString(), data3);
            }
            else {
                data2.SetBytes(this.hashValue.ToArray(), this.hashValue.Size());
                data3.SetBytes(this.signatureValue.ToArray(), this.signatureValue.Size());
            }

            // The hash is cut the same way as in Sign, so a signature made from a longer hash
            // checks against that same full hash.
            this.AdjustHashLength(data2, data2.Size());

            try {
                // A mismatch returns false; only a CryptoFailure from the provider becomes an
                // exception.
                return this.dsaProvider.VerifySignature(data2.ToArray(), str, data3.ToArray());
            }
            catch (CryptoFailure e) {
                throw new EngineException(e);
            }
        }

        public virtual void UpdateProgress (long count) { 
            if (count <= 0) {
                return;
            }
            this.processedBytes += count;
            int num2 = -1;
            // Example: 512 of 2048 bytes gives 25 percent. When totalBytes is 0 or -1 the percent
            // stays -1, and results over 100 are capped at 100.
            if (this.totalBytes > 0) {
                num2 = (int) (this.processedBytes * 100 / this.totalBytes);
                if (num2 > 100) {
                    num2 = 100;
                }
            }
            this.RaiseProgress(this.processedBytes, num2);
        }

        public override void ReportStatus (int code, string message) {
            if (this.progressReporter != null) {
                // When the consumer passed to the constructor was not a ProgressReporter, status
                // and progress reports are dropped.
                this.progressReporter.OnStatus(code, message);
            }
        }

        public virtual void RaiseProgress (long bytes, int percent) {
            if (this.progressReporter != null) {
                this.progressReporter.OnProgress(bytes, percent);
            }
        }
        #endregion
    }
}
