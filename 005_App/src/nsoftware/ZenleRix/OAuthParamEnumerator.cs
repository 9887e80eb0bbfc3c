using System.Collections;
using System.Collections.Generic;
using System.Security;
using App.Crypto;
using nsoftware.ZenleRix;

namespace nsoftware.ZenleRix {
	/// <summary>
	/// Enumerates the elements of a OAuthParamList.
	/// </summary>
	public class OAuthParamEnumerator : IEnumerator<OAuthParam> {
		private IEnumerator m_Enumerator;
		
		private ObjectWrapper Wrap;
	
		/// <summary>
		/// The wrap delegate turns each raw record from the inner enumerator into an OAuthParam.
		/// </summary>
		internal OAuthParamEnumerator(IEnumerator enumerator, ObjectWrapper wrap) {
			this.m_Enumerator = enumerator;
			this.Wrap = wrap;
		}

		/// <summary>
		/// Advances the current index of the enumeration to the next item. Returns false if the enumeration is past the last item.
		/// </summary>
		/// <returns>Whether there are more items in the enumeration.</returns>
		public bool MoveNext() {
			return m_Enumerator.MoveNext();
		}
	
		public void Reset() {
			m_Enumerator.Reset();
		}

		protected object WrapHelper(object o) {
			if (o != null) return Wrap.Invoke(o);
			return null;
		}
		
		/// <summary>
		/// Gets the OAuthParam object containing the current item in the enumeration.
		/// </summary>
		public OAuthParam Current {
			// A new wrapper is built on each read of Current.
			get { return (OAuthParam) WrapHelper(m_Enumerator.Current); }
		}
		object System.Collections.IEnumerator.Current {
			get { return WrapHelper(m_Enumerator.Current); }
		}

		public void Dispose() {
			// After Dispose, any further call throws NullReferenceException.
			m_Enumerator = null;
		}
	}
}
