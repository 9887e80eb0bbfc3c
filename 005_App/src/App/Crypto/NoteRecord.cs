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
        /// This clears the flag and level to false and 0 and calls _4Kc on the subject, content and
        /// signature buffers. The constructor calls it, so the two states match.
        /// </summary>
        public void ResetNote() {
            _isPinned = false;
            _noteLevel = 0;
            _subjectText._4Kc();
            _contentText._4Kc();
            _signatureText._4Kc();
        }

        public bool GetIsPinned() {
            return _isPinned;
        }

        public void SetIsPinned(bool value) {
            _isPinned = value;
        }

        public string GetSubjectText() {
            return _subjectText._21B();
        }

        public void SetSubjectText(string value) {
            _subjectText._8tc(value);
        }

        public string GetContentText() {
            return _contentText._21B();
        }

        public void SetContentText(string value) {
            _contentText._8tc(value);
        }

        public string GetSignatureText() {
            return _signatureText._21B();
        }

        public void SetSignatureText(string value) {
            _signatureText._8tc(value);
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
            copy._subjectText._8tc(_subjectText._21B());
            copy._contentText = new TextBuffer();
            copy._contentText._8tc(_contentText._21B());
            copy._signatureText = new TextBuffer();
            copy._signatureText._8tc(_signatureText._21B());
            return copy;
        }
    }

}
