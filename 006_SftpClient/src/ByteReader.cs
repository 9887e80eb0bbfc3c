/*
 * Provides a sealed reader over a byte array or a slice of one, returning a new BufferCursor on
 * each CreateCursor call.
 */
namespace SftpClient {
    internal sealed class ByteReader : ReaderBase {
        internal ByteReader() : base() {
        }
        
        internal ByteReader(byte[] buffer, int offset, int count) : this() {
            p(buffer, offset, count);
        }
        
        /// <summary>
        /// A null buffer throws when its Length is read, before any other constructor runs.
        /// </summary>
        internal ByteReader(byte[] buffer) : this(buffer, 0, buffer.Length) {
        }
        
        protected internal override Chunk CreateCursor() {
            return new BufferCursor();
        }
    }
}
