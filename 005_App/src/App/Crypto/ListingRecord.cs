using System;

namespace App.Crypto {
    /// <summary>
    /// Holds five text lines, an open flag and two int counts. Both counts default to 0 and the
    /// flag defaults to false.
    /// </summary>
    internal class ListingRecord: ICloneable {
        private bool _isOpen;
        private int _sizeCount;
        private int _offsetCount;

        private TextBuffer _titleLine = new TextBuffer();
        private TextBuffer _summaryLine = new TextBuffer();
        private TextBuffer _detailLine = new TextBuffer();
        private TextBuffer _sourceLine = new TextBuffer();
        private TextBuffer _remarkLine = new TextBuffer();

        public ListingRecord() {
            ResetListing();
        }

        /// <summary>
        /// The constructor calls this method, so it also defines the initial state. It calls _4Kc
        /// on each of the five line buffers.
        /// </summary>
        public void ResetListing() {
            _isOpen = false;
            _sizeCount = 0;
            _offsetCount = 0;
            _titleLine._4Kc();
            _summaryLine._4Kc();
            _detailLine._4Kc();
            _sourceLine._4Kc();
            _remarkLine._4Kc();
        }

        public bool GetIsOpen() {
            return _isOpen;
        }

        public void SetIsOpen(bool value) {
            _isOpen = value;
        }

        public string GetTitleLine() {
            return _titleLine._21B();
        }

        public void SetTitleLine(string value) {
            _titleLine._8tc(value);
        }

        public string GetSummaryLine() {
            return _summaryLine._21B();
        }

        public void SetSummaryLine(string value) {
            _summaryLine._8tc(value);
        }

        public string GetDetailLine() {
            return _detailLine._21B();
        }

        public void SetDetailLine(string value) {
            _detailLine._8tc(value);
        }

        public string GetSourceLine() {
            return _sourceLine._21B();
        }

        public void SetSourceLine(string value) {
            _sourceLine._8tc(value);
        }

        public int GetSizeCount() {
            return _sizeCount;
        }

        public void SetSizeCount(int value) {
            _sizeCount = value;
        }

        public string GetRemarkLine() {
            return _remarkLine._21B();
        }

        public void SetRemarkLine(string value) {
            _remarkLine._8tc(value);
        }

        public int GetOffsetCount() {
            return _offsetCount;
        }

        public void SetOffsetCount(int value) {
            _offsetCount = value;
        }

        /// <summary>
        /// The text buffers are copied, so the clone does not share them with this record.
        /// </summary>
        public virtual object Clone() {
            ListingRecord copy = (ListingRecord)MemberwiseClone();
            copy._titleLine = new TextBuffer();
            copy._titleLine._8tc(_titleLine._21B());
            copy._summaryLine = new TextBuffer();
            copy._summaryLine._8tc(_summaryLine._21B());
            copy._detailLine = new TextBuffer();
            copy._detailLine._8tc(_detailLine._21B());
            copy._sourceLine = new TextBuffer();
            copy._sourceLine._8tc(_sourceLine._21B());
            copy._remarkLine = new TextBuffer();
            copy._remarkLine._8tc(_remarkLine._21B());
            return copy;
        }
    }

}
