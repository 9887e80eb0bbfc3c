using System;
using System.Collections;
using System.Collections.Generic;
using System.Security;
using App.Crypto;
using nsoftware.ZenleRix;

namespace nsoftware.ZenleRix {
	/// <summary>
	/// Wraps an internal list that holds HTTPCookieImpl records; callers see HTTPCookie wrappers,
	/// which are built fresh on each read and unwrapped on each write.
	/// </summary>
	public sealed class HTTPCookieList: System.ICloneable, IList<HTTPCookie>, ICollection<HTTPCookie>, IEnumerable<HTTPCookie>, IEnumerable, IList, ICollection {
		private IList m_List;
		private bool readOnly;
		/// <summary>
		/// The list is used as given, not copied, so changes made here reach whoever else holds it.
		/// The readOnly flag is fixed for the lifetime of this wrapper.
		/// </summary>
		internal HTTPCookieList(IList list, bool readOnly) {
			this.m_List = list;
			this.readOnly = readOnly;
		}
		/// <summary>
		/// Copies the specified HTTPCookie item into the Collection.
		/// </summary>
		/// <param name="value">an HTTPCookie</param>
		public void Add(HTTPCookie value) {
			if (readOnly) throw new NotSupportedException("Operation prohibited: list is read-only.");
			// Only the unwrapped record is stored, so the HTTPCookie passed in is not kept.
			m_List.Add(UnwrapHelper(value));
		}
	
		/// <summary>
		/// Returns true if the specified HTTPCookie is contained in the collection.
		/// </summary>
		/// <param name="value">an HTTPCookie</param>
		/// <returns>bool</returns>
		public bool Contains(HTTPCookie  value) {
			// Matching uses the stored records' own equality, so a cookie is found when its
			// unwrapped record equals one in the list. Null is passed through as null.
			return m_List.Contains(UnwrapHelper(value));
		}
	
		/// <summary>
		/// Returns the index of the specified HTTPCookie.
		/// </summary>
		/// <param name="value">an HTTPCookie</param>
		/// <returns>int</returns>
		public int IndexOf(HTTPCookie value) {
			return m_List.IndexOf(UnwrapHelper(value));
		}
	
		/// <summary>
		/// Inserts the specified HTTPCookie.
		/// </summary>
		/// <param name="index">position to insert to</param>
		/// <param name="value">an HTTPCookie</param>
		public void Insert(int index, HTTPCookie value) {
			if (readOnly) throw new NotSupportedException("Operation prohibited: list is read-only.");
			m_List.Insert(index, UnwrapHelper(value));
		}
	
		/// <summary>
		/// Removes the specified HTTPCookie item from the collection and returns true if successful.
		/// </summary>
		/// <param name="value">an HTTPCookie</param>
		/// <returns>True if the HTTPCookie was found in the collection and removed, false otherwise.</returns>
		public bool Remove(HTTPCookie value) {
			if (readOnly) throw new NotSupportedException("Operation prohibited: list is read-only.");
			// Presence is checked before removing, because IList.Remove returns nothing; only the
			// first match is removed.
			bool result = m_List.Contains(UnwrapHelper(value));
			m_List.Remove(UnwrapHelper(value));
			return result;
		}
		
		/// <summary>
		/// Copies the contents of the collection into an array of type HTTPCookie[].
		/// </summary>
		/// <param name="array">array of type HTTPCookie[]</param>
		/// <param name="index">starting index</param>
		public void CopyTo(HTTPCookie[] array, int index) {
			// This goes through the typed enumerator, so items are wrapped already. Copying stops
			// quietly at the end of the array instead of throwing.
			IEnumerator enumerator = GetEnumerator();
			while (enumerator.MoveNext() && index < array.Length) array.SetValue(WrapHelper(enumerator.Current), index++);
		}
		
		/// <summary>
		/// Returns an enumerator for entire collection.
		/// </summary>
		/// <returns>IEnumerator</returns>
		public IEnumerator<HTTPCookie> GetEnumerator() {
			// Each item is wrapped lazily as the enumeration reaches it.
			return new HTTPCookieEnumerator(m_List.GetEnumerator(), new ObjectWrapper(Wrap));
		}
		
		/// <summary>
		/// Copies the specified HTTPCookie item into the Collection.
		/// </summary>
		/// <param name="value">an HTTPCookie</param>
		public int Add(Object value) {
			if (readOnly) throw new NotSupportedException("Operation prohibited: list is read-only.");
			// The value must be an HTTPCookie, an HTTPCookieImpl or null; any other type fails the
			// cast in Unwrap.
			return m_List.Add(UnwrapHelper(value));
		}

		/// <summary>
		/// Returns true if the specified HTTPCookie is contained in the collection.
		/// </summary>
		/// <param name="value">an HTTPCookie</param>
		/// <returns>bool</returns>
		public bool Contains(Object value) {
			return m_List.Contains(UnwrapHelper(value));
		}
		
		/// <summary>
		/// Returns the index of the specified HTTPCookie.
		/// </summary>
		/// <param name="value">an HTTPCookie</param>
		/// <returns>int</returns>
		public int IndexOf(Object value) {
			return m_List.IndexOf(UnwrapHelper(value));
		}
		
		/// <summary>
		/// Inserts the specified HTTPCookie.
		/// </summary>
		/// <param name="index">position to insert to</param>
		/// <param name="value">an HTTPCookie</param>
		public void Insert(int index, Object value) {
			if (readOnly) throw new NotSupportedException("Operation prohibited: list is read-only.");
			m_List.Insert(index, UnwrapHelper(value));
		}
		
		/// <summary>
		/// Non-generic indexer: it returns a new wrapper on each get and stores the unwrapped
		/// record on set.
		/// </summary>
		object System.Collections.IList.this[int index]
		{
			get
			{
				return WrapHelper(m_List[index]);
			}
			set
			{
				if (readOnly) throw new NotSupportedException("Operation prohibited: list is read-only.");
				m_List[index] = UnwrapHelper(value);
			}
		}
		/// <summary>
		/// Removes the specified HTTPCookie item from the collection.
		/// </summary>
		/// <param name="value">an HTTPCookie</param>
		public void Remove(Object value) {
			if (readOnly) throw new NotSupportedException("Operation prohibited: list is read-only.");
			m_List.Remove(UnwrapHelper(value));
		}
		
		/// <SUMMARY>
		/// Copies the contents of the collection into an array of type HTTPCookie[].
		/// </SUMMARY>
		/// <param name="array">array of type HTTPCookie[]</param>
		/// <param name="index">starting index</param>
		public void CopyTo(Array array, int index) {
			// This reads the raw records and wraps each one. It stops at the end of the array
			// without raising an error.
			IEnumerator enumerator = m_List.GetEnumerator();
			while (enumerator.MoveNext() && index < array.Length) array.SetValue(WrapHelper(enumerator.Current), index++);
		}
		
		/// <summary>
		/// Returns the count of HTTPCookies in the collection.
		/// </summary>
		/// <returns>int</returns>
		public int Count
		{
			get { return m_List.Count; }
		}
		int System.Collections.Generic.ICollection<HTTPCookie>.Count {
			get { return this.Count; }
		}
		int System.Collections.ICollection.Count {
			get { return this.Count; }
		}
		
		/// <summary>
		/// Returns synchronization status for collection.
		/// </summary>
		/// <returns>bool</returns>
		public bool IsSynchronized
		{
			// Synchronization properties come straight from the inner list; this wrapper adds no
			// locking of its own.
			get { return m_List.IsSynchronized; }
		}
		
		/// <summary>
		/// Returns the object to synchronize on for the collection.
		/// </summary>
		/// <returns>object</returns>
		public object SyncRoot
		{
			get { return m_List.SyncRoot; }
		}
		
		/// <summary>
		/// Appends the specified HTTPCookieList to the current collection.
		/// </summary>
		/// <param name="coll">an HTTPCookieList</param>
		public void AddRange(HTTPCookieList coll)
		{
			// Each item is cloned, so the two lists share no cookies. Add still throws here when
			// this list is read-only.
			foreach (HTTPCookie obj in coll)
				this.Add((HTTPCookie)obj.Clone());
		}
		
		/// <summary>
		/// Removes all HTTPCookies from the collection.
		/// </summary>
		public void Clear() {
			if (readOnly) throw new NotSupportedException("Operation prohibited: list is read-only.");
			m_List.Clear();
		}
		void System.Collections.Generic.ICollection<HTTPCookie>.Clear() { this.Clear(); }
		void System.Collections.IList.Clear() { this.Clear(); }
		
		/// <summary>
		/// Returns true if collection size cannot be modified.
		/// </summary>
		/// <returns>bool</returns>
		public bool IsFixedSize
		{
			// This reflects the inner list only; it is not affected by readOnly.
			get { return m_List.IsFixedSize; }
		}
		
		/// <summary>
		/// Returns true if collection is read-only.
		/// </summary>
		/// <returns>bool</returns>
		public bool IsReadOnly
		{
			// This is the wrapper's own flag, which can be true even when the inner list would
			// allow changes.
			get { return readOnly; }
		}
		bool System.Collections.Generic.ICollection<HTTPCookie>.IsReadOnly {
			get { return this.IsReadOnly; }
		}
		bool System.Collections.IList.IsReadOnly {
			get { return this.IsReadOnly; }
		}
		/// <summary>
		/// Removes the HTTPCookie at the specified index.
		/// </summary>
		/// <param name="index">int</param>
		public void RemoveAt(int index) {
			if (readOnly) throw new NotSupportedException("Operation prohibited: list is read-only.");
			m_List.RemoveAt(index);
		}
		void System.Collections.Generic.IList<HTTPCookie>.RemoveAt(int index) { this.RemoveAt(index); }
		void System.Collections.IList.RemoveAt(int index) { this.RemoveAt(index); }
		
		/// <summary>
		/// Gets or overwrites the HTTPCookie at the specified index.
		/// </summary>
		/// <param name="index">int</param>
		/// <returns>HTTPCookie</returns>
		public HTTPCookie this[int index] {
			get {
				// The getter builds a new HTTPCookie on each call, so two reads of the same index
				// may give different objects.
				return (HTTPCookie)WrapHelper(m_List[index]);
			}
			set {
				if (readOnly) throw new NotSupportedException("Operation prohibited: list is read-only.");
				m_List[index] = UnwrapHelper(value);
			}
		}
	
		IEnumerator System.Collections.IEnumerable.GetEnumerator() {
			return new WrappingEnumerator(m_List.GetEnumerator(), new ObjectWrapper(Wrap));
		}
		/// <summary>
		/// Creates a copy of the collection holding copies of its items.
		/// </summary>
		/// <returns>a reference to the cloned object</returns>
		public object Clone() {
			// This is a deep copy into a fresh list that keeps the same read-only setting, so the
			// clone is cut off from the inner list.
			SharedCore.ObjectList result = new SharedCore.ObjectList();
			// The loop clones items one by one; a null entry would throw here.
			for (int i = 0; i < Count; i++) result.Add(UnwrapHelper(this[i].Clone()));
			return new HTTPCookieList(result, readOnly);
		}
	
		/// <summary>
		/// Items that are already wrapped are passed through, so a list may hold wrapped and raw
		/// items together.
		/// </summary>
		private static object Wrap(object o) {
			if (o is HTTPCookie) return o;
			return new HTTPCookie((HTTPCookieImpl) o);
		}
	
		/// <summary>
		/// Raw records pass through unchanged; anything else is treated as an HTTPCookie and
		/// unwrapped.
		/// </summary>
		private static object Unwrap(object o) {
			if (o is HTTPCookieImpl) return o;
			return ((HTTPCookie) o).Unwrap();
		}
	
		private object WrapHelper(object o) {
			if (o != null) return Wrap(o);
			return null;
		}
	
		/// <summary>
		/// Null is stored as null and never reaches Unwrap's cast.
		/// </summary>
		private object UnwrapHelper(object o) {
			if (o != null) return Unwrap(o);
			return null;
		}
	}
}
