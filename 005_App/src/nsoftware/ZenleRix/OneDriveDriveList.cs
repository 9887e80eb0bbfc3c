using System;
using System.Collections;
using System.Collections.Generic;
using System.Security;
using App.Crypto;
using nsoftware.ZenleRix;

namespace nsoftware.ZenleRix {
	/// <summary>
	/// Wraps an internal list that holds OneDriveDriveCore records; callers see OneDriveDrive
	/// wrappers, which are built fresh on each read and unwrapped on each write.
	/// </summary>
	public sealed class OneDriveDriveList: System.ICloneable, IList<OneDriveDrive>, ICollection<OneDriveDrive>, IEnumerable<OneDriveDrive>, IEnumerable, IList, ICollection {
		private IList m_List;
		private bool readOnly;
		/// <summary>
		/// The list is used as given, not copied, so changes made here reach whoever else holds it.
		/// The readOnly flag is fixed for the lifetime of this wrapper.
		/// </summary>
		internal OneDriveDriveList(IList list, bool readOnly) {
			this.m_List = list;
			this.readOnly = readOnly;
		}
		/// <summary>
		/// Copies the specified OneDriveDrive item into the Collection.
		/// </summary>
		/// <param name="value">an OneDriveDrive</param>
		public void Add(OneDriveDrive value) {
			if (readOnly) throw new NotSupportedException("Operation prohibited: list is read-only.");
			// Only the unwrapped record is stored, so the OneDriveDrive passed in is not kept.
			m_List.Add(UnwrapHelper(value));
		}
	
		/// <summary>
		/// Returns true if the specified OneDriveDrive is contained in the collection.
		/// </summary>
		/// <param name="value">an OneDriveDrive</param>
		/// <returns>bool</returns>
		public bool Contains(OneDriveDrive  value) {
			// Matching uses the stored records' own equality, so a drive is found when its
			// unwrapped record equals one in the list. Null is passed through as null.
			return m_List.Contains(UnwrapHelper(value));
		}
	
		/// <summary>
		/// Returns the index of the specified OneDriveDrive.
		/// </summary>
		/// <param name="value">an OneDriveDrive</param>
		/// <returns>int</returns>
		public int IndexOf(OneDriveDrive value) {
			return m_List.IndexOf(UnwrapHelper(value));
		}
	
		/// <summary>
		/// Inserts the specified OneDriveDrive.
		/// </summary>
		/// <param name="index">position to insert to</param>
		/// <param name="value">an OneDriveDrive</param>
		public void Insert(int index, OneDriveDrive value) {
			if (readOnly) throw new NotSupportedException("Operation prohibited: list is read-only.");
			m_List.Insert(index, UnwrapHelper(value));
		}
	
		/// <summary>
		/// Removes the specified OneDriveDrive item from the collection and returns true if successful.
		/// </summary>
		/// <param name="value">an OneDriveDrive</param>
		/// <returns>True if the OneDriveDrive was found in the collection and removed, false otherwise.</returns>
		public bool Remove(OneDriveDrive value) {
			if (readOnly) throw new NotSupportedException("Operation prohibited: list is read-only.");
			// Presence is checked before removing, because IList.Remove returns nothing; only the
			// first match is removed.
			bool result = m_List.Contains(UnwrapHelper(value));
			m_List.Remove(UnwrapHelper(value));
			return result;
		}
		
		/// <summary>
		/// Copies the contents of the collection into an array of type OneDriveDrive[].
		/// </summary>
		/// <param name="array">array of type OneDriveDrive[]</param>
		/// <param name="index">starting index</param>
		public void CopyTo(OneDriveDrive[] array, int index) {
			// This goes through the typed enumerator, so items are wrapped already. Copying stops
			// quietly at the end of the array instead of throwing.
			IEnumerator enumerator = GetEnumerator();
			while (enumerator.MoveNext() && index < array.Length) array.SetValue(WrapHelper(enumerator.Current), index++);
		}
		
		/// <summary>
		/// Returns an enumerator for entire collection.
		/// </summary>
		/// <returns>IEnumerator</returns>
		public IEnumerator<OneDriveDrive> GetEnumerator() {
			// Each item is wrapped lazily as the enumeration reaches it.
			return new OneDriveDriveEnumerator(m_List.GetEnumerator(), new ObjectWrapper(Wrap));
		}
		
		/// <summary>
		/// Copies the specified OneDriveDrive item into the Collection.
		/// </summary>
		/// <param name="value">an OneDriveDrive</param>
		public int Add(Object value) {
			if (readOnly) throw new NotSupportedException("Operation prohibited: list is read-only.");
			// The value must be a OneDriveDrive, a OneDriveDriveCore or null; any other type fails
			// the cast in Unwrap.
			return m_List.Add(UnwrapHelper(value));
		}

		/// <summary>
		/// Returns true if the specified OneDriveDrive is contained in the collection.
		/// </summary>
		/// <param name="value">an OneDriveDrive</param>
		/// <returns>bool</returns>
		public bool Contains(Object value) {
			return m_List.Contains(UnwrapHelper(value));
		}
		
		/// <summary>
		/// Returns the index of the specified OneDriveDrive.
		/// </summary>
		/// <param name="value">an OneDriveDrive</param>
		/// <returns>int</returns>
		public int IndexOf(Object value) {
			return m_List.IndexOf(UnwrapHelper(value));
		}
		
		/// <summary>
		/// Inserts the specified OneDriveDrive.
		/// </summary>
		/// <param name="index">position to insert to</param>
		/// <param name="value">an OneDriveDrive</param>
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
		/// Removes the specified OneDriveDrive item from the collection.
		/// </summary>
		/// <param name="value">an OneDriveDrive</param>
		public void Remove(Object value) {
			if (readOnly) throw new NotSupportedException("Operation prohibited: list is read-only.");
			m_List.Remove(UnwrapHelper(value));
		}
		
		/// <SUMMARY>
		/// Copies the contents of the collection into an array of type OneDriveDrive[].
		/// </SUMMARY>
		/// <param name="array">array of type OneDriveDrive[]</param>
		/// <param name="index">starting index</param>
		public void CopyTo(Array array, int index) {
			// This reads the raw records and wraps each one. It stops at the end of the array
			// without raising an error.
			IEnumerator enumerator = m_List.GetEnumerator();
			while (enumerator.MoveNext() && index < array.Length) array.SetValue(WrapHelper(enumerator.Current), index++);
		}
		
		/// <summary>
		/// Returns the count of OneDriveDrives in the collection.
		/// </summary>
		/// <returns>int</returns>
		public int Count
		{
			get { return m_List.Count; }
		}
		int System.Collections.Generic.ICollection<OneDriveDrive>.Count {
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
		/// Appends the specified OneDriveDriveList to the current collection.
		/// </summary>
		/// <param name="coll">an OneDriveDriveList</param>
		public void AddRange(OneDriveDriveList coll)
		{
			// Each item is cloned, so the two lists share no drives. Add still throws here when
			// this list is read-only.
			foreach (OneDriveDrive obj in coll)
				this.Add((OneDriveDrive)obj.Clone());
		}
		
		/// <summary>
		/// Removes all OneDriveDrives from the collection.
		/// </summary>
		public void Clear() {
			if (readOnly) throw new NotSupportedException("Operation prohibited: list is read-only.");
			m_List.Clear();
		}
		void System.Collections.Generic.ICollection<OneDriveDrive>.Clear() { this.Clear(); }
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
		bool System.Collections.Generic.ICollection<OneDriveDrive>.IsReadOnly {
			get { return this.IsReadOnly; }
		}
		bool System.Collections.IList.IsReadOnly {
			get { return this.IsReadOnly; }
		}
		/// <summary>
		/// Removes the OneDriveDrive at the specified index.
		/// </summary>
		/// <param name="index">int</param>
		public void RemoveAt(int index) {
			if (readOnly) throw new NotSupportedException("Operation prohibited: list is read-only.");
			m_List.RemoveAt(index);
		}
		void System.Collections.Generic.IList<OneDriveDrive>.RemoveAt(int index) { this.RemoveAt(index); }
		void System.Collections.IList.RemoveAt(int index) { this.RemoveAt(index); }
		
		/// <summary>
		/// Gets or overwrites the OneDriveDrive at the specified index.
		/// </summary>
		/// <param name="index">int</param>
		/// <returns>OneDriveDrive</returns>
		public OneDriveDrive this[int index] {
			get {
				// The getter builds a new OneDriveDrive on each call, so two reads of the same
				// index may give different objects.
				return (OneDriveDrive)WrapHelper(m_List[index]);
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
			return new OneDriveDriveList(result, readOnly);
		}
	
		/// <summary>
		/// Items that are already wrapped are passed through, so a list may hold wrapped and raw
		/// items together.
		/// </summary>
		private static object Wrap(object o) {
			if (o is OneDriveDrive) return o;
			return new OneDriveDrive((OneDriveDriveCore) o);
		}
	
		/// <summary>
		/// Raw records pass through unchanged; anything else is treated as a OneDriveDrive and
		/// unwrapped.
		/// </summary>
		private static object Unwrap(object o) {
			if (o is OneDriveDriveCore) return o;
			return ((OneDriveDrive) o).Unwrap();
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
