/*
 * Forwards DSA key generation, parameter import and export, and hash signing and verification to a
 * wrapped AsymmetricAlgorithm object. Each of those calls casts the object through object to
 * DsaImplementation, so an algorithm of another type throws InvalidCastException when the call
 * runs. Key size reads and writes go through CryptoProviderFactory instead, and a CryptoFailure
 * from them is rethrown as EngineException.
 */
namespace App.Crypto {
    /// <summary>
    /// Wraps an asymmetric algorithm object for DSA key and signature operations.
    /// </summary>

    internal class DsaProvider {
        private System.Security.Cryptography.AsymmetricAlgorithm algorithm;
        private int keySize;

        internal DsaProvider (System.Security.Cryptography.AsymmetricAlgorithm algorithm) { 
            this.algorithm = algorithm;
        }

        internal DsaProvider (System.Security.Cryptography.AsymmetricAlgorithm algorithm, int size) {
            this.algorithm = algorithm;
            this.keySize = size;
        }

        protected internal System.Security.Cryptography.AsymmetricAlgorithm GetAlgorithm () {
            return this.algorithm;
        }


        public int GetKeySize () {
            try {
                // The size is read from the algorithm on each call, not from the keySize field.
                return CryptoProviderFactory.GetKeySize(this.algorithm);
            }
            catch (CryptoFailure e) {
                throw new EngineException(e);
            }
        }


        public void SetKeySize (int size) {
            try {
                CryptoProviderFactory.SetKeySize(this.algorithm, size);
                // The field is updated only after the factory has accepted the size.
                this.keySize = size;
            }
            catch (CryptoFailure e1) {
                throw new EngineException(e1);
            }
        }


        public void InitializeAlgorithm () {
            ((DsaImplementation)(object) this.algorithm).GenerateNewKey();
        }


        public void ImportParameters (System.Security.Cryptography.DSAParameters parameters) {
            ((DsaImplementation)(object) this.algorithm).ImportParameters(parameters);
        }


        public System.Security.Cryptography.DSAParameters ExportParameters (bool includePrivate) {
            // Always asks for normalised parameters; callers that need the raw export use
            // ExportDsaParameters with normalize false.
            return this.ExportDsaParameters(includePrivate, true);
        }

        public System.Security.Cryptography.DSAParameters ExportDsaParameters (bool includePrivate, bool normalize) {
            return ((DsaImplementation)(object) this.algorithm).ExportParameters(includePrivate, normalize);
        }


        /// <summary>
        /// The format is set on the algorithm before signing and stays set for later calls.
        /// </summary>
        public byte[] CreateSignature (byte[] hash, string hashAlgorithm, int signatureFormat) {
            ((DsaImplementation)(object) this.algorithm).SetSignatureFormat(signatureFormat);
            return ((DsaImplementation)(object) this.algorithm).SignHash(hash, hashAlgorithm);
        }


        public bool VerifySignature (byte[] hash, string hashAlgorithm, byte[] signature) {
            return ((DsaImplementation)(object) this.algorithm).VerifyHash(hash, hashAlgorithm, signature);
        }
    }
}
