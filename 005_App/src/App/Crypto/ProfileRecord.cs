/*
 * Holds one profile: three long counters, an int flag count and a long stamp as plain fields, and
 * twelve text values, each in a TextBuffer the record owns. Text getters read through ToText and
 * setters write through Set, so the record keeps the same buffer objects across updates.
 * ResetProfile gives the empty state used by the constructor and for reuse. Clone returns an
 * independent copy through MemberwiseClone plus fresh buffers.
 */
using System;

namespace App.Crypto {
    internal class ProfileRecord: ICloneable {
        /// <summary>
        /// The counters are long and stored as given; nothing here relates them to one another or
        /// checks a range.
        /// </summary>
        private long _firstCount;
        private long _secondCount;
        private long _thirdCount;
        private int _flagCount;
        /// <summary>
        /// After a reset the stamp is 0, unlike the ticks in ScheduleRecord, which reset to -1.
        /// </summary>
        private long _lastStamp;

        /// <summary>
        /// These twelve buffers are created by their initializers before the constructor body runs,
        /// so ResetProfile can call Clear on each one.
        /// </summary>
        private TextBuffer _name = new TextBuffer();
        private TextBuffer _email = new TextBuffer();
        private TextBuffer _phone = new TextBuffer();
        private TextBuffer _address = new TextBuffer();
        private TextBuffer _city = new TextBuffer();
        private TextBuffer _region = new TextBuffer();
        private TextBuffer _postal = new TextBuffer();
        private TextBuffer _country = new TextBuffer();
        private TextBuffer _title = new TextBuffer();
        private TextBuffer _note = new TextBuffer();
        private TextBuffer _tag = new TextBuffer();
        private TextBuffer _url = new TextBuffer();

        public ProfileRecord() {
            ResetProfile();
        }

        /// <summary>
        /// This sets every counter and the stamp to 0 and calls Clear on every buffer. The buffers
        /// are reused, not replaced, so any code holding a reference to one of them sees the reset.
        /// </summary>
        public void ResetProfile() {
            _firstCount = 0;
            _secondCount = 0;
            _thirdCount = 0;
            _flagCount = 0;
            _lastStamp = 0;
            _name.Clear();
            _email.Clear();
            _phone.Clear();
            _address.Clear();
            _city.Clear();
            _region.Clear();
            _postal.Clear();
            _country.Clear();
            _title.Clear();
            _note.Clear();
            _tag.Clear();
            _url.Clear();
        }

        /// <summary>
        /// A new string is built from the buffer on each call; strings are immutable, so later Set
        /// calls never change a value already returned.
        /// </summary>
        public string GetName() {
            return _name.ToText();
        }

        /// <summary>
        /// Set writes into the existing buffer rather than replacing it, so the buffer object
        /// survives every update and reset.
        /// </summary>
        public void SetName(string value) {
            _name.Set(value);
        }

        public string GetEmail() {
            return _email.ToText();
        }

        public void SetEmail(string value) {
            _email.Set(value);
        }

        public string GetPhone() {
            return _phone.ToText();
        }

        public void SetPhone(string value) {
            _phone.Set(value);
        }

        public string GetAddress() {
            return _address.ToText();
        }

        public void SetAddress(string value) {
            _address.Set(value);
        }

        public string GetCity() {
            return _city.ToText();
        }

        public void SetCity(string value) {
            _city.Set(value);
        }

        public string GetRegion() {
            return _region.ToText();
        }

        public void SetRegion(string value) {
            _region.Set(value);
        }

        public string GetPostal() {
            return _postal.ToText();
        }

        public void SetPostal(string value) {
            _postal.Set(value);
        }

        public string GetCountry() {
            return _country.ToText();
        }

        public void SetCountry(string value) {
            _country.Set(value);
        }

        public string GetTitle() {
            return _title.ToText();
        }

        public void SetTitle(string value) {
            _title.Set(value);
        }

        public string GetNote() {
            return _note.ToText();
        }

        public void SetNote(string value) {
            _note.Set(value);
        }

        public string GetTag() {
            return _tag.ToText();
        }

        public void SetTag(string value) {
            _tag.Set(value);
        }

        public string GetUrl() {
            return _url.ToText();
        }

        public void SetUrl(string value) {
            _url.Set(value);
        }

        public long GetFirstCount() {
            return _firstCount;
        }

        public void SetFirstCount(long value) {
            _firstCount = value;
        }

        public long GetSecondCount() {
            return _secondCount;
        }

        public void SetSecondCount(long value) {
            _secondCount = value;
        }

        public long GetThirdCount() {
            return _thirdCount;
        }

        public void SetThirdCount(long value) {
            _thirdCount = value;
        }

        public int GetFlagCount() {
            return _flagCount;
        }

        /// <summary>
        /// Any int is stored as given, including negatives.
        /// </summary>
        public void SetFlagCount(int value) {
            _flagCount = value;
        }

        public long GetLastStamp() {
            return _lastStamp;
        }

        public void SetLastStamp(long value) {
            _lastStamp = value;
        }

        /// <summary>
        /// MemberwiseClone is shallow, so each TextBuffer is then replaced by a fresh buffer
        /// rebuilt through Set. Like OrderRecord.Clone, this produces fresh buffers, so the
        /// clone and the original do not share text state.
        /// </summary>
        public virtual object Clone() {
            // After this line the copy holds this record's counters and stamp by value but still
            // shares the same twelve buffers. The assignments below give it buffers of its own
            // before it is returned. The runtime type is kept, so a derived class gets a copy of
            // its own type.
            ProfileRecord copy = (ProfileRecord)MemberwiseClone();
            copy._name = CopyBuffer(_name);
            copy._email = CopyBuffer(_email);
            copy._phone = CopyBuffer(_phone);
            copy._address = CopyBuffer(_address);
            copy._city = CopyBuffer(_city);
            copy._region = CopyBuffer(_region);
            copy._postal = CopyBuffer(_postal);
            copy._country = CopyBuffer(_country);
            copy._title = CopyBuffer(_title);
            copy._note = CopyBuffer(_note);
            copy._tag = CopyBuffer(_tag);
            copy._url = CopyBuffer(_url);
            return copy;
        }

        /// <summary>
        /// The new buffer is filled from the source's ToText result. AccountRecord and
        /// ContactRecord each hold the same private helper.
        /// </summary>
        private static TextBuffer CopyBuffer(TextBuffer source) {
            TextBuffer buffer = new TextBuffer();
            buffer.Set(source.ToText());
            return buffer;
        }
    }

}
