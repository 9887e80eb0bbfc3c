using System;

namespace App.Crypto {
    /// <summary>
    /// Holds account labels in TextBuffer fields plus an index, an active flag, a created stamp and
    /// a revision. The constructor and ResetAccount produce the same default state.
    /// </summary>
    internal class AccountRecord: ICloneable {
        private int _orderIndex;
        private bool _isActive;
        private long _createdStamp;
        private int _revision;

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

        public AccountRecord() {
            ResetAccount();
        }

        /// <summary>
        /// This sets every number to 0, sets _isActive to false and calls _4Kc on all ten label
        /// buffers. When adding a field, clear it here and copy it in CopyFrom as well.
        /// </summary>
        public void ResetAccount() {
            _orderIndex = 0;
            _isActive = false;
            _createdStamp = 0;
            _revision = 0;
            _firstLabel._4Kc();
            _lastLabel._4Kc();
            _middleLabel._4Kc();
            _shortLabel._4Kc();
            _longLabel._4Kc();
            _codeLabel._4Kc();
            _altLabel._4Kc();
            _keyLabel._4Kc();
            _groupLabel._4Kc();
            _ownerLabel._4Kc();
        }

        public int GetOrderIndex() {
            return _orderIndex;
        }

        public void SetOrderIndex(int value) {
            _orderIndex = value;
        }

        public string GetFirstLabel() {
            return _firstLabel._21B();
        }

        public void SetFirstLabel(string value) {
            _firstLabel._8tc(value);
        }

        public bool GetIsActive() {
            return _isActive;
        }

        public void SetIsActive(bool value) {
            _isActive = value;
        }

        public string GetLastLabel() {
            return _lastLabel._21B();
        }

        public void SetLastLabel(string value) {
            _lastLabel._8tc(value);
        }

        public string GetMiddleLabel() {
            return _middleLabel._21B();
        }

        public void SetMiddleLabel(string value) {
            _middleLabel._8tc(value);
        }

        public string GetShortLabel() {
            return _shortLabel._21B();
        }

        public void SetShortLabel(string value) {
            _shortLabel._8tc(value);
        }

        public string GetLongLabel() {
            return _longLabel._21B();
        }

        public void SetLongLabel(string value) {
            _longLabel._8tc(value);
        }

        public string GetCodeLabel() {
            return _codeLabel._21B();
        }

        public void SetCodeLabel(string value) {
            _codeLabel._8tc(value);
        }

        public string GetAltLabel() {
            return _altLabel._21B();
        }

        public void SetAltLabel(string value) {
            _altLabel._8tc(value);
        }

        public string GetKeyLabel() {
            return _keyLabel._21B();
        }

        public void SetKeyLabel(string value) {
            _keyLabel._8tc(value);
        }

        public string GetGroupLabel() {
            return _groupLabel._21B();
        }

        public void SetGroupLabel(string value) {
            _groupLabel._8tc(value);
        }

        public string GetOwnerLabel() {
            return _ownerLabel._21B();
        }

        public void SetOwnerLabel(string value) {
            _ownerLabel._8tc(value);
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
        /// This is a shallow copy: the ten TextBuffer references are carried over unchanged. Use
        /// CopyFrom when the target must keep its own buffers.
        /// </summary>
        public virtual object Clone() {
            return MemberwiseClone();
        }

        /// <summary>
        /// Copies all fourteen values through the public getters and setters, so each text value is
        /// written into this record's own buffers by _8tc. The order has no effect because every
        /// setter touches only one field. A null other throws NullReferenceException on the first
        /// getter.
        /// </summary>
        public void CopyFrom(AccountRecord other) {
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
