/*
 * Keeps an int total, a ready flag, an int rank and three text values. ResetSummary sets the empty
 * state for the constructor, and Clone returns a copy that has its own buffers.
 */
using System;

namespace App.Crypto {
    /// <summary>
    /// Holds a total, a ready flag, a rank and three text buffers, all with default values of 0,
    /// false or a buffer reset by Clear.
    /// </summary>
    internal class SummaryRecord: ICloneable {
        private int _totalCount;
        private bool _isReady;
        private int _rankValue;

        /// <summary>
        /// These buffers exist from their initializers before the constructor body calls
        /// ResetSummary, which only clears them.
        /// </summary>
        private TextBuffer _labelText = new TextBuffer();
        private TextBuffer _detailText = new TextBuffer();
        private TextBuffer _shortText = new TextBuffer();

        public SummaryRecord() {
            ResetSummary();
        }

        /// <summary>
        /// The constructor relies on this method for the initial state, so a field added to the
        /// class needs its reset line here.
        /// </summary>
        public void ResetSummary() {
            _totalCount = 0;
            _isReady = false;
            _rankValue = 0;
            _labelText.Clear();
            _detailText.Clear();
            _shortText.Clear();
        }

        public int GetTotalCount() {
            return _totalCount;
        }

        /// <summary>
        /// Total and rank are stored as given; no setter checks a range or ties one value to the
        /// other.
        /// </summary>
        public void SetTotalCount(int value) {
            _totalCount = value;
        }

        public string GetLabelText() {
            return _labelText.ToText();
        }

        public void SetLabelText(string value) {
            _labelText.Set(value);
        }

        public bool GetIsReady() {
            return _isReady;
        }

        public void SetIsReady(bool value) {
            _isReady = value;
        }

        public string GetDetailText() {
            return _detailText.ToText();
        }

        public void SetDetailText(string value) {
            _detailText.Set(value);
        }

        public string GetShortText() {
            return _shortText.ToText();
        }

        public void SetShortText(string value) {
            _shortText.Set(value);
        }

        public int GetRankValue() {
            return _rankValue;
        }

        public void SetRankValue(int value) {
            _rankValue = value;
        }

        /// <summary>
        /// The text buffers are copied, so the clone does not share them with this record.
        /// </summary>
        public virtual object Clone() {
            // The copy starts with this record's total, flag and rank by value. It shares the
            // three buffers until the lines below replace each one with a new buffer filled from
            // ToText.
            SummaryRecord copy = (SummaryRecord)MemberwiseClone();
            copy._labelText = new TextBuffer();
            copy._labelText.Set(_labelText.ToText());
            copy._detailText = new TextBuffer();
            copy._detailText.Set(_detailText.ToText());
            copy._shortText = new TextBuffer();
            copy._shortText.Set(_shortText.ToText());
            return copy;
        }
    }

}
