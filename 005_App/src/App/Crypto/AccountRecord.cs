/*
 * Holds one account entry as four plain values (an int index, a flag, a long stamp and an int
 * revision) plus ten text values. Each text value lives in its own TextBuffer that the record
 * owns. Text getters return the buffer's ToText result and text setters pass the string to the
 * buffer's Set, so no text sits in a string field. ResetAccount defines the empty state and the
 * constructor uses it. Clone builds an independent copy with new buffers, while CopyFrom
 * overwrites this record in place and keeps its existing buffers.
 */
using System;

namespace App.Crypto {
    internal class AccountRecord: ICloneable {
        private int _orderIndex;
        private bool _isActive;
        private long _createdStamp;
        private int _revision;

        /// <summary>
        /// Each buffer is created by its field initializer, which runs before the constructor body,
        /// so ResetAccount can call Clear on it straight away. These references are replaced only
        /// in Clone, and only on the copy.
        /// </summary>
        private TextBuffer _firstLabel = new TextBuffer();
        private TextBuffer _lastLabel = new TextBuffer();
        private TextBuffer _middleLabel = new TextBuffer();
        private TextBuffer _shortLabel = new TextBuffer();
        private TextBuffer _longLabel = new TextBuffer();
        private TextBuffer _codeLabel = new TextBuffer();
        private TextBuffer _altLabel = new TextBuffer();
        private TextBuffer _keyLabel = new TextBuffer();
        private TextBuffer _groupLabel = new TextBuffer();
        private TextBuffer _ownerLabel = new TextBuffer();

        /// <summary>
        /// The buffers already exist from their initializers at this point; ResetAccount then puts
        /// every value into its empty state.
        /// </summary>
        public AccountRecord() {
            ResetAccount();
        }

        /// <summary>
        /// This sets every number to 0, sets _isActive to false and calls Clear on all ten label
        /// buffers. When adding a field, clear it here and copy it in CopyFrom as well.
        /// </summary>
        public void ResetAccount() {
            // The plain values are reset before the buffers, but each line touches one field only,
            // so the order of these steps carries no meaning.
            _orderIndex = 0;
            _isActive = false;
            _createdStamp = 0;
            _revision = 0;
            _firstLabel.Clear();
            _lastLabel.Clear();
            _middleLabel.Clear();
            _shortLabel.Clear();
            _longLabel.Clear();
            _codeLabel.Clear();
            _altLabel.Clear();
            _keyLabel.Clear();
            _groupLabel.Clear();
            _ownerLabel.Clear();
        }

        public int GetOrderIndex() {
            return _orderIndex;
        }

        public void SetOrderIndex(int value) {
            _orderIndex = value;
        }

        /// <summary>
        /// The string is built by ToText on each call rather than cached, and since strings are
        /// immutable, a later Set never changes a value already returned.
        /// </summary>
        public string GetFirstLabel() {
            return _firstLabel.ToText();
        }

        public void SetFirstLabel(string value) {
            _firstLabel.Set(value);
        }

        public bool GetIsActive() {
            return _isActive;
        }

        public void SetIsActive(bool value) {
            _isActive = value;
        }

        public string GetLastLabel() {
            return _lastLabel.ToText();
        }

        public void SetLastLabel(string value) {
            _lastLabel.Set(value);
        }

        public string GetMiddleLabel() {
            return _middleLabel.ToText();
        }

        public void SetMiddleLabel(string value) {
            _middleLabel.Set(value);
        }

        public string GetShortLabel() {
            return _shortLabel.ToText();
        }

        public void SetShortLabel(string value) {
            _shortLabel.Set(value);
        }

        public string GetLongLabel() {
            return _longLabel.ToText();
        }

        public void SetLongLabel(string value) {
            _longLabel.Set(value);
        }

        public string GetCodeLabel() {
            return _codeLabel.ToText();
        }

        public void SetCodeLabel(string value) {
            _codeLabel.Set(value);
        }

        public string GetAltLabel() {
            return _altLabel.ToText();
        }

        public void SetAltLabel(string value) {
            _altLabel.Set(value);
        }

        public string GetKeyLabel() {
            return _keyLabel.ToText();
        }

        public void SetKeyLabel(string value) {
            _keyLabel.Set(value);
        }

        public string GetGroupLabel() {
            return _groupLabel.ToText();
        }

        public void SetGroupLabel(string value) {
            _groupLabel.Set(value);
        }

        public string GetOwnerLabel() {
            return _ownerLabel.ToText();
        }

        public void SetOwnerLabel(string value) {
            _ownerLabel.Set(value);
        }

        public long GetCreatedStamp() {
            return _createdStamp;
        }

        public void SetCreatedStamp(long value) {
            _createdStamp = value;
        }

        public int GetRevision() {
            return _revision;
        }

        public void SetRevision(int value) {
            _revision = value;
        }

        /// <summary>
        /// The ten text buffers are copied, so the clone does not share them with this record.
        /// </summary>
        public virtual object Clone() {
            // MemberwiseClone creates an object of this instance's runtime type and copies the
            // four plain values by value. The ten buffer references on the copy still point at
            // this record's buffers until the lines below replace them.
            AccountRecord copy = (AccountRecord)MemberwiseClone();
            copy._firstLabel = CopyBuffer(_firstLabel);
            copy._lastLabel = CopyBuffer(_lastLabel);
            copy._middleLabel = CopyBuffer(_middleLabel);
            copy._shortLabel = CopyBuffer(_shortLabel);
            copy._longLabel = CopyBuffer(_longLabel);
            copy._codeLabel = CopyBuffer(_codeLabel);
            copy._altLabel = CopyBuffer(_altLabel);
            copy._keyLabel = CopyBuffer(_keyLabel);
            copy._groupLabel = CopyBuffer(_groupLabel);
            copy._ownerLabel = CopyBuffer(_ownerLabel);
            return copy;
        }

        /// <summary>
        /// The new buffer is filled from the source's ToText result, so the copy holds exactly the
        /// text form of the source. Only Clone calls this.
        /// </summary>
        private static TextBuffer CopyBuffer(TextBuffer source) {
            TextBuffer buffer = new TextBuffer();
            buffer.Set(source.ToText());
            return buffer;
        }

        /// <summary>
        /// Copies all fourteen values through the public getters and setters, so each text value is
        /// written into this record's own buffers by Set. The order has no effect because every
        /// setter touches only one field. A null other throws NullReferenceException on the first
        /// getter.
        /// </summary>
        public void CopyFrom(AccountRecord other) {
            // Unlike Clone, this writes through Set into the buffers this record already owns. Any
            // reference to one of those buffers therefore stays the same object and now shows the
            // copied text.
            SetOrderIndex(other.GetOrderIndex());
            SetFirstLabel(other.GetFirstLabel());
            SetIsActive(other.GetIsActive());
            SetLastLabel(other.GetLastLabel());
            SetMiddleLabel(other.GetMiddleLabel());
            SetShortLabel(other.GetShortLabel());
            SetLongLabel(other.GetLongLabel());
            SetCodeLabel(other.GetCodeLabel());
            SetAltLabel(other.GetAltLabel());
            SetKeyLabel(other.GetKeyLabel());
            SetGroupLabel(other.GetGroupLabel());
            SetOwnerLabel(other.GetOwnerLabel());
            SetCreatedStamp(other.GetCreatedStamp());
            SetRevision(other.GetRevision());
        }
    }

}
