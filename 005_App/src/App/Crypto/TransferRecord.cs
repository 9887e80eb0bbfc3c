using System;

namespace App.Crypto {
    /// <summary>
    /// Holds two account strings, reference, memo and date text, and two long amounts. No relation
    /// between amount and balance is checked or maintained.
    /// </summary>
    internal class TransferRecord: ICloneable {
        private long _amountValue;
        private long _balanceValue;

        private TextBuffer _sourceAccount = new TextBuffer();
        private TextBuffer _targetAccount = new TextBuffer();
        private TextBuffer _referenceText = new TextBuffer();
        private TextBuffer _memoText = new TextBuffer();
        private TextBuffer _dateText = new TextBuffer();

        /// <summary>
        /// The two long values sit in the middle of the parameter list, between referenceText and
        /// memoText. Amount and balance have the same type, so swapping them compiles. The buffers
        /// come from field initializers, and ResetTransfer is not called.
        /// </summary>
        public TransferRecord(string sourceAccount, string targetAccount, string referenceText, long amountValue, long balanceValue, string memoText, string dateText) {
            _sourceAccount._8tc(sourceAccount);
            _targetAccount._8tc(targetAccount);
            _referenceText._8tc(referenceText);
            _memoText._8tc(memoText);
            _dateText._8tc(dateText);
            _amountValue = amountValue;
            _balanceValue = balanceValue;
        }

        public TransferRecord() {
            ResetTransfer();
        }

        public void ResetTransfer() {
            _sourceAccount._4Kc();
            _targetAccount._4Kc();
            _referenceText._4Kc();
            _memoText._4Kc();
            _dateText._4Kc();
            _amountValue = 0;
            _balanceValue = 0;
        }

        public string GetSourceAccount() {
            return _sourceAccount._21B();
        }

        public string GetTargetAccount() {
            return _targetAccount._21B();
        }

        public string GetReferenceText() {
            return _referenceText._21B();
        }

        public string GetMemoText() {
            return _memoText._21B();
        }

        public string GetDateText() {
            return _dateText._21B();
        }

        public long GetAmountValue() {
            return _amountValue;
        }

        public long GetBalanceValue() {
            return _balanceValue;
        }

        public void SetSourceAccount(string value) {
            _sourceAccount._8tc(value);
        }

        public void SetTargetAccount(string value) {
            _targetAccount._8tc(value);
        }

        public void SetReferenceText(string value) {
            _referenceText._8tc(value);
        }

        public void SetMemoText(string value) {
            _memoText._8tc(value);
        }

        public void SetDateText(string value) {
            _dateText._8tc(value);
        }

        public void SetAmountValue(long value) {
            _amountValue = value;
        }

        public void SetBalanceValue(long value) {
            _balanceValue = value;
        }

        /// <summary>
        /// Copies through the constructor, so the clone has independent buffers. Its argument list
        /// must keep amount before balance, matching the constructor.
        /// </summary>
        public object Clone() {
            return new TransferRecord(_sourceAccount._21B(), _targetAccount._21B(), _referenceText._21B(), _amountValue, _balanceValue, _memoText._21B(), _dateText._21B());
        }
    }

}
