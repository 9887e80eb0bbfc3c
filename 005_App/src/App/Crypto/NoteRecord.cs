using System;

namespace App.Crypto {
    /// <summary>
    /// Holds a pinned flag, an int level and three text buffers.
    /// </summary>
    internal class NoteRecord: ICloneable {
        private bool _isPinned;
        private int _noteLevel;

        private TextBuffer _subjectText = new TextBuffer();
        private TextBuffer _contentText = new TextBuffer();
        private TextBuffer _signatureText = new TextBuffer();

        public NoteRecord() {
            ResetNote();
        }

        /// <summary>
        /// This clears the flag and level to false and 0 and calls Clear on the subject, content and
        /// signature buffers. The constructor calls it, so the two states match.
        /// </summary>
        public void ResetNote() {
            _isPinned = false;
            _noteLevel = 0;
            _subjectText.Clear();
            _contentText.Clear();
            _signatureText.Clear();
        }

        public bool GetIsPinned() {
            return _isPinned;
        }

        public void SetIsPinned(bool value) {
            _isPinned = value;
        }

        public string GetSubjectText() {
            return _subjectText.ToText();
        }

        public void SetSubjectText(string value) {
            _subjectText.Set(value);
        }

        public string GetContentText() {
            return _contentText.ToText();
        }

        public void SetContentText(string value) {
            _contentText.Set(value);
        }

        public string GetSignatureText() {
            return _signatureText.ToText();
        }

        public void SetSignatureText(string value) {
            _signatureText.Set(value);
        }

        public int GetNoteLevel() {
            return _noteLevel;
        }

        public void SetNoteLevel(int value) {
            _noteLevel = value;
        }

        /// <summary>
        /// This is a MemberwiseClone whose TextBuffer fields are replaced by new buffers holding the same text.
        /// </summary>
        public virtual object Clone() {
            NoteRecord copy = (NoteRecord)MemberwiseClone();
            copy._subjectText = new TextBuffer();
            copy._subjectText.Set(_subjectText.ToText());
            copy._contentText = new TextBuffer();
            copy._contentText.Set(_contentText.ToText());
            copy._signatureText = new TextBuffer();
            copy._signatureText.Set(_signatureText.ToText());
            return copy;
        }
    }

}
