/*
 * Holds one transfer: two long amounts and five text values in TextBuffers. A seven-argument
 * constructor sets every field directly, and the empty constructor goes through ResetTransfer.
 * Clone rebuilds a record through the seven-argument constructor, which gives the copy new
 * buffers.
 */
using System;

namespace App.Crypto {
    internal class TransferRecord: ICloneable {
        /// <summary>
        /// Both amounts are long and stored as given; nothing here checks their sign or keeps the
        /// balance in step with the amount.
        /// </summary>
        private long _amountValue;
        private long _balanceValue;

        private TextBuffer _sourceAccount = new TextBuffer();
        private TextBuffer _targetAccount = new TextBuffer();
        private TextBuffer _referenceText = new TextBuffer();
        private TextBuffer _memoText = new TextBuffer();
        private TextBuffer _dateText = new TextBuffer();

        /// <summary>
        /// The parameter order mixes types: three texts, the two longs, then two more texts.
        /// amountValue and balanceValue are adjacent and of the same type, so swapping them
        /// compiles, as does swapping any two text arguments.
        /// </summary>
        public TransferRecord(string sourceAccount, string targetAccount, string referenceText, long amountValue, long balanceValue, string memoText, string dateText) {
            _sourceAccount.Set(sourceAccount);
            _targetAccount.Set(targetAccount);
            _referenceText.Set(referenceText);
            _memoText.Set(memoText);
            _dateText.Set(dateText);
            _amountValue = amountValue;
            _balanceValue = balanceValue;
        }

        public TransferRecord() {
            ResetTransfer();
        }

        public void ResetTransfer() {
            _sourceAccount.Clear();
            _targetAccount.Clear();
            _referenceText.Clear();
            _memoText.Clear();
            _dateText.Clear();
            _amountValue = 0;
            _balanceValue = 0;
        }

        public string GetSourceAccount() {
            return _sourceAccount.ToText();
        }

        public string GetTargetAccount() {
            return _targetAccount.ToText();
        }

        public string GetReferenceText() {
            return _referenceText.ToText();
        }

        public string GetMemoText() {
            return _memoText.ToText();
        }

        public string GetDateText() {
            return _dateText.ToText();
        }

        public long GetAmountValue() {
            return _amountValue;
        }

        public long GetBalanceValue() {
            return _balanceValue;
        }

        public void SetSourceAccount(string value) {
            _sourceAccount.Set(value);
        }

        public void SetTargetAccount(string value) {
            _targetAccount.Set(value);
        }

        public void SetReferenceText(string value) {
            _referenceText.Set(value);
        }

        public void SetMemoText(string value) {
            _memoText.Set(value);
        }

        public void SetDateText(string value) {
            _dateText.Set(value);
        }

        public void SetAmountValue(long value) {
            _amountValue = value;
        }

        public void SetBalanceValue(long value) {
            _balanceValue = value;
        }

        /// <summary>
        /// The arguments follow the constructor order, not the field order. The result is always a
        /// plain TransferRecord, even when called on a derived type.
        /// </summary>
        public object Clone() {
            return new TransferRecord(_sourceAccount.ToText(), _targetAccount.ToText(), _referenceText.ToText(), _amountValue, _balanceValue, _memoText.ToText(), _dateText.ToText());
        }
    }

}
