/*
 * Holds an enabled flag, three int dimensions and three text values kept in TextBuffers.
 * ResetMeasure defines the empty state for the constructor and for reuse. Setters store values as
 * given, and Clone returns an independent copy whose buffers are rebuilt from this record's text.
 */
using System;

namespace App.Crypto {
    internal class MeasureRecord: ICloneable {
        /// <summary>
        /// The dimensions take any int, including negatives; no setter checks a range.
        /// </summary>
        private bool _isEnabled;
        private int _widthValue;
        private int _heightValue;
        private int _depthValue;

        /// <summary>
        /// These buffers are created by the field initializers and kept for the record's lifetime;
        /// only Clone gives the copy new ones.
        /// </summary>
        private TextBuffer _unitText = new TextBuffer();
        private TextBuffer _formatText = new TextBuffer();
        private TextBuffer _captionText = new TextBuffer();

        public MeasureRecord() {
            ResetMeasure();
        }

        /// <summary>
        /// This sets all three dimensions to 0 and the flag to false, and calls Clear on the unit,
        /// format and caption buffers. The constructor relies on it for initial state.
        /// </summary>
        public void ResetMeasure() {
            _isEnabled = false;
            _widthValue = 0;
            _heightValue = 0;
            _depthValue = 0;
            _unitText.Clear();
            _formatText.Clear();
            _captionText.Clear();
        }

        public bool GetIsEnabled() {
            return _isEnabled;
        }

        public void SetIsEnabled(bool value) {
            _isEnabled = value;
        }

        public string GetUnitText() {
            return _unitText.ToText();
        }

        public void SetUnitText(string value) {
            _unitText.Set(value);
        }

        public string GetFormatText() {
            return _formatText.ToText();
        }

        public void SetFormatText(string value) {
            _formatText.Set(value);
        }

        public string GetCaptionText() {
            return _captionText.ToText();
        }

        public void SetCaptionText(string value) {
            _captionText.Set(value);
        }

        public int GetWidthValue() {
            return _widthValue;
        }

        /// <summary>
        /// Width, height and depth are independent; nothing here derives one from the others.
        /// </summary>
        public void SetWidthValue(int value) {
            _widthValue = value;
        }

        public int GetHeightValue() {
            return _heightValue;
        }

        public void SetHeightValue(int value) {
            _heightValue = value;
        }

        public int GetDepthValue() {
            return _depthValue;
        }

        public void SetDepthValue(int value) {
            _depthValue = value;
        }

        /// <summary>
        /// The text buffers are copied, so the clone does not share them with this record.
        /// </summary>
        public virtual object Clone() {
            // MemberwiseClone carries over the flag and the three dimensions by value. The three
            // buffer references it copies are then replaced, so the copy does not write into this
            // record's buffers.
            MeasureRecord copy = (MeasureRecord)MemberwiseClone();
            copy._unitText = new TextBuffer();
            copy._unitText.Set(_unitText.ToText());
            copy._formatText = new TextBuffer();
            copy._formatText.Set(_formatText.ToText());
            copy._captionText = new TextBuffer();
            copy._captionText.Set(_captionText.ToText());
            return copy;
        }
    }

}
