using SharedCore;

namespace App.Crypto
{
    /// <summary>
    /// Provides wrapper encryption/decryption services for users of
    /// 3DES and other crypto-symmetric algorithms.
    /// </summary>
    internal class SymmetricCipherTransform : BlockCipherBase
    {
        /// <summary>
        /// Constructs an instance
        /// </summary>
        /// <param name="consumer">the consumer of this component</param>
        /// <param name="runtime">the runtime object</param>
        public SymmetricCipherTransform(object consumer, object runtime)
            : base(consumer, runtime, 0)
        {
        }

        public void SetAlgorithmId(int algorithmId)
        {
            // Setting the current algorithm again does nothing, so sizes set since then are kept.
            if (this.GetAlgorithm() != algorithmId)
            {
                this.SetAlgorithm(algorithmId);
                // Reset runs before ApplyKeySizes so the sizes applied here are not overwritten by
                // the reset.
                this.Reset();
                this.ApplyKeySizes();
            }
        }

        public int GetAlgorithmId()
        {
            return this.GetAlgorithm();
        }

        protected internal override string ProcessProperty(ArgumentReader request)
        {
            if (request.Is("TeaAlgorithm"))
            {
                if (request.IsQuery())
                {
                    // Query answer is the current value as decimal text; setting returns "".
                    return this.GetTeaAlgorithm() + "";
                }
                this.SetTeaAlgorithm(request.GetInt());
            }
            else
            {
                return base.ProcessProperty(request);
            }
            return "";
        }

        /// <summary>
        /// Sets the key size according to the currently selected algorithm
        /// </summary>
        public void ApplyKeySizes()
        {
            // Only these ids get a size here. Any other id keeps whatever Reset and the base class
            // left.
            switch (this.GetAlgorithmId())
            {
                case 1:
                    this.SetKeySize(448);
                    break;
                case 5:
                    this.SetKeySize(128);
                    break;
                case 6:
                    this.SetKeySize(2048);
                    break;
                case 8:
                    this.SetKeySize(192);
                    break;
            }
        }
 
    }
}
