/*
 * Stores the five DSA numbers P, Q, G, Y and the private X as byte buffers, and converts them to
 * and from key text and DSAParameters structures. Key text is first checked by ValidateKeyText,
 * then sent either to a container import or to KeyFileParser.Decode, and both paths end in
 * LoadParameters, which trims leading zero bytes. Export runs the other way, through
 * FillParameters and KeyFileParser, with keyFormat choosing the encoding. The publicKeyText and
 * privateKeyText buffers are reused by each export and cleared before it. An empty key exports as
 * an empty string, and null or empty key text imports as a no-op.
 */
using System;
using System.Text;
using System.Security;

namespace App.Crypto {
    /// <summary>
    /// Holds the parameters of a DSA key and imports and exports them
    /// in the supported text formats.
    /// </summary>
    /// 
    internal class DsaKeyValue : AsymmetricKeyBase {
        /// <summary>
        /// Selects the export encoding. Formats 0 and 2 write a key blob through
        /// KeyFileParser.Encode, and for private keys 0 asks for the PKCS1 label while 2 asks for
        /// PKCS8. Any other value goes through ExportKeyTo. The constructor sets 2.
        /// </summary>
        private int keyFormat;

        // DSA Algorithm Parameters
        private TextBuffer p = new TextBuffer();
        private TextBuffer q = new TextBuffer();
        private TextBuffer g = new TextBuffer();
        private TextBuffer y = new TextBuffer();
        private TextBuffer x = new TextBuffer();
        /// <summary>
        /// Output buffers for the last export; each export clears and refills them, so their
        /// contents change on the next call.
        /// </summary>
        private TextBuffer publicKeyText = new TextBuffer();
        private TextBuffer privateKeyText = new TextBuffer();

        /// <summary>
        /// Constructs an empty key.
        /// </summary>
        public DsaKeyValue () : base() {
            // Clear empties every parameter buffer before the format default is applied; the
            // parameter constructors chain here and then fill P, Q, G, Y and, in one case, X.
            this.Clear();
            this.keyFormat = 2;
        }

        /// <summary>
        /// Constructs a key from the P, Q, G and Y parameters.
        /// </summary>
        /// 
        public DsaKeyValue (byte[] pBytes, byte[] qBytes, byte[] gBytes, byte[] yBytes) : this() {
            // These arrays go straight to TextBuffer.SetBytes, bypassing SetParameter's handling
            // of null and ranges, and the zero trimming done by LoadParameters.
            this.p.SetBytes(pBytes);
            this.q.SetBytes(qBytes);
            this.g.SetBytes(gBytes);
            this.y.SetBytes(yBytes);
        }

        public DsaKeyValue (byte[] pBytes, byte[] qBytes, byte[] gBytes, byte[] yBytes, byte[] xBytes) : this() {
            this.p.SetBytes(pBytes);
            this.q.SetBytes(qBytes);
            this.g.SetBytes(gBytes);
            this.y.SetBytes(yBytes);
            // With X set as well, HasNoPrivateKey becomes false as soon as X holds bytes, and
            // ExportPrivateKey then produces output.
            this.x.SetBytes(xBytes);
        }

        /// <summary>
        /// Access to G (generator) parameter.
        /// Gets the generator.
        /// </summary>
        public byte[] GetGBytes () {
            return this.GetBytes(this.g);
        }

        /// <summary>
        /// Sets the generator..
        /// </summary>
        public void SetGBytes (byte[] data) {
            // A null array gives length 0, which SetParameter treats as a request to clear G; the
            // other single-argument setters behave the same way.
            this.SetParameter(this.g, data, 0, data == null ? 0 : data.Length);
        }

        public void SetGBytes (byte[] data, int offset, int length) {
            this.SetParameter(this.g, data, offset, length);
        }

        /// <summary>
        /// Access to P parameter.
        /// Gets the P.
        /// </summary>
        public byte[] GetPBytes () {
            return this.GetBytes(this.p);
        }

        /// <summary>
        /// Sets the P.
        /// </summary>
        public void SetPBytes (byte[] data) {
            this.SetParameter(this.p, data, 0, data == null ? 0 : data.Length);
        }

        public void SetPBytes (byte[] data, int offset, int length) {
            this.SetParameter(this.p, data, offset, length);
        }

        /// <summary>
        /// Access to Q parameter.
        /// Gets the Q.
        /// </summary>
        public byte[] GetQBytes () {
            return this.GetBytes(this.q);
        }

        /// <summary>
        /// Sets the Q.
        /// </summary>
        public void SetQBytes (byte[] data) {
            this.SetParameter(this.q, data, 0, data == null ? 0 : data.Length);
        }

        public void SetQBytes (byte[] data, int offset, int length) {
            this.SetParameter(this.q, data, offset, length);
        }

        /// <summary>
        /// Access to X parameter.
        /// Gets the X.
        /// </summary>
        public byte[] GetXBytes () {
            return this.GetBytes(this.x);
        }

        /// <summary>
        /// Sets the X.
        /// </summary>
        public void SetXBytes (byte[] data) {
            this.SetParameter(this.x, data, 0, data == null ? 0 : data.Length);
        }


        public void SetXBytes (byte[] data, int offset, int length) {
            this.SetParameter(this.x, data, offset, length);
        }

        /// <summary>
        /// Access to Y parameter.
        /// </summary>
        public byte[] GetYBytes () {
            return this.GetBytes(this.y);
        }

        /// <summary>
        /// Sets the Y parameter.
        /// </summary>
        public void SetYBytes (byte[] data) {
            this.SetParameter(this.y, data, 0, data == null ? 0 : data.Length);
        }

        public void SetYBytes (byte[] data, int offset, int length) {
            this.SetParameter(this.y, data, offset, length);
        }


        /// <summary>
        /// Gets the key format.
        /// </summary>
        public int GetKeyFormat () {
            return this.keyFormat;
        }

        /// <summary>
        /// Sets the key format.
        /// </summary>
        public void SetKeyFormat (int format) {
            this.keyFormat = format;
        }

        /// <summary>
        /// Exports the public key.  Returns "" if the key is empty.
        /// </summary>
        /// <returns></returns>
        public string ExportPublicKey () {
            if (this.IsEmpty()) {
                return "";
            }

            this.publicKeyText.Clear();
            // Formats 0 and 2 both write the public key as a blob with the PKCS1 flag off, so
            // their public output is the same; they differ only for private keys.
            if (this.keyFormat == 0 || this.keyFormat == 2) {
                this.ExportKeyBlob(false, false, this.publicKeyText);
            }
            else {
                this.ExportKeyTo(false, this.publicKeyText);
            }
            return this.publicKeyText.GetString();
        }

        /// <summary>
        /// Imports the provided public key.  The format is detected from the text.
        /// </summary>
        public void ImportPublicKey (string keyText) {
            // Null or empty text returns without changing the key.
            if (keyText == null || keyText.Length <= 0) {
                return;
            }

            // ValidateKeyText throws error 122 before any parsing when the text lacks a recognised
            // header.
            this.ValidateKeyText(keyText, false);
            // Text that CryptoHelper.IsNotPemText accepts goes to the container import, and
            // everything else is decoded as a key blob. Both paths pass includePrivate false, so
            // LoadParameters clears any X this key held.
            if (CryptoHelper.IsNotPemText(keyText)) {
                this.ImportFromContainer(keyText, false);
            }
            else {
                this.ImportKeyBlob(keyText, false);
            }
        }

        public string ExportPrivateKey () {
            // Requires a non-empty X, so a key holding only public numbers exports as an empty
            // string.
            if (this.HasNoPrivateKey()) {
                return "";
            }
            this.privateKeyText.Clear();
            // Example: with keyFormat 0 the blob is encoded with the PKCS1 label, with 2 (the
            // default) with PKCS8, and with any other value the parameters go through
            // KeyFileParser.EncodeParameters.
            if (this.keyFormat == 0) {
                this.ExportKeyBlob(true, true, this.privateKeyText);
            }
            else if (this.keyFormat == 2) {
                this.ExportKeyBlob(true, false, this.privateKeyText);
            }
            else {
                this.ExportKeyTo(true, this.privateKeyText);
            }
            return this.privateKeyText.GetString();
        }

        public void ImportPrivateKey (string keyText) {
            if (keyText == null || keyText.Length <= 0) {
                return;
            }

            // Private text must carry a private-key header or an XML body with an X element, or
            // error 122 is thrown.
            this.ValidateKeyText(keyText, true);
            if (CryptoHelper.IsNotPemText(keyText)) {
                this.ImportFromContainer(keyText, true);
            }
            else {
                this.ImportKeyBlob(keyText, true);
            }
        }



        /// <summary>
        /// Sets all of the key parameters, including X, in one call.
        /// </summary>
        public void SetFromParameters (System.Security.Cryptography.DSAParameters parameters) {
            // Passes includePrivate as true, so X is taken from parameters.X; a null X clears the
            // buffer through SetParameter.
            this.LoadParameters(parameters, true);
        }

        public void LoadParameters (System.Security.Cryptography.DSAParameters parameters, bool includePrivate) {
            this.SetPBytes(parameters.P);
            this.SetQBytes(parameters.Q);
            this.SetGBytes(parameters.G);
            this.SetYBytes(parameters.Y);
            // Without includePrivate the stored X is dropped rather than kept, so the key becomes
            // public-only.
            if (includePrivate) {
                this.SetXBytes(parameters.X);
            }
            else {
                this.x.Clear();
            }

            // Trimming runs after all five buffers are set, so arrays from any source are stored
            // without leading zero bytes; on the way out FillParameters passes them through
            // CryptoProviderFactory.NormalizeParameters.
            CryptoHelper.TrimLeadingZeros(this.p);
            CryptoHelper.TrimLeadingZeros(this.q);
            CryptoHelper.TrimLeadingZeros(this.g);
            CryptoHelper.TrimLeadingZeros(this.y);
            CryptoHelper.TrimLeadingZeros(this.x);
        }

        /// <summary>
        /// Copies the key parameters, including X, into the given structure.
        /// </summary>
        public void FillParameters (ref System.Security.Cryptography.DSAParameters parameters) {
            this.FillParameters(ref parameters, true);
        }

        public void FillParameters (ref System.Security.Cryptography.DSAParameters parameters, bool includePrivate) {
            // Only non-empty buffers are written into the structure; the fields for empty buffers
            // keep whatever value the caller's structure already held.
            if (this.p.Size() > 0) {
                parameters.P = this.GetPBytes();
            }
            if (this.q.Size() > 0) {
                parameters.Q = this.GetQBytes();
            }
            if (this.g.Size() > 0) {
                parameters.G = this.GetGBytes();
            }
            if (this.y.Size() > 0) {
                parameters.Y = this.GetYBytes();
            }
            // X is copied only when it is requested and present, so a public export leaves
            // parameters.X as the caller passed it.
            if (includePrivate && this.x.Size() > 0) {
                parameters.X = this.GetXBytes();
            }
            CryptoProviderFactory.NormalizeParameters(ref parameters);
        }

        public void Clear () {
            this.p.Clear();
            this.q.Clear();
            this.g.Clear();
            this.y.Clear();
            this.x.Clear();
            this.publicKeyText.Clear();
            this.privateKeyText.Clear();
        }

        /// <summary>
        /// Method used internally to see if the key object contains data or
        /// if all fields are zero length.
        /// </summary>
        public bool IsEmpty () {
            // True only when all five buffers are empty; a key holding X alone is not empty.
            if (this.p.Size() <= 0 && this.q.Size() <= 0 
                && this.g.Size() <= 0 && this.y.Size() <= 0 
                && this.x.Size() <= 0) {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns true when the key holds no private key.
        /// </summary>
        public bool HasNoPrivateKey () {
            // An empty key also has an empty X, so the result depends only on whether X holds
            // bytes.
            if (this.IsEmpty() || this.x.Size() <= 0) {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Copies the public parameters of another key into this key.
        /// </summary>
        public void CopyPublicFrom (DsaKeyValue other) {
            // X is not touched, so any private number already in this key stays next to the copied
            // public numbers.
            this.p.SetBytes(other.p.ToArray(), other.p.Size());
            this.g.SetBytes(other.g.ToArray(), other.g.Size());
            this.q.SetBytes(other.q.ToArray(), other.q.Size());
            this.y.SetBytes(other.y.ToArray(), other.y.Size());
        }

        /// <summary>
        /// Exports a shallow copy of the caller.  No memory is allocated for the
        /// member variables.
        /// </summary>
        /// 
        /// <returns>memberwise copy of the current object.</returns>
        public override object Clone () {
            // The clone shares this key's TextBuffer instances, so clearing or setting a parameter
            // through either object changes both.
            return base.MemberwiseClone();
        }


        #region Private methods - internal for private use.

        private byte[] GetBytes (TextBuffer parameter) {
            return parameter.ToArray();
        }


        private void SetParameter (TextBuffer target, byte[] data, int offset, int length) {
            // Null data or a non-positive length clears the target instead of storing anything.
            if (data == null || length <= 0) {
                target.Clear();
                return;
            }
            // Example: offset 4 with length 10 on a 12-byte array needs 14 bytes and is rejected
            // with error 105, while offset 2 with length 10 stores bytes 2 through 11.
            if ((offset + length) > data.Length) {
                throw new EngineException(105, "DSA key parameters incorrect.");
            }
            target.SetBytes(ByteArrayHelper.Slice(data, offset, length));
        }


        private void ExportKeyBlob (bool includePrivate, bool pkcs1, TextBuffer output) {
            // The structure is filled through FillParameters, so X is included only for private
            // exports and the parameters pass through NormalizeParameters before encoding.
            KeyDocument keyStructFull = new KeyDocument();
            this.FillParameters(ref keyStructFull.Parameters, includePrivate);
            // KeyType 2 is the value ImportKeyBlob requires when the text comes back in.
            keyStructFull.KeyType = 2;

            output.SetText(KeyFileParser.Encode(keyStructFull, pkcs1 ? "PKCS1" : "PKCS8"));
        }

        private void ImportKeyBlob (string keyText, bool includePrivate) {
            KeyDocument st2 = new KeyDocument();
            KeyFileParser.Decode(st2, keyText);
            // A decoded document with any other KeyType is rejected with error 122, the same code
            // ValidateKeyText uses.
            if (st2.KeyType != 2) {
                throw new EngineException(122, "The specified key is invalid.");
            }
            this.LoadParameters(st2.Parameters, includePrivate);
        }


        public void ExportKeyTo (bool includePrivate, TextBuffer output) {
            // ExportPublicKey and ExportPrivateKey check for an empty key first, so they never
            // reach this throw.
            if (this.IsEmpty()) {
                throw new EngineException(102, "No Key specified.");
            }

            System.Security.Cryptography.DSAParameters keyStructFull;
            keyStructFull = new System.Security.Cryptography.DSAParameters();

            this.FillParameters(ref keyStructFull, includePrivate);
            output.SetText(KeyFileParser.EncodeParameters(keyStructFull, includePrivate));
        }

        public void ImportFromContainer (string keyText, bool includePrivate) {
            // The object returned by KeyFileParser.GetKeyParameters is unboxed to DSAParameters,
            // so a result of another type throws InvalidCastException before LoadParameters runs.
            System.Security.Cryptography.DSAParameters parameters2 =
                (System.Security.Cryptography.DSAParameters)
                KeyFileParser.GetKeyParameters(new CertificateData(17, keyText, "", "*"));
            this.LoadParameters(parameters2, includePrivate);
        }

        private void ValidateKeyText (string keyText, bool isPrivate) {

            bool flag = false;
            string str, str1, str2;
            TextBuffer data2 = new TextBuffer();

            // The text is trimmed first, so whitespace before a header is accepted.
            data2.SetText(keyText);
            data2.Trim();
            if (isPrivate) {
                str = "-----BEGIN DSA PRIVATE";
                str1 = "-----BEGIN PRIVATE";
                str2 = "<DSAKeyValue>";
                // A private key passes with a "-----BEGIN DSA PRIVATE" or "-----BEGIN PRIVATE"
                // header, or with an XML body whose "<X>" or "<x>" element appears after the
                // opening tag.
                flag = data2.StartsWith(str) || data2.StartsWith(str1);
                if (!flag && data2.StartsWith(str2)) {
                    flag = data2.IndexOf("<X>") > 0 || data2.IndexOf("<x>") > 0;
                }
            }
            else {
                str = "-----BEGIN DSA";
                str1 = "-----BEGIN PUBLIC";
                str2 = "<DSAKeyValue>";
                // Public text passes with any "-----BEGIN DSA" header, which also matches DSA
                // private headers, with a "-----BEGIN PUBLIC" header, or with an opening
                // "<DSAKeyValue>" tag.
                flag = data2.StartsWith(str) || data2.StartsWith(str1) || data2.StartsWith(str2);
            }

            if (!flag) {
                throw new EngineException(122, "The specified key is invalid.");
            }
        }

        #endregion
    }
}
