/*
 * Pairs an int code with one text value held in a TextBuffer. The two-argument constructor fills
 * both fields directly, the empty constructor goes through ResetCode, and Clone rebuilds a record
 * through the two-argument constructor.
 */
using System;

namespace App.Crypto {
    internal class CodeRecord: ICloneable {
        private int _codeNumber;

        private TextBuffer _labelText = new TextBuffer();

        public CodeRecord(int codeNumber, string labelText) {
            _labelText.Set(labelText);
            _codeNumber = codeNumber;
        }

        public CodeRecord() {
            ResetCode();
        }

        public void ResetCode() {
            _labelText.Clear();
            _codeNumber = 0;
        }

        public string GetLabelText() {
            return _labelText.ToText();
        }

        public int GetCodeNumber() {
            return _codeNumber;
        }

        public void SetLabelText(string value) {
            _labelText.Set(value);
        }

        public void SetCodeNumber(int value) {
            _codeNumber = value;
        }

        /// <summary>
        /// This builds a new CodeRecord instead of using MemberwiseClone, so the result gets its
        /// own buffer but is always a plain CodeRecord, even when called on a derived type.
        /// </summary>
        public object Clone() {
            return new CodeRecord(_codeNumber, _labelText.ToText());
        }
    }

}
