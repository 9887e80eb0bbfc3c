/*
 * Presents a list of App.Crypto.ItemInfo objects as a typed list of OneDriveResource, converting
 * values as they cross the boundary. Values going in are unwrapped to ItemInfo before they reach
 * the inner list. Values coming out are wrapped in a new OneDriveResource. The generic and
 * non-generic interface members forward to the same inner list, and every mutating call checks the
 * read-only flag first. Enumeration passes the inner enumerator and the Wrap delegate to an
 * enumerator that wraps each item as it is read.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace nsoftware.ZenleRix{
	public sealed class OneDriveResourceList :
		ICloneable, IList<OneDriveResource>, IList
	{
		/// <summary>
		/// The inner list is held by reference, not copied, so changes made to it elsewhere show up
		/// here; the read-only flag only guards calls made through this wrapper.
		/// </summary>
		private IList m_List;
		private bool readOnly;
		internal OneDriveResourceList(IList list, bool readOnly)
		{
			m_List     = list;
			this.readOnly = readOnly;
		}
		public void Add(OneDriveResource value)
		{
			if(readOnly) throw new NotSupportedException("Operation prohibited: list is read-only.");
			m_List.Add( UnwrapHelper(value));
		}
		public bool Contains(OneDriveResource value)
		{
			return m_List.Contains( UnwrapHelper(value));
		}
		public int IndexOf(OneDriveResource value)
		{
			return m_List.IndexOf( UnwrapHelper(value));
		}
		public void Insert(int index, OneDriveResource value)
		{
			if(readOnly) throw new NotSupportedException("Operation prohibited: list is read-only.");
			m_List.Insert(index,  UnwrapHelper(value));
		}
		public bool Remove(OneDriveResource value)
		{
			if(readOnly) throw new NotSupportedException("Operation prohibited: list is read-only.");
			// Membership is tested before removing so that the result reports whether the value
			// was present; the non-generic Remove returns nothing.
			bool contained = m_List.Contains(UnwrapHelper(value));
			m_List.Remove( UnwrapHelper(value));
			return contained;
		}
		/// <summary>
		/// Copying stops silently when the array is full instead of throwing: with five items, an
		/// array of length 4 and index 2, only the first two items are copied, into slots 2 and 3.
		/// </summary>
		public void CopyTo(OneDriveResource[] array, int index) {
			IEnumerator en = this.GetEnumerator();
			while(en.MoveNext() && index < array.Length) {
				array.SetValue(WrapHelper(en.Current), index++);
			}
		}
		public IEnumerator<OneDriveResource> GetEnumerator() {
			return new OneDriveResourceEnumerator(m_List.GetEnumerator(), new App.Crypto.ObjectWrapper(Wrap));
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
		/// Items already of the wrapper type pass through; anything else must be an ItemInfo, or
		/// the cast throws InvalidCastException. Each read builds a new OneDriveResource, so two
		/// reads of the same slot give distinct objects.
		/// </summary>
		private static object Wrap(object o) {
			if(o is OneDriveResource) return o;
			return new OneDriveResource((App.Crypto.ItemInfo)o);
		}
		/// <summary>
		/// Reverse of Wrap: raw ItemInfo values pass through, and anything else is cast to
		/// OneDriveResource so that its Unwrap result can be stored.
		/// </summary>
		private static object Unwrap(object o) {
			if(o is App.Crypto.ItemInfo) return o;
			return ((OneDriveResource)o).Unwrap();
		}
		/// <summary>
		/// Null passes through untouched in both directions, so the inner list may hold null
		/// entries and the indexers return null for them.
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
		int ICollection<OneDriveResource>.Count {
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
		/// Each element is cloned before it is added, so the two lists share no items; on a
		/// read-only target the first Add throws, while an empty source adds nothing and never
		/// throws.
		/// </summary>
		public void AddRange(OneDriveResourceList coll) {
			foreach(OneDriveResource o in coll) Add((OneDriveResource)o.Clone());
		}

		public void Clear() {
			if(readOnly) throw new System.NotSupportedException("Operation prohibited: list is read-only.");
			m_List.Clear();
		}
		void ICollection<OneDriveResource>.Clear() {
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
		bool ICollection<OneDriveResource>.IsReadOnly {
			get { return IsReadOnly; }
		}
		bool IList.IsReadOnly {
			get { return IsReadOnly; }
		}

		public void RemoveAt(int index) {
			if(readOnly) throw new System.NotSupportedException("Operation prohibited: list is read-only.");
			m_List.RemoveAt(index);
		}
		void IList<OneDriveResource>.RemoveAt(int index) {
			RemoveAt(index);
		}
		void IList.RemoveAt(int index) {
			RemoveAt(index);
		}
		/// <summary>
		/// Index range checks are left to the inner list.
		/// </summary>
		public OneDriveResource this[int index] {
			get { return (OneDriveResource)WrapHelper(m_List[index]); }
			set {
				if(readOnly) throw new System.NotSupportedException("Operation prohibited: list is read-only.");
				m_List[index] = UnwrapHelper(value);
			}
		}
		/// <summary>
		/// Non-generic enumeration uses WrappingEnumerator with the same Wrap delegate instead of
		/// the typed enumerator.
		/// </summary>
		IEnumerator IEnumerable.GetEnumerator() {
			return new App.Crypto.WrappingEnumerator(m_List.GetEnumerator(), new App.Crypto.ObjectWrapper(Wrap));
		}
		/// <summary>
		/// Deep copy: each element is cloned, unwrapped and stored in a new SharedCore.ObjectList,
		/// and the copy keeps this list's read-only setting.
		/// </summary>
		public object Clone() {
			IList a = new SharedCore.ObjectList();
			for (int i=0; i<Count; i++) a.Add(UnwrapHelper(this[i].Clone()));
			return new OneDriveResourceList(a, readOnly);
		}
    }

	/// <summary>
	/// Forwards movement to the inner enumerator and wraps an item only when Current is read,
	/// passing nulls through unchanged.
	/// </summary>
	public class OneDriveResourceEnumerator :
		IEnumerator<OneDriveResource>
	{
		private IEnumerator m_Enumerator;
		private App.Crypto.ObjectWrapper Wrap;
		internal OneDriveResourceEnumerator(IEnumerator enumerator, App.Crypto.ObjectWrapper wrap)
		{
			m_Enumerator = enumerator;
			Wrap         = wrap;
		}
		protected object WrapHelper(object o) { return o == null ? null : Wrap(o); }
		public OneDriveResource Current {
			get { return (OneDriveResource)WrapHelper(m_Enumerator.Current); }
		}
		object IEnumerator.Current {
			get { return WrapHelper(m_Enumerator.Current); }
		}
		public bool MoveNext() { return m_Enumerator.MoveNext(); }
		public void Reset() { m_Enumerator.Reset(); }
		/// <summary>
		/// Dispose drops the inner enumerator reference, so any later MoveNext, Reset or Current
		/// call throws NullReferenceException.
		/// </summary>
		public void Dispose() { m_Enumerator = null; }
	}
}
