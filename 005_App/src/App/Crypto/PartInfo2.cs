/*
 * Holds one part record: a name, checksum and upload id kept in TextBuffers, plus a long offset
 * and a last-part flag, each with a getter and setter. A record is filled either field by field
 * after the parameterless constructor or all at once through the five-argument constructor. Clone
 * gives a copy that shares no buffer with the original.
 */
namespace App.Crypto {
    using System;

    internal class PartInfo2: ICloneable {

		// Fields
        private TextBuffer name = new TextBuffer();
        private TextBuffer checksum = new TextBuffer();
        private long offset = (long) 0;
        private bool isLastPart = false;
        private TextBuffer uploadId = new TextBuffer();

        /// <summary>
        /// Repeats the field initializers, so a part built this way has offset 0 and is not marked
        /// last, and its text buffers are left as freshly constructed.
        /// </summary>
        public PartInfo2() {
            this.isLastPart = false;
            this.offset = (long)0;
        }

        /// <summary>
        /// The arguments are not in field order: the flag comes third and the offset fourth.
        /// Callers that swap them will not compile, since the types differ, but the order still
        /// matters when reading calls.
        /// </summary>
        public PartInfo2(string name, string checksum, bool isLastPart, long offset,
			string uploadId) {
            this.name.SetValue(name);
            this.checksum.SetValue(checksum);
            this.isLastPart = isLastPart;
            this.offset = offset;
            this.uploadId.SetValue(uploadId);
        }

        public string GetName() {
            return this.name.GetValue();
        }

        public void SetName(string value) {
            this.name.SetValue(value);
        }

        public string GetChecksum() {
            return this.checksum.GetValue();
        }

        public void SetChecksum(string value) {
            this.checksum.SetValue(value);
        }

        public long GetOffset() {
            return this.offset;
        }

        public void SetOffset(long value) {
            this.offset = value;
        }

        public bool IsLastPart() {
            return this.isLastPart;
        }

        public void SetIsLastPart(bool value) {
            this.isLastPart = value;
        }

        public string GetUploadId() {
            return this.uploadId.GetValue();
        }

        public void SetUploadId(string value) {
            this.uploadId.SetValue(value);
        }

        /// <summary>
        /// The text buffers are copied, so the clone does not share them with this part.
        /// </summary>
        public object Clone() {
            // MemberwiseClone already copies offset and isLastPart by value, so only the three
            // buffer references need replacing below.
            PartInfo2 copy = (PartInfo2) this.MemberwiseClone();
            copy.name = new TextBuffer();
            copy.name.SetValue(this.name.GetValue());
            copy.checksum = new TextBuffer();
            copy.checksum.SetValue(this.checksum.GetValue());
            copy.uploadId = new TextBuffer();
            copy.uploadId.SetValue(this.uploadId.GetValue());
            return copy;
        }
    }
}
