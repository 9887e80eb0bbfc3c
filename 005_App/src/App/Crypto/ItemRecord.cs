using System;

namespace App.Crypto {
    /// <summary>
    /// Holds one item row: four text buffers and a row number.
    /// </summary>
    internal class ItemRecord: ICloneable {
        private int _rowNumber;

        private TextBuffer _codeText = new TextBuffer();
        private TextBuffer _nameText = new TextBuffer();
        private TextBuffer _detailText = new TextBuffer();
        private TextBuffer _unitText = new TextBuffer();

        /// <summary>
        /// The parameter order is code, name, detail, unit, then row. The four strings share a
        /// type, so swapped arguments compile without complaint. The buffers come from field
        /// initializers; ResetItem is not called here.
        /// </summary>
        public ItemRecord(string codeText, string nameText, string detailText, string unitText, int rowNumber) {
            _codeText._8tc(codeText);
            _nameText._8tc(nameText);
            _detailText._8tc(detailText);
            _unitText._8tc(unitText);
            _rowNumber = rowNumber;
        }

        public ItemRecord() {
            ResetItem();
        }

        public void ResetItem() {
            _codeText._4Kc();
            _nameText._4Kc();
            _detailText._4Kc();
            _unitText._4Kc();
            _rowNumber = 0;
        }

        public string GetCodeText() {
            return _codeText._21B();
        }

        public string GetNameText() {
            return _nameText._21B();
        }

        public string GetDetailText() {
            return _detailText._21B();
        }

        public string GetUnitText() {
            return _unitText._21B();
        }

        public int GetRowNumber() {
            return _rowNumber;
        }

        public void SetCodeText(string value) {
            _codeText._8tc(value);
        }

        public void SetNameText(string value) {
            _nameText._8tc(value);
        }

        public void SetDetailText(string value) {
            _detailText._8tc(value);
        }

        public void SetUnitText(string value) {
            _unitText._8tc(value);
        }

        public void SetRowNumber(int value) {
            _rowNumber = value;
        }

        /// <summary>
        /// Rebuilds the item through the constructor, so the clone owns fresh buffers. The argument
        /// order must match the constructor's parameters.
        /// </summary>
        public object Clone() {
            return new ItemRecord(_codeText._21B(), _nameText._21B(), _detailText._21B(), _unitText._21B(), _rowNumber);
        }
    }

}
