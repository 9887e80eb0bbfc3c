using System;
using SharedCore;

namespace App.Crypto {
    ///<summary>
    /// Provides functionality to manage and perform encryption streams. Inherits from
    /// the abstract StreamAdapter class to provide compatibilty with .Net stream classes.
    ///</summary>
    
    internal class EncryptingStream : SharedCore.StreamAdapter {
        private SharedCore.StreamAdapter output;
        private System.Security.Cryptography.ICryptoTransform transform;
        private byte[] buffer;
        private int position;

        /// <summary>
        /// Constructs an encrypting stream from an output stream and a crypto transform
        /// </summary>
        /// <param name="outStream">The output stream to write encrypted data into</param>
        /// <param name="cryptoTransform">The crypto transform</param>
        public EncryptingStream (SharedCore.StreamAdapter outStream, System.Security.Cryptography.ICryptoTransform cryptoTransform) : base() {
            this.output = outStream;
            this.transform = cryptoTransform;
            // 10000 input blocks, so a full buffer is always a whole number of blocks for
            // TransformBlock.
            this.buffer = new byte[CryptoProviderFactory.GetInputBlockSize(cryptoTransform) * 10000];
        }

        public override void Flush () {
            this.ProcessBuffer(true);
            this.output.Flush();
        }

        /// <summary>
        /// Writes one byte to the stream, encrypting the buffer when it is full.
        /// </summary>
        /// <param name="value">the byte to be written</param>
        public override void WriteByte (int value) {
            // A full buffer is encrypted only when another byte arrives. The last buffer is
            // therefore always left for TransformFinalBlock at Flush.
            if (this.position >= this.buffer.Length) {
                this.ProcessBuffer(false);
            }
            this.buffer[this.position++] = (byte) value;
        }

        public override void Write (byte[] data) {
            this.Write(data, 0, data.Length);
        }

        public override void Write (byte[] data, int offset, int length) {

            int written = 0;
            // puts incoming data into buffer before encrypting to improve performance
            while (written < length) {
                if (this.position >= this.buffer.Length) {
                    this.ProcessBuffer(false);
                }
                int l = System.Math.Min(length - written, this.buffer.Length - this.position);
                SharedCore.ArrayCopy.Copy(data, offset + written, this.buffer, this.position, l);
                written += l;
                this.position += l;
            }
        }

        /// <summary>
        /// Encrypt a block of data from the buffer
        /// </summary>
        /// <param name="finalBlock">Optional request to process a final block</param>
        public void ProcessBuffer(bool finalBlock) {
            // No pending bytes means no final block, so a stream that received no data writes no
            // output, and a second Flush does nothing.
            if (this.position == 0) {
                return;
            }

            try {
                if (this.position == this.buffer.Length && !finalBlock) {
                    // encrypt block of normal size
                    byte[] result = new byte[CryptoProviderFactory.GetOutputBlockSize(this.transform) * 10000];
                    int i = this.transform.TransformBlock(this.buffer, 0, this.position, result, 0);
                    this.output.Write(result, 0, i);
                }
                else {

                    this.output.Write(this.transform.TransformFinalBlock(this.buffer, 0, this.position));
                }
            }
            catch (Exception ex) {
                throw new EngineException(2801, "Error Encrypting data: " + EngineException.GetMessage(ex));
            }
            // Reached only on success; after an exception the buffered bytes remain.
            this.position = 0;
        }

        public override void Close () {
            // Flushing first writes the final block before the output stream is closed.
            this.Flush();
            this.output.Close();
        }

    }
}
