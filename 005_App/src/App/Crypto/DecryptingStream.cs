using System;
using System.IO;
using SharedCore;

namespace App.Crypto {

    ///<summary>
    /// Provides functionality to manage and perform decryption stream. Inherits from
    /// the abstract StreamAdapter class to provide compatibility with .Net stream classes.
    ///</summary>
    internal class DecryptingStream:SharedCore.StreamAdapter
    {
        private SharedCore.StreamAdapter source;
        private System.Security.Cryptography.ICryptoTransform transform;
        private byte[] buffer;
        private int position;
        private int count;
        private int tailLength;
        private int blockSize;
        private bool finished;
        /// <summary>
        /// -1 means nothing has been read yet, so the first FillBuffer takes the plain-read branch
        /// rather than moving a tail forward.
        /// </summary>
        private int blockEnd = -1;

        /// <summary>
        /// Constructs a decrypting stream from an input stream and a crypto transform
        /// </summary>
        /// <param name="inStream">The input stream</param>
        /// <param name="cryptoTransform">The crypto transform</param>
        public DecryptingStream (SharedCore.StreamAdapter inStream, System.Security.Cryptography.ICryptoTransform cryptoTransform) : base() {
            this.source = inStream;
            this.transform = cryptoTransform;
            this.blockSize = CryptoProviderFactory.GetInputBlockSize(cryptoTransform);
            // The buffer holds 10000 input blocks. A full read is therefore a whole number of
            // blocks, which is what TransformBlock needs.
            this.buffer = new byte[CryptoProviderFactory.GetInputBlockSize(cryptoTransform) * 10000];
        }

        /// <summary>
        /// Process the last block.
        /// </summary>
        public void FinishDecryption () {
            try {
                // Only the held-back tail at blockEnd goes to TransformFinalBlock. Its output
                // replaces the buffer, so count becomes that output's length.
                this.buffer = this.transform.TransformFinalBlock(this.buffer, this.blockEnd, this.tailLength);
                this.count = this.buffer.Length;
                this.finished = true;
            }
            catch (Exception) {
                throw new EngineException(2803, "Could not decode message.");
            }
        }

        private void FillBuffer () {
            this.count = this.position = 0;

            if (this.finished) {
                // After the final block has been served, count -1 tells ReadByte and Read that the
                // stream is exhausted.
                this.count = -1;
                return;
            }

            int i;
            if (this.blockEnd > -1) {
                // Moves the held-back tail to the front so it is decrypted together with the next
                // read.
                SharedCore.ArrayCopy.Copy(this.buffer, blockEnd, buffer, 0, tailLength);
                i = this.source.Read(this.buffer, tailLength, this.buffer.Length - tailLength);
                // A negative read count from the source (end of data) is treated as zero bytes
                // read.
                if (i < 0) {
                    i = 0;
                }
                this.count = i + this.tailLength;
                // The tail is never empty while data remains. A full block is held back when the
                // data divides evenly, so the final transform always gets at least one block.
                // Example with blockSize 16: count 40 gives tail 8 and blockEnd 32; count 48 gives
                // tail 16 and blockEnd 32.
                this.tailLength = this.count % this.blockSize;
                if (this.tailLength == 0) {
                    this.tailLength = this.blockSize;
                }
                if (this.count == 0) {
                    this.blockEnd = 0;
                }
                else {
                    this.blockEnd = this.count - this.tailLength;
                }
            }
            else {
                i = this.source.Read(this.buffer, 0, this.buffer.Length);
                this.count = i;
                this.tailLength = i % this.blockSize;
                if (this.tailLength == 0) {
                    this.tailLength = this.blockSize;
                }
                this.blockEnd = i - this.tailLength;
            }

            // When only the tail is left (blockEnd 0) or nothing was read, the final block is
            // processed instead.
            if (this.count > 0 && this.blockEnd > 0) {
                byte[] result = new byte[this.blockEnd];
                try {
                    // count becomes the number of decrypted bytes, which can be fewer than
                    // blockEnd if the transform holds data back.
                    this.count = this.transform.TransformBlock(this.buffer, 0, this.blockEnd, result, 0);
                }
                catch (Exception e) {
                    throw new EngineException(2801, "Unknown crypto error: " + EngineException.GetMessage(e));
                }
                // result.Length equals blockEnd, so the copy stops where the held-back tail begins
                // and leaves it intact.
                SharedCore.ArrayCopy.Copy(result, 0, this.buffer, 0, result.Length);
                // If the transform returned nothing yet, read further so callers never see an
                // empty buffer mid-stream.
                if (this.count == 0) {
                    this.FillBuffer();
                }
            }
            else {
                this.FinishDecryption();
            }
        }


        /// <summary>
        /// Reads one byte from the stream.  Returns -1 at EOF.
        /// </summary>
        /// <returns>the next byte from the stream</returns>
        public override int ReadByte() {

            if (this.position >= this.count) {
                this.FillBuffer();
                if (this.count <= 0) {
                    // stream exhausted;
                    return -1;
                }
            }
            return this.buffer[this.position++];
        }

        /// <summary>
        /// Read bytes from the stream.  Returns -1 the first time EOF is reached.
        /// </summary>
        /// <param name="dest">the destination for data from the source</param>
        /// <param name="offset">the starting point in dest for data from the source</param>
        /// <param name="desiredLength">the desired length of data from the source</param>
        /// <returns>If there is no data available from the Stream at the time currentRead is called, 
        /// read blocks until data is available from stream.  When data becomes available,
        /// it is read from the stream until either desiredLength number
        /// of bytes have been read or the end of stream (EOS) is reached.
        /// Returns -1 if the EOS has been reached.</returns>
        public override int Read (byte[] dest, int offset, int desiredLength) {
            int total = 0;
            while (total < desiredLength) {
                if (this.position >= this.count) {
                    this.FillBuffer();
                }
                if (this.count <= 0) {
                    // stream exhausted, breaks, and tries returning
                    break;
                }
                int l = System.Math.Min(desiredLength - total, this.count - this.position);
                SharedCore.ArrayCopy.Copy(this.buffer, this.position, dest, offset + total, l);
                total += l;
                this.position += l;
            }
            // -1 is returned only when no byte was copied. A short read just before the end
            // returns the partial count.
            if (total == 0) {
                return -1;
            }
            return total;
        }

        public override int Available () {
            // Rounds up to the next block multiple, and adds a whole block when already a
            // multiple. With blockSize 8: 20 becomes 24 and 16 becomes 24.
            int l = this.count - this.position + this.source.Available();
            int i = l % CryptoProviderFactory.GetInputBlockSize(this.transform);
            if (i > 0) {
                l = l - i + CryptoProviderFactory.GetInputBlockSize(this.transform);
            }
            else {
                l += CryptoProviderFactory.GetInputBlockSize(this.transform);
            }

            if (l <= 0) {
                return 0;
            }

            return l;

        }

        public override long Seek (long offset) {
            return this.source.Seek(offset);
        }

        public override void Close () {
            this.source.Close();
        }
    }
}
