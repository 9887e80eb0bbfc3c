/*
 * Holds a pause flag, four long tick values and three text values in TextBuffers. ResetSchedule
 * gives the empty state that the constructor uses, and in that state the four ticks are -1 rather
 * than 0. Clone returns an independent copy through MemberwiseClone plus fresh buffers.
 */
using System;

namespace App.Crypto {
    internal class ScheduleRecord: ICloneable {
        private bool _isPaused;
        private long _startTick;
        private long _endTick;
        private long _intervalTicks;
        private long _nextTick;

        private TextBuffer _headerText = new TextBuffer();
        private TextBuffer _bodyText = new TextBuffer();
        private TextBuffer _footerText = new TextBuffer();

        public ScheduleRecord() {
            ResetSchedule();
        }

        public void ResetSchedule() {
            _isPaused = false;
            // Chained assignment runs right to left: _nextTick gets -1 first, and each field to
            // its left takes the same value, so all four become -1 (the int literal widens to
            // long). Code reading a fresh or reset record gets -1, not 0, from every tick getter.
            _startTick =  _endTick = _intervalTicks = _nextTick = -1;
            _headerText.Clear();
            _bodyText.Clear();
            _footerText.Clear();
        }

        public bool GetIsPaused() {
            return _isPaused;
        }

        public void SetIsPaused(bool value) {
            _isPaused = value;
        }

        public long GetStartTick() {
            return _startTick;
        }

        public void SetStartTick(long value) {
            _startTick = value;
        }

        public string GetHeaderText() {
            return _headerText.ToText();
        }

        public void SetHeaderText(string value) {
            _headerText.Set(value);
        }

        public string GetBodyText() {
            return _bodyText.ToText();
        }

        public void SetBodyText(string value) {
            _bodyText.Set(value);
        }

        public string GetFooterText() {
            return _footerText.ToText();
        }

        public void SetFooterText(string value) {
            _footerText.Set(value);
        }

        public long GetEndTick() {
            return _endTick;
        }

        public void SetEndTick(long value) {
            _endTick = value;
        }

        public long GetIntervalTicks() {
            return _intervalTicks;
        }

        public void SetIntervalTicks(long value) {
            _intervalTicks = value;
        }

        public long GetNextTick() {
            return _nextTick;
        }

        public void SetNextTick(long value) {
            _nextTick = value;
        }

        /// <summary>
        /// The header, body and footer buffers are copied, so the clone does not share them
        /// with this record.
        /// </summary>
        public virtual object Clone() {
            // MemberwiseClone copies the flag and the four ticks by value, including any -1 left
            // from a reset. The three buffers are then replaced, so the copy's text is separate
            // from this record's.
            ScheduleRecord copy = (ScheduleRecord)MemberwiseClone();
            copy._headerText = new TextBuffer();
            copy._headerText.Set(_headerText.ToText());
            copy._bodyText = new TextBuffer();
            copy._bodyText.Set(_bodyText.ToText());
            copy._footerText = new TextBuffer();
            copy._footerText.Set(_footerText.ToText());
            return copy;
        }
    }

}
