/*
 * Holds one order line: five plain values (two ints, a flag and two longs) and ten text values,
 * each in a TextBuffer the record owns. A fifteen-argument constructor sets every field directly,
 * while the empty constructor goes through ResetOrder. Getters and setters move single values,
 * with text going through ToText and Set. Clone makes an independent copy by feeding the current
 * values back into the fifteen-argument constructor, so that constructor's parameter order and
 * Clone's argument list must stay in step.
 */
using System;

namespace App.Crypto {
    internal class OrderRecord: ICloneable {
        /// <summary>
        /// Weight and price are long, while the line number and quantity are int; setters accept
        /// any value with no range check.
        /// </summary>
        private int _lineNumber;
        private int _quantityValue;
        private bool _isExpedited;
        private long _weightValue;
        private long _priceValue;

        /// <summary>
        /// Initializers create every buffer before any constructor body runs, so both constructors
        /// can call Set or Clear on the buffers directly.
        /// </summary>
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
        /// are then filled by Set.
        /// </summary>
        public OrderRecord(int lineNumber, string sku, long priceValue, string buyer, bool isExpedited, string regionCode, string referenceId, string channel, string batch, string status, string note, int quantityValue, string route, string carrier, long weightValue) {
            // Texts are set first and plain values after. Each assignment touches one field, so
            // this order has no effect on the result.
            _sku.Set(sku);
            _buyer.Set(buyer);
            _regionCode.Set(regionCode);
            _referenceId.Set(referenceId);
            _channel.Set(channel);
            _batch.Set(batch);
            _status.Set(status);
            _note.Set(note);
            _route.Set(route);
            _carrier.Set(carrier);
            _quantityValue = quantityValue;
            _lineNumber = lineNumber;
            _isExpedited = isExpedited;
            _weightValue = weightValue;
            _priceValue = priceValue;
        }

        /// <summary>
        /// The buffers already exist from their initializers; ResetOrder then clears them and
        /// zeroes the plain values.
        /// </summary>
        public OrderRecord() {
            ResetOrder();
        }

        /// <summary>
        /// Every buffer is cleared and every plain value goes to 0 or false. A field added to the
        /// class needs a line here and a place in both the fifteen-argument constructor and Clone.
        /// </summary>
        public void ResetOrder() {
            _sku.Clear();
            _buyer.Clear();
            _regionCode.Clear();
            _referenceId.Clear();
            _channel.Clear();
            _batch.Clear();
            _status.Clear();
            _note.Clear();
            _route.Clear();
            _carrier.Clear();
            _lineNumber = 0;
            _quantityValue = 0;
            _isExpedited = false;
            _weightValue = 0;
            _priceValue = 0;
        }

        public string GetSku() {
            return _sku.ToText();
        }

        public string GetBuyer() {
            return _buyer.ToText();
        }

        public string GetRegionCode() {
            return _regionCode.ToText();
        }

        public string GetReferenceId() {
            return _referenceId.ToText();
        }

        public string GetChannel() {
            return _channel.ToText();
        }

        public string GetBatch() {
            return _batch.ToText();
        }

        public string GetStatus() {
            return _status.ToText();
        }

        public string GetNote() {
            return _note.ToText();
        }

        public string GetRoute() {
            return _route.ToText();
        }

        public string GetCarrier() {
            return _carrier.ToText();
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
            _sku.Set(value);
        }

        public void SetBuyer(string value) {
            _buyer.Set(value);
        }

        public void SetRegionCode(string value) {
            _regionCode.Set(value);
        }

        public void SetReferenceId(string value) {
            _referenceId.Set(value);
        }

        public void SetChannel(string value) {
            _channel.Set(value);
        }

        public void SetBatch(string value) {
            _batch.Set(value);
        }

        public void SetStatus(string value) {
            _status.Set(value);
        }

        public void SetNote(string value) {
            _note.Set(value);
        }

        public void SetRoute(string value) {
            _route.Set(value);
        }

        public void SetCarrier(string value) {
            _carrier.Set(value);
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
        /// The arguments follow the constructor's parameter order, not the field order: lineNumber,
        /// sku, priceValue, buyer, isExpedited, six texts, quantityValue, route, carrier,
        /// weightValue. Ten of them are strings, so putting two in the wrong place compiles and
        /// moves text between fields in the copy. The result is always a plain OrderRecord.
        /// </summary>
        public object Clone() {
            return new OrderRecord(_lineNumber, _sku.ToText(), _priceValue, _buyer.ToText(), _isExpedited, _regionCode.ToText(), _referenceId.ToText(), _channel.ToText(), _batch.ToText(), _status.ToText(), _note.ToText(), _quantityValue, _route.ToText(), _carrier.ToText(), _weightValue);
        }
    }

}
