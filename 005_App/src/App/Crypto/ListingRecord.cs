/*
 * Holds an open flag, two int counts and five text lines, each line in a TextBuffer the record
 * owns. Getters read a line with ToText and setters write it with Set, so the buffer objects are
 * kept across updates. ResetListing sets the empty state for both construction and reuse. Clone
 * returns an independent copy through MemberwiseClone followed by fresh buffers.
 */
using System;

namespace App.Crypto {
    internal class ListingRecord: ICloneable {
        /// <summary>
        /// The flag and both counts are plain values that MemberwiseClone copies on its own.
        /// </summary>
        private bool _isOpen;
        private int _sizeCount;
        private int _offsetCount;

        /// <summary>
        /// These buffers are created by their initializers before the constructor body runs, so
        /// ResetListing can call Clear on them.
        /// </summary>
        private TextBuffer _titleLine = new TextBuffer();
        private TextBuffer _summaryLine = new TextBuffer();
        private TextBuffer _detailLine = new TextBuffer();
        private TextBuffer _sourceLine = new TextBuffer();
        private TextBuffer _remarkLine = new TextBuffer();

        public ListingRecord() {
            ResetListing();
        }

        /// <summary>
        /// The constructor calls this method, so it also defines the initial state. It calls Clear
        /// on each of the five line buffers.
        /// </summary>
        public void ResetListing() {
            _isOpen = false;
            _sizeCount = 0;
            _offsetCount = 0;
            _titleLine.Clear();
            _summaryLine.Clear();
            _detailLine.Clear();
            _sourceLine.Clear();
            _remarkLine.Clear();
        }

        public bool GetIsOpen() {
            return _isOpen;
        }

        public void SetIsOpen(bool value) {
            _isOpen = value;
        }

        public string GetTitleLine() {
            return _titleLine.ToText();
        }

        public void SetTitleLine(string value) {
            _titleLine.Set(value);
        }

        public string GetSummaryLine() {
            return _summaryLine.ToText();
        }

        public void SetSummaryLine(string value) {
            _summaryLine.Set(value);
        }

        public string GetDetailLine() {
            return _detailLine.ToText();
        }

        public void SetDetailLine(string value) {
            _detailLine.Set(value);
        }

        public string GetSourceLine() {
            return _sourceLine.ToText();
        }

        public void SetSourceLine(string value) {
            _sourceLine.Set(value);
        }

        public int GetSizeCount() {
            return _sizeCount;
        }

        public void SetSizeCount(int value) {
            _sizeCount = value;
        }

        public string GetRemarkLine() {
            return _remarkLine.ToText();
        }

        public void SetRemarkLine(string value) {
            _remarkLine.Set(value);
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
            // At this point the copy still shares all five line buffers with this record. Each
            // pair of lines below gives it a new buffer and fills that buffer from this record's
            // text.
            ListingRecord copy = (ListingRecord)MemberwiseClone();
            // The new buffer must be assigned before Set is called. Until then the copy's field
            // still refers to this record's buffer, and a Set there would overwrite this record's
            // text.
            copy._titleLine = new TextBuffer();
            copy._titleLine.Set(_titleLine.ToText());
            copy._summaryLine = new TextBuffer();
            copy._summaryLine.Set(_summaryLine.ToText());
            copy._detailLine = new TextBuffer();
            copy._detailLine.Set(_detailLine.ToText());
            copy._sourceLine = new TextBuffer();
            copy._sourceLine.Set(_sourceLine.ToText());
            copy._remarkLine = new TextBuffer();
            copy._remarkLine.Set(_remarkLine.ToText());
            return copy;
        }
    }

}
