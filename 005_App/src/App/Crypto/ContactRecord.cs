/*
 * Holds one contact entry: four flags, a long stamp and an int priority as plain fields, and
 * sixteen text values, each in a TextBuffer the record owns. Text getters return the buffer's
 * ToText result and text setters hand the string to the buffer's Set. ResetContact gives the empty
 * state that the constructor uses. Clone returns an independent copy through MemberwiseClone and
 * CopyBuffer, while CopyFrom overwrites this record field by field through the public getters and
 * setters and keeps its own buffers.
 */
using System;

namespace App.Crypto {
    internal class ContactRecord: ICloneable {
        /// <summary>
        /// MemberwiseClone in Clone copies these six plain fields by value, so they need no extra
        /// step there.
        /// </summary>
        private bool _isVerified;
        private long _stampValue;
        private bool _isBlocked;
        private bool _isFavorite;
        private int _priorityLevel;
        private bool _isArchived;

        /// <summary>
        /// The sixteen buffers are created by their initializers before any constructor body runs,
        /// and ResetContact relies on that when it calls Clear. Only Clone replaces these
        /// references, and only on the copy.
        /// </summary>
        private TextBuffer _givenName = new TextBuffer();
        private TextBuffer _familyName = new TextBuffer();
        private TextBuffer _middleName = new TextBuffer();
        private TextBuffer _nickName = new TextBuffer();
        private TextBuffer _prefixName = new TextBuffer();
        private TextBuffer _suffixName = new TextBuffer();
        private TextBuffer _companyName = new TextBuffer();
        private TextBuffer _departmentName = new TextBuffer();
        private TextBuffer _jobTitle = new TextBuffer();
        private TextBuffer _workEmail = new TextBuffer();
        private TextBuffer _homePhone = new TextBuffer();
        private TextBuffer _workPhone = new TextBuffer();
        private TextBuffer _mobilePhone = new TextBuffer();
        private TextBuffer _faxNumber = new TextBuffer();
        private TextBuffer _websiteUrl = new TextBuffer();
        private TextBuffer _birthdayText = new TextBuffer();

        public ContactRecord() {
            ResetContact();
        }

        /// <summary>
        /// This sets every flag to false, the stamp and priority to 0, and calls Clear on all
        /// sixteen buffers. The constructor depends on this, so any new field needs a line here.
        /// </summary>
        public void ResetContact() {
            _isVerified = false;
            _stampValue = 0;
            _isBlocked = false;
            _isFavorite = false;
            _priorityLevel = 0;
            _isArchived = false;
            _givenName.Clear();
            _familyName.Clear();
            _middleName.Clear();
            _nickName.Clear();
            _prefixName.Clear();
            _suffixName.Clear();
            _companyName.Clear();
            _departmentName.Clear();
            _jobTitle.Clear();
            _workEmail.Clear();
            _homePhone.Clear();
            _workPhone.Clear();
            _mobilePhone.Clear();
            _faxNumber.Clear();
            _websiteUrl.Clear();
            _birthdayText.Clear();
        }

        public bool GetIsVerified() {
            return _isVerified;
        }

        public void SetIsVerified(bool value) {
            _isVerified = value;
        }

        /// <summary>
        /// The string is built by ToText on each call; strings are immutable, so later changes to
        /// the buffer never alter a value already handed out.
        /// </summary>
        public string GetGivenName() {
            return _givenName.ToText();
        }

        /// <summary>
        /// Set writes into the existing buffer instead of swapping in a new one, so the record
        /// keeps the same buffer object across updates and resets.
        /// </summary>
        public void SetGivenName(string value) {
            _givenName.Set(value);
        }

        public string GetFamilyName() {
            return _familyName.ToText();
        }

        public void SetFamilyName(string value) {
            _familyName.Set(value);
        }

        public string GetMiddleName() {
            return _middleName.ToText();
        }

        public void SetMiddleName(string value) {
            _middleName.Set(value);
        }

        public string GetNickName() {
            return _nickName.ToText();
        }

        public void SetNickName(string value) {
            _nickName.Set(value);
        }

        public string GetPrefixName() {
            return _prefixName.ToText();
        }

        public void SetPrefixName(string value) {
            _prefixName.Set(value);
        }

        public string GetSuffixName() {
            return _suffixName.ToText();
        }

        public void SetSuffixName(string value) {
            _suffixName.Set(value);
        }

        public string GetCompanyName() {
            return _companyName.ToText();
        }

        public void SetCompanyName(string value) {
            _companyName.Set(value);
        }

        public string GetDepartmentName() {
            return _departmentName.ToText();
        }

        public void SetDepartmentName(string value) {
            _departmentName.Set(value);
        }

        public string GetJobTitle() {
            return _jobTitle.ToText();
        }

        public void SetJobTitle(string value) {
            _jobTitle.Set(value);
        }

        public string GetWorkEmail() {
            return _workEmail.ToText();
        }

        public void SetWorkEmail(string value) {
            _workEmail.Set(value);
        }

        public string GetHomePhone() {
            return _homePhone.ToText();
        }

        public void SetHomePhone(string value) {
            _homePhone.Set(value);
        }

        public string GetWorkPhone() {
            return _workPhone.ToText();
        }

        public void SetWorkPhone(string value) {
            _workPhone.Set(value);
        }

        public string GetMobilePhone() {
            return _mobilePhone.ToText();
        }

        public void SetMobilePhone(string value) {
            _mobilePhone.Set(value);
        }

        public string GetFaxNumber() {
            return _faxNumber.ToText();
        }

        public void SetFaxNumber(string value) {
            _faxNumber.Set(value);
        }

        public long GetStampValue() {
            return _stampValue;
        }

        public void SetStampValue(long value) {
            _stampValue = value;
        }

        public bool GetIsBlocked() {
            return _isBlocked;
        }

        public void SetIsBlocked(bool value) {
            _isBlocked = value;
        }

        public string GetWebsiteUrl() {
            return _websiteUrl.ToText();
        }

        public void SetWebsiteUrl(string value) {
            _websiteUrl.Set(value);
        }

        public bool GetIsFavorite() {
            return _isFavorite;
        }

        public void SetIsFavorite(bool value) {
            _isFavorite = value;
        }

        public int GetPriorityLevel() {
            return _priorityLevel;
        }

        /// <summary>
        /// Any int is stored as given; no range is checked here.
        /// </summary>
        public void SetPriorityLevel(int value) {
            _priorityLevel = value;
        }

        public bool GetIsArchived() {
            return _isArchived;
        }

        public void SetIsArchived(bool value) {
            _isArchived = value;
        }

        public string GetBirthdayText() {
            return _birthdayText.ToText();
        }

        public void SetBirthdayText(string value) {
            _birthdayText.Set(value);
        }

        /// <summary>
        /// The text buffers are copied, so the clone does not share them with this record.
        /// </summary>
        public virtual object Clone() {
            // MemberwiseClone yields the runtime type and copies the flags, stamp and priority by
            // value. At this point all sixteen buffer references are still shared with this
            // record, which is why each one is replaced below before the copy is returned.
            ContactRecord copy = (ContactRecord)MemberwiseClone();
            copy._givenName = CopyBuffer(_givenName);
            copy._familyName = CopyBuffer(_familyName);
            copy._middleName = CopyBuffer(_middleName);
            copy._nickName = CopyBuffer(_nickName);
            copy._prefixName = CopyBuffer(_prefixName);
            copy._suffixName = CopyBuffer(_suffixName);
            copy._companyName = CopyBuffer(_companyName);
            copy._departmentName = CopyBuffer(_departmentName);
            copy._jobTitle = CopyBuffer(_jobTitle);
            copy._workEmail = CopyBuffer(_workEmail);
            copy._homePhone = CopyBuffer(_homePhone);
            copy._workPhone = CopyBuffer(_workPhone);
            copy._mobilePhone = CopyBuffer(_mobilePhone);
            copy._faxNumber = CopyBuffer(_faxNumber);
            copy._websiteUrl = CopyBuffer(_websiteUrl);
            copy._birthdayText = CopyBuffer(_birthdayText);
            return copy;
        }

        /// <summary>
        /// The fresh buffer receives the source's ToText result, so the copy depends only on the
        /// text form of the source buffer.
        /// </summary>
        private static TextBuffer CopyBuffer(TextBuffer source) {
            TextBuffer buffer = new TextBuffer();
            buffer.Set(source.ToText());
            return buffer;
        }

        /// <summary>
        /// Twenty-two values are copied: six plain fields and sixteen texts. The call order differs
        /// from the field order (prefix comes before nick, and the stamp sits among the texts),
        /// which is harmless because every setter touches one field. Unlike Clone, this keeps this
        /// record's buffers and overwrites their text through Set. A null other throws
        /// NullReferenceException at the first getter call.
        /// </summary>
        public void CopyFrom(ContactRecord other) {
            SetIsVerified(other.GetIsVerified());
            SetGivenName(other.GetGivenName());
            SetFamilyName(other.GetFamilyName());
            SetMiddleName(other.GetMiddleName());
            SetPrefixName(other.GetPrefixName());
            SetNickName(other.GetNickName());
            SetSuffixName(other.GetSuffixName());
            SetCompanyName(other.GetCompanyName());
            SetDepartmentName(other.GetDepartmentName());
            SetJobTitle(other.GetJobTitle());
            SetWorkEmail(other.GetWorkEmail());
            SetHomePhone(other.GetHomePhone());
            SetWorkPhone(other.GetWorkPhone());
            SetMobilePhone(other.GetMobilePhone());
            SetFaxNumber(other.GetFaxNumber());
            // The stamp is copied between the text fields, and its place does not matter. A new
            // field needs its own getter and setter pair somewhere in this list, or CopyFrom
            // leaves the old value in place.
            SetStampValue(other.GetStampValue());
            SetWebsiteUrl(other.GetWebsiteUrl());
            SetIsBlocked(other.GetIsBlocked());
            SetIsFavorite(other.GetIsFavorite());
            SetPriorityLevel(other.GetPriorityLevel());
            SetIsArchived(other.GetIsArchived());
            SetBirthdayText(other.GetBirthdayText());
        }
    }

}
