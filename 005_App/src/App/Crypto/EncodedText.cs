/*
 * Wraps a MimeResource so that text reads and writes go to the base name and label reads and
 * writes go to the base content type, while a byte payload is kept in a separate field. Payloads
 * set through StorePayload pass through ByteArrayHelper before they are stored.
 */
using App.Crypto;
namespace App.Crypto {
    internal class EncodedText : MimeResource {
        protected internal byte[] Payload;
        public EncodedText() : this("", "", "")            {
        }
        public EncodedText(string text) : this(text, "", "")            {
        }
        public EncodedText(string text, string label, string extra) : base(text, label, extra)            {
        }
        /// <summary>
        /// The label is passed as both the base name and the content type, so ReadText returns the
        /// label for objects built this way.
        /// </summary>
        public EncodedText(byte[] payload, string label, string extra) : base(label, label, extra)            {
            Payload = payload;
        }
        public string ReadText()            {
            return GetName();
        }
        public void WriteText(string text)            {
            SetName(text);
        }
        public string ReadLabel()            {
            return GetContentType();
        }
        public void WriteLabel(string label)            {
            SetContentType(label);
        }
        public byte[] GetPayload()            {
            return Payload;
        }
        /// <summary>
        /// When _7SB holds for the input, the input first goes through DecodeBytes with 8; in
        /// either case Payload holds the _CFB result, not the argument itself.
        /// </summary>
        public void StorePayload(byte[] payload)            {
            if (ByteArrayHelper._7SB(payload)) {
                payload = ByteArrayHelper.DecodeBytes(8, payload);
            }
            Payload = ByteArrayHelper._CFB(payload);
        }
        public void StoreSegment(byte[] buffer, int offset, int count)            {
            Payload = ByteArrayHelper.CopyRange(buffer, offset, count);
        }
        /// <summary>
        /// MemberwiseClone is shallow, so the clone and the original share one Payload array, and
        /// changing its bytes affects both.
        /// </summary>
        public override object Clone()            {
            return MemberwiseClone();
        }
    }
}
