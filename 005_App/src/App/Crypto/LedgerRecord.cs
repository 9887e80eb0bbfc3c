using System;

namespace App.Crypto {
    /// <summary>
    /// Holds four text blocks, an int entry count and a long stamp.
    /// </summary>
    internal class LedgerRecord: ICloneable {
        private int _entryCount;
        private long _entryStamp;

        private TextBuffer _titleText = new TextBuffer();
        private TextBuffer _bodyText = new TextBuffer();
        private TextBuffer _footerText = new TextBuffer();
        private TextBuffer _linkText = new TextBuffer();

        /// <summary>
        /// The four strings come first, then the count, then the stamp. The strings share a type,
        /// so reordered arguments still compile. ResetLedger is not called here.
        /// </summary>
        public LedgerRecord(string titleText, string bodyText, string footerText, string linkText, int entryCount, long entryStamp) {
            _titleText._8tc(titleText);
            _bodyText._8tc(bodyText);
            _footerText._8tc(footerText);
            _linkText._8tc(linkText);
            _entryCount = entryCount;
            _entryStamp = entryStamp;
        }

        public LedgerRecord() {
            ResetLedger();
        }

        public void ResetLedger() {
            _titleText._4Kc();
            _bodyText._4Kc();
            _footerText._4Kc();
            _linkText._4Kc();
            _entryCount = 0;
            _entryStamp = 0;
        }

        public string GetTitleText() {
            return _titleText._21B();
        }

        public string GetBodyText() {
            return _bodyText._21B();
        }

        public string GetFooterText() {
            return _footerText._21B();
        }

        public string GetLinkText() {
            return _linkText._21B();
        }

        public int GetEntryCount() {
            return _entryCount;
        }

        public long GetEntryStamp() {
            return _entryStamp;
        }

        public void SetTitleText(string value) {
            _titleText._8tc(value);
        }

        public void SetBodyText(string value) {
            _bodyText._8tc(value);
        }

        public void SetFooterText(string value) {
            _footerText._8tc(value);
        }

        public void SetLinkText(string value) {
            _linkText._8tc(value);
        }

        public void SetEntryCount(int value) {
            _entryCount = value;
        }

        public void SetEntryStamp(long value) {
            _entryStamp = value;
        }

        /// <summary>
        /// Rebuilds the entry through the constructor, which gives the clone its own buffers rather
        /// than shared references.
        /// </summary>
        public object Clone() {
            return new LedgerRecord(_titleText._21B(), _bodyText._21B(), _footerText._21B(), _linkText._21B(), _entryCount, _entryStamp);
        }
    }

}
