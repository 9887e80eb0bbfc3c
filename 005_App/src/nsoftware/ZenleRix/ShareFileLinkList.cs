/*
 * Exposes a list of App.Crypto.NativeLinkOptions values as a typed list of ShareFileLink. Writes
 * store the unwrapped NativeLinkOptions in the inner list, and reads build a ShareFileLink around
 * the stored value. A single inner list backs both the generic and the non-generic views. Every
 * add, insert, set, remove and clear first rejects the call when the list was created read-only.
 * Typed enumeration goes through ShareFileLinkEnumerator, which applies the Wrap delegate lazily
 * per item.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace nsoftware.ZenleRix{
	public sealed class ShareFileLinkList :
		ICloneable, IList<ShareFileLink>, IList
	{
		/// <summary>
		/// This is the caller's list itself, not a copy; read-only only blocks mutation through
		/// this wrapper, not through other holders of the same list.
		/// </summary>
		private IList m_List;
		private bool readOnly;
		internal ShareFileLinkList(IList list, bool readOnly)
		{
			m_List     = list;
			this.readOnly = readOnly;
		}
		public void Add(ShareFileLink value)
		{
			if(readOnly) throw new NotSupportedException("Operation prohibited: list is read-only.");
			m_List.Add( UnwrapHelper(value));
		}
		public bool Contains(ShareFileLink value)
		{
			return m_List.Contains( UnwrapHelper(value));
		}
		public int IndexOf(ShareFileLink value)
		{
			return m_List.IndexOf( UnwrapHelper(value));
		}
		public void Insert(int index, ShareFileLink value)
		{
			if(readOnly) throw new NotSupportedException("Operation prohibited: list is read-only.");
			m_List.Insert(index,  UnwrapHelper(value));
		}
		public bool Remove(ShareFileLink value)
		{
			if(readOnly) throw new NotSupportedException("Operation prohibited: list is read-only.");
			// Contains runs before Remove because the inner Remove gives no result, and the
			// generic contract needs to report whether anything was removed.
			bool contained = m_List.Contains(UnwrapHelper(value));
			m_List.Remove( UnwrapHelper(value));
			return contained;
		}
		/// <summary>
		/// Elements past the end of the array are dropped without an exception; for example, three
		/// items copied into a length-3 array at index 1 fill slots 1 and 2 and leave out the last
		/// item.
		/// </summary>
		public void CopyTo(ShareFileLink[] array, int index) {
			IEnumerator en = this.GetEnumerator();
			while(en.MoveNext() && index < array.Length) {
				array.SetValue(WrapHelper(en.Current), index++);
			}
		}
		public IEnumerator<ShareFileLink> GetEnumerator() {
			return new ShareFileLinkEnumerator(m_List.GetEnumerator(), new App.Crypto.ObjectWrapper(Wrap));
		}

		public int Add(object value) {
			if(readOnly) throw new NotSupportedException("Operation prohibited: list is read-only.");
			return m_List.Add( UnwrapHelper(value));
		}
		public bool Contains(object value) {
			return m_List.Contains( UnwrapHelper(value));
		}
		public int IndexOf(object value) {
			return m_List.IndexOf( UnwrapHelper(value));
		}
		public void Insert(int index, object value) {
			if(readOnly) throw new NotSupportedException("Operation prohibited: list is read-only.");
			m_List.Insert(index, UnwrapHelper(value));
		}
		object IList.this[int index]
		{
			get { return WrapHelper(m_List[index]); }
			set {
				if(readOnly) throw new NotSupportedException("Operation prohibited: list is read-only.");
				m_List[index] = UnwrapHelper(value);
			}
		}
		public void Remove(object value) {
			if(readOnly) throw new NotSupportedException("Operation prohibited: list is read-only.");
			m_List.Remove(UnwrapHelper(value));
		}
		public void CopyTo(Array array, int index) {
			IEnumerator en = m_List.GetEnumerator();
			while(en.MoveNext() && index < array.Length) {
				array.SetValue(WrapHelper(en.Current), index++);
			}
		}
		/// <summary>
		/// Values that are already ShareFileLink are returned as is; any other type must be
		/// NativeLinkOptions, otherwise the cast throws InvalidCastException.
		/// </summary>
		private static object Wrap(object o) {
			if(o is ShareFileLink) return o;
			return new ShareFileLink((App.Crypto.NativeLinkOptions)o);
		}
		/// <summary>
		/// A NativeLinkOptions passes through unchanged; any other value is cast to ShareFileLink
		/// and replaced by what its Unwrap returns.
		/// </summary>
		private static object Unwrap(object o) {
			if(o is App.Crypto.NativeLinkOptions) return o;
			return ((ShareFileLink)o).Unwrap();
		}
		/// <summary>
		/// Null short-circuits both helpers, so null can be stored and read back without reaching
		/// Wrap or Unwrap.
		/// </summary>
		private object WrapHelper(object o) {
			return o == null ? null : Wrap(o);
		}
		private object UnwrapHelper(object o) {
			return o == null ? null : Unwrap(o);
		}
	  
		public int Count {
			get { return m_List.Count; }
		}
		int ICollection<ShareFileLink>.Count {
			get { return Count; }
		}
		int ICollection.Count {
			get { return Count; }
		}
		public bool IsSynchronized {
			get { return m_List.IsSynchronized; }
		}
		public object SyncRoot {
			get { return m_List.SyncRoot; }
		}
		/// <summary>
		/// Adds clones rather than the source items; with a read-only target the first element
		/// throws, but an empty source returns without error.
		/// </summary>
		public void AddRange(ShareFileLinkList coll) {
			foreach(ShareFileLink o in coll) Add((ShareFileLink)o.Clone());
		}

		public void Clear() {
			if(readOnly) throw new System.NotSupportedException("Operation prohibited: list is read-only.");
			m_List.Clear();
		}
		void ICollection<ShareFileLink>.Clear() {
			Clear();
		}

		void IList.Clear() {
			Clear();
		}

		public bool IsFixedSize {
			get { return m_List.IsFixedSize; }
		}
		public bool IsReadOnly {
			get { return readOnly; }
		}
		bool ICollection<ShareFileLink>.IsReadOnly {
			get { return IsReadOnly; }
		}
		bool IList.IsReadOnly {
			get { return IsReadOnly; }
		}

		public void RemoveAt(int index) {
			if(readOnly) throw new System.NotSupportedException("Operation prohibited: list is read-only.");
			m_List.RemoveAt(index);
		}
		void IList<ShareFileLink>.RemoveAt(int index) {
			RemoveAt(index);
		}
		void IList.RemoveAt(int index) {
			RemoveAt(index);
		}
		/// <summary>
		/// Reads return a freshly built wrapper each time, and out-of-range indexes fail in the
		/// inner list.
		/// </summary>
		public ShareFileLink this[int index] {
			get { return (ShareFileLink)WrapHelper(m_List[index]); }
			set {
				if(readOnly) throw new System.NotSupportedException("Operation prohibited: list is read-only.");
				m_List[index] = UnwrapHelper(value);
			}
		}
		/// <summary>
		/// The untyped path wraps items through the shared WrappingEnumerator rather than
		/// ShareFileLinkEnumerator.
		/// </summary>
		IEnumerator IEnumerable.GetEnumerator() {
			return new App.Crypto.WrappingEnumerator(m_List.GetEnumerator(), new App.Crypto.ObjectWrapper(Wrap));
		}
		/// <summary>
		/// Every element is cloned and stored unwrapped in a new SharedCore.ObjectList, so the
		/// result shares no items with this list but keeps its read-only setting.
		/// </summary>
		public object Clone() {
			IList a = new SharedCore.ObjectList();
			for (int i=0; i<Count; i++) a.Add(UnwrapHelper(this[i].Clone()));
			return new ShareFileLinkList(a, readOnly);
		}
    }

	/// <summary>
	/// Keeps the raw enumerator and a wrap delegate, converting an item only when Current is read.
	/// </summary>
	public class ShareFileLinkEnumerator :
		IEnumerator<ShareFileLink>
	{
		private IEnumerator m_Enumerator;
		private App.Crypto.ObjectWrapper Wrap;
		internal ShareFileLinkEnumerator(IEnumerator enumerator, App.Crypto.ObjectWrapper wrap)
		{
			m_Enumerator = enumerator;
			Wrap         = wrap;
		}
		protected object WrapHelper(object o) { return o == null ? null : Wrap(o); }
		public ShareFileLink Current {
			get { return (ShareFileLink)WrapHelper(m_Enumerator.Current); }
		}
		object IEnumerator.Current {
			get { return WrapHelper(m_Enumerator.Current); }
		}
		public bool MoveNext() { return m_Enumerator.MoveNext(); }
		public void Reset() { m_Enumerator.Reset(); }
		/// <summary>
		/// After Dispose the inner reference is null, so further calls on this enumerator throw
		/// NullReferenceException.
		/// </summary>
		public void Dispose() { m_Enumerator = null; }
	}
}
