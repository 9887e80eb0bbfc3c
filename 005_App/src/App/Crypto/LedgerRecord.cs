/*
 * Holds four text values in TextBuffers plus an int count and a long stamp. A six-argument
 * constructor sets every field directly, and the empty constructor goes through ResetLedger. Clone
 * copies by passing the current values back into the six-argument constructor, which gives the
 * copy its own buffers.
 */
using System;

namespace App.Crypto {
    internal class LedgerRecord: ICloneable {
        private int _entryCount;
        private long _entryStamp;

        private TextBuffer _titleText = new TextBuffer();
        private TextBuffer _bodyText = new TextBuffer();
        private TextBuffer _footerText = new TextBuffer();
        private TextBuffer _linkText = new TextBuffer();

        /// <summary>
        /// The four strings come first and are positional, so two swapped text arguments still
        /// compile. An int given for entryStamp converts to long without a cast.
        /// </summary>
        public LedgerRecord(string titleText, string bodyText, string footerText, string linkText, int entryCount, long entryStamp) {
            _titleText.Set(titleText);
            _bodyText.Set(bodyText);
            _footerText.Set(footerText);
            _linkText.Set(linkText);
            _entryCount = entryCount;
            _entryStamp = entryStamp;
        }

        public LedgerRecord() {
            ResetLedger();
        }

        public void ResetLedger() {
            _titleText.Clear();
            _bodyText.Clear();
            _footerText.Clear();
            _linkText.Clear();
            _entryCount = 0;
            _entryStamp = 0;
        }

        public string GetTitleText() {
            return _titleText.ToText();
        }

        public string GetBodyText() {
            return _bodyText.ToText();
        }

        public string GetFooterText() {
            return _footerText.ToText();
        }

        public string GetLinkText() {
            return _linkText.ToText();
        }

        public int GetEntryCount() {
            return _entryCount;
        }

        public long GetEntryStamp() {
            return _entryStamp;
        }

        public void SetTitleText(string value) {
            _titleText.Set(value);
        }

        public void SetBodyText(string value) {
            _bodyText.Set(value);
        }

        public void SetFooterText(string value) {
            _footerText.Set(value);
        }

        public void SetLinkText(string value) {
            _linkText.Set(value);
        }

        public void SetEntryCount(int value) {
            _entryCount = value;
        }

        public void SetEntryStamp(long value) {
            _entryStamp = value;
        }

        /// <summary>
        /// The argument order must follow the constructor: the four texts, then entryCount, then
        /// entryStamp. A change to one of these signatures needs the same change in the other.
        /// </summary>
        public object Clone() {
            return new LedgerRecord(_titleText.ToText(), _bodyText.ToText(), _footerText.ToText(), _linkText.ToText(), _entryCount, _entryStamp);
        }
    }

}
