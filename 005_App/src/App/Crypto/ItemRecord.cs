/*
 * Holds four text values in TextBuffers and an int row number. A five-argument constructor fills
 * all five fields, and the empty constructor goes through ResetItem. Clone copies by rebuilding
 * through the five-argument constructor.
 */
using System;

namespace App.Crypto {
    internal class ItemRecord: ICloneable {
        private int _rowNumber;

        private TextBuffer _codeText = new TextBuffer();
        private TextBuffer _nameText = new TextBuffer();
        private TextBuffer _detailText = new TextBuffer();
        private TextBuffer _unitText = new TextBuffer();

        /// <summary>
        /// The parameters are positional and four of them are strings, so swapping two text
        /// arguments compiles and silently stores text in the wrong field. Clone depends on this
        /// parameter order too.
        /// </summary>
        public ItemRecord(string codeText, string nameText, string detailText, string unitText, int rowNumber) {
            _codeText.Set(codeText);
            _nameText.Set(nameText);
            _detailText.Set(detailText);
            _unitText.Set(unitText);
            _rowNumber = rowNumber;
        }

        public ItemRecord() {
            ResetItem();
        }

        public void ResetItem() {
            _codeText.Clear();
            _nameText.Clear();
            _detailText.Clear();
            _unitText.Clear();
            _rowNumber = 0;
        }

        public string GetCodeText() {
            return _codeText.ToText();
        }

        public string GetNameText() {
            return _nameText.ToText();
        }

        public string GetDetailText() {
            return _detailText.ToText();
        }

        public string GetUnitText() {
            return _unitText.ToText();
        }

        public int GetRowNumber() {
            return _rowNumber;
        }

        public void SetCodeText(string value) {
            _codeText.Set(value);
        }

        public void SetNameText(string value) {
            _nameText.Set(value);
        }

        public void SetDetailText(string value) {
            _detailText.Set(value);
        }

        public void SetUnitText(string value) {
            _unitText.Set(value);
        }

        public void SetRowNumber(int value) {
            _rowNumber = value;
        }

        /// <summary>
        /// The current texts and row number are passed in the constructor's parameter order, so the
        /// clone gets new buffers of its own. The result is always a plain ItemRecord, even when
        /// called on a derived type.
        /// </summary>
        public object Clone() {
            return new ItemRecord(_codeText.ToText(), _nameText.ToText(), _detailText.ToText(), _unitText.ToText(), _rowNumber);
        }
    }

}
