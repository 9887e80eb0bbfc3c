/*
 * Exception type derived from ZenleRixException whose constructors pass their arguments unchanged
 * to the matching base constructors.
 */
using System;

namespace nsoftware.ZenleRix {
    public class ZenleRixSharefileException : ZenleRixException {
        public ZenleRixSharefileException() { }
        public ZenleRixSharefileException(string msg) : base(msg) { }
        public ZenleRixSharefileException(string msg, Exception e) : base(msg, e) { }

        /// <summary>
        /// Being internal, only code inside this assembly can wrap an engine exception this way.
        /// </summary>
        internal ZenleRixSharefileException(App.Crypto.EngineException e) : base(e) { }
    }
}
