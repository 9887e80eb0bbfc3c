using System;

namespace nsoftware.ZenleRix {
	/// <summary>The components' error: the engine's code and description.</summary>
	public class ZenleRixException : Exception {
		private int code;
		public ZenleRixException() { }
		public ZenleRixException(string msg) : base(msg) { }
		public ZenleRixException(string msg, Exception e) : base(msg, e) { }
		internal ZenleRixException(App.Crypto.EngineException e) : base(e.GetDescription(), e) { code = e.GetCode(); }

		/// <summary>The error code.</summary>
		public int Code { get { return code; } }
	}

	public class ZenleRixBoxException : ZenleRixException {
		public ZenleRixBoxException() { }
		public ZenleRixBoxException(string msg) : base(msg) { }
		public ZenleRixBoxException(string msg, Exception e) : base(msg, e) { }
		internal ZenleRixBoxException(App.Crypto.EngineException e) : base(e) { }
	}

	public class ZenleRixDropboxException : ZenleRixException {
		public ZenleRixDropboxException() { }
		public ZenleRixDropboxException(string msg) : base(msg) { }
		public ZenleRixDropboxException(string msg, Exception e) : base(msg, e) { }
		internal ZenleRixDropboxException(App.Crypto.EngineException e) : base(e) { }
	}
}
