using System;

namespace App.Crypto {
    /// <summary>
    /// Holds one order line. It can be built empty or with all fifteen values at once.
    /// </summary>
    internal class OrderRecord: ICloneable {
        private int _lineNumber;
        private int _quantityValue;
        private bool _isExpedited;
        private long _weightValue;
        private long _priceValue;

        private TextBuffer _sku = new TextBuffer();
        private TextBuffer _buyer = new TextBuffer();
        private TextBuffer _regionCode = new TextBuffer();
        private TextBuffer _referenceId = new TextBuffer();
        private TextBuffer _channel = new TextBuffer();
        private TextBuffer _batch = new TextBuffer();
        private TextBuffer _status = new TextBuffer();
        private TextBuffer _note = new TextBuffer();
        private TextBuffer _route = new TextBuffer();
        private TextBuffer _carrier = new TextBuffer();

        /// <summary>
        /// The parameter order is different from the field order: priceValue is third,
        /// quantityValue twelfth and weightValue last. An int passed where a long is expected
        /// converts implicitly, so swapping lineNumber and priceValue still compiles. This
        /// constructor does not call ResetOrder; the buffers come from the field initializers and
        /// are then filled by _8tc.
        /// </summary>
        public OrderRecord(int lineNumber, string sku, long priceValue, string buyer, bool isExpedited, string regionCode, string referenceId, string channel, string batch, string status, string note, int quantityValue, string route, string carrier, long weightValue) {
            _sku._8tc(sku);
            _buyer._8tc(buyer);
            _regionCode._8tc(regionCode);
            _referenceId._8tc(referenceId);
            _channel._8tc(channel);
            _batch._8tc(batch);
            _status._8tc(status);
            _note._8tc(note);
            _route._8tc(route);
            _carrier._8tc(carrier);
            _quantityValue = quantityValue;
            _lineNumber = lineNumber;
            _isExpedited = isExpedited;
            _weightValue = weightValue;
            _priceValue = priceValue;
        }

        public OrderRecord() {
            ResetOrder();
        }

        /// <summary>
        /// Text buffers are cleared first and the numbers after. Each step touches only its own
        /// field, so the order does not matter.
        /// </summary>
        public void ResetOrder() {
            _sku._4Kc();
            _buyer._4Kc();
            _regionCode._4Kc();
            _referenceId._4Kc();
            _channel._4Kc();
            _batch._4Kc();
            _status._4Kc();
            _note._4Kc();
            _route._4Kc();
            _carrier._4Kc();
            _lineNumber = 0;
            _quantityValue = 0;
            _isExpedited = false;
            _weightValue = 0;
            _priceValue = 0;
        }

        public string GetSku() {
            return _sku._21B();
        }

        public string GetBuyer() {
            return _buyer._21B();
        }

        public string GetRegionCode() {
            return _regionCode._21B();
        }

        public string GetReferenceId() {
            return _referenceId._21B();
        }

        public string GetChannel() {
            return _channel._21B();
        }

        public string GetBatch() {
            return _batch._21B();
        }

        public string GetStatus() {
            return _status._21B();
        }

        public string GetNote() {
            return _note._21B();
        }

        public string GetRoute() {
            return _route._21B();
        }

        public string GetCarrier() {
            return _carrier._21B();
        }

        public int GetQuantityValue() {
            return _quantityValue;
        }

        public int GetLineNumber() {
            return _lineNumber;
        }

        public bool GetIsExpedited() {
            return _isExpedited;
        }

        public long GetWeightValue() {
            return _weightValue;
        }

        public long GetPriceValue() {
            return _priceValue;
        }

        public void SetSku(string value) {
            _sku._8tc(value);
        }

        public void SetBuyer(string value) {
            _buyer._8tc(value);
        }

        public void SetRegionCode(string value) {
            _regionCode._8tc(value);
        }

        public void SetReferenceId(string value) {
            _referenceId._8tc(value);
        }

        public void SetChannel(string value) {
            _channel._8tc(value);
        }

        public void SetBatch(string value) {
            _batch._8tc(value);
        }

        public void SetStatus(string value) {
            _status._8tc(value);
        }

        public void SetNote(string value) {
            _note._8tc(value);
        }

        public void SetRoute(string value) {
            _route._8tc(value);
        }

        public void SetCarrier(string value) {
            _carrier._8tc(value);
        }

        public void SetQuantityValue(int value) {
            _quantityValue = value;
        }

        public void SetLineNumber(int value) {
            _lineNumber = value;
        }

        public void SetIsExpedited(bool value) {
            _isExpedited = value;
        }

        public void SetWeightValue(long value) {
            _weightValue = value;
        }

        public void SetPriceValue(long value) {
            _priceValue = value;
        }

        /// <summary>
        /// Unlike the MemberwiseClone records, this builds a new OrderRecord from the getter
        /// values, so the copy gets its own TextBuffer instances. Its arguments must follow the
        /// constructor's parameter order exactly. For example, passing _quantityValue in third
        /// position would compile and silently store it as the price.
        /// </summary>
        public object Clone() {
            return new OrderRecord(_lineNumber, _sku._21B(), _priceValue, _buyer._21B(), _isExpedited, _regionCode._21B(), _referenceId._21B(), _channel._21B(), _batch._21B(), _status._21B(), _note._21B(), _quantityValue, _route._21B(), _carrier._21B(), _weightValue);
        }
    }

}
