/*
 * Presents an untyped backing IList as a typed list of ShareFileItem by converting at every
 * boundary. Writes unwrap an incoming item through UnwrapHelper before storing it, and reads turn
 * the stored value back into a ShareFileItem through WrapHelper or the static Wrap method, with
 * null passing through both ways. A read-only flag, set when the internal constructor runs, makes
 * each mutating member throw NotSupportedException while lookups and reads keep working.
 * ShareFileItemEnumerator is the typed enumerator the list returns, and it applies the same Wrap
 * method to each element as it is read.
 */
namespace nsoftware.ZenleRix {
    using System;
	using System.Collections;
	using System.Collections.Generic;

	/// <summary>
	/// <p>Represents a list of returned files and folders.</p>
	/// </summary>
	public sealed class ShareFileItemList: System.ICloneable, System.Collections.Generic.IList<ShareFileItem>, System.Collections.IList {
		/// <summary>
		/// Holds elements in their unwrapped form; it is the caller's list kept by reference, so
		/// changes made on either side show through the other.
		/// </summary>
		private IList m_List;
		/// <summary>
		/// When true, every mutating member throws before touching m_List, but reads, Contains and
		/// IndexOf still work.
		/// </summary>
		private bool readOnly;

		internal ShareFileItemList(IList list, bool readOnly) {
			m_List = list;
			this.readOnly = readOnly;
		}

		public void Add(ShareFileItem value) {
			if (this.readOnly)
				throw new NotSupportedException("Operation prohibited: list is read-only.");

			m_List.Add(UnwrapHelper(value));
		}

        /// <summary>
        /// Matching is done on the unwrapped value, so the result depends on how the backing list
        /// compares stored values.
        /// </summary>
        public bool Contains(ShareFileItem value) {
			return m_List.Contains(UnwrapHelper(value));
		}

		public int IndexOf(ShareFileItem value) {
			return m_List.IndexOf(UnwrapHelper(value));
		}

		public void Insert(int index, ShareFileItem value) {
			if (this.readOnly)
				throw new NotSupportedException("Operation prohibited: list is read-only.");

			m_List.Insert(index, UnwrapHelper(value));
		}

		public bool Remove(ShareFileItem value) {
			if (this.readOnly)
				throw new NotSupportedException("Operation prohibited: list is read-only.");

			// Membership is checked first so the method can report whether anything was removed,
			// because the backing Remove returns nothing.
			bool ret = m_List.Contains(UnwrapHelper(value));
			m_List.Remove(UnwrapHelper(value));
			return ret;
		}

		public void CopyTo(ShareFileItem[] array, int index) {
			IEnumerator enumerator = GetEnumerator();
			while (enumerator.MoveNext()) {
				// Copying stops without an error once the array is full: with four items, an array
				// of length 3 and index 1, items 0 and 1 land in slots 1 and 2 and the other two
				// are dropped.
				if (index >= array.Length) { return; }
				// GetEnumerator already yields ShareFileItem values, which Wrap returns unchanged,
				// so this second wrap adds no new objects.
				array.SetValue(WrapHelper(enumerator.Current), index++);
			}
		}

		/// <summary>
		/// Passes the raw enumerator and the static Wrap method to ShareFileItemEnumerator, which
		/// converts each element only when it is read.
		/// </summary>
		public IEnumerator<ShareFileItem> GetEnumerator() {
            return new ShareFileItemEnumerator(m_List.GetEnumerator(), new App.Crypto.ObjectWrapper(ShareFileItemList.Wrap));
		}

		public int Add(object value) {
			if (this.readOnly)
				throw new NotSupportedException("Operation prohibited: list is read-only.");

			return m_List.Add(UnwrapHelper(value));

		}

		public bool Contains(object value) {
			return m_List.Contains(UnwrapHelper(value));
		}

		public int IndexOf(object value) {
			return m_List.IndexOf(UnwrapHelper(value));
		}

		public void Insert(int index, object value) {
			if (this.readOnly)
				throw new NotSupportedException("Operation prohibited: list is read-only.");

			m_List.Insert(index, UnwrapHelper(value));
		}

		/// <summary>
		/// Non-generic indexer: the getter wraps the stored value and the setter stores the
		/// unwrapped one, and index range checks are left to the backing list.
		/// </summary>
		object IList.this[int index] {
			get { return WrapHelper(m_List[index]); }
			set {
				if (this.readOnly)
					throw new NotSupportedException("Operation prohibited: list is read-only.");

				m_List[index] = UnwrapHelper(value);
			}
		}

		public void Remove(object value) {
			if (this.readOnly)
				throw new NotSupportedException("Operation prohibited: list is read-only.");

			m_List.Remove(UnwrapHelper(value));
		}

		/// <summary>
		/// Walks the backing list directly and wraps each value itself, with the same silent stop
		/// when the array fills.
		/// </summary>
		public void CopyTo(Array array, int index) {
			IEnumerator enumerator = m_List.GetEnumerator();
			while (enumerator.MoveNext()) {
				if (index >= array.Length) { return; }
				array.SetValue(WrapHelper(enumerator.Current), index++);
			}
		}


		
		/// <summary>
		/// Any stored value that is not already a ShareFileItem is cast to ItemInfo2, so a stored
		/// value of any other type raises InvalidCastException.
		/// </summary>
		private static Object Wrap(Object o) {
			if (o is ShareFileItem) {
				return o;
			} else {
				// A new wrapper is built on each read, so two reads of the same index return
				// distinct ShareFileItem instances.
				return new ShareFileItem((App.Crypto.ItemInfo2)o);
			}
		}
		
		private static Object Unwrap(Object o) {
			if (o is App.Crypto.ItemInfo2) {
				return o;
			} else {
				// Anything that is not an ItemInfo2 must be a ShareFileItem, and its Unwrap result
				// is what gets stored.
				return ((ShareFileItem)o).Unwrap();
			}
		}

		/// <summary>
		/// Null-tolerant front to Wrap that lets null elements round-trip without a failed cast.
		/// </summary>
		private Object WrapHelper(Object o) {
			if (o == null) return null;
			return ShareFileItemList.Wrap(o);
		}
		
		private Object UnwrapHelper(Object o) {
			if (o == null) return null;
			return ShareFileItemList.Unwrap(o);
		}

        //
        // ICollection
        //

        public int Count { get { return m_List.Count; } }
        int System.Collections.Generic.ICollection<ShareFileItem>.Count { get { return Count; } }
        int System.Collections.ICollection.Count { get { return Count; } }
		/// <summary>
		/// Synchronization comes from the backing list, so locking SyncRoot locks the list that
		/// actually holds the data.
		/// </summary>
		public bool IsSynchronized { get { return m_List.IsSynchronized; } }
		public Object SyncRoot { get { return m_List.SyncRoot; } }

		public void AddRange(ShareFileItemList coll) {
			foreach (ShareFileItem o in coll) {
				// This list receives clones rather than the items of coll itself, and Add's
				// read-only check applies to this list, not to coll.
				Add((ShareFileItem)o.Clone());
			}
		}

		//
		// IList
		//

		public void Clear() {
			if (this.readOnly)
				throw new NotSupportedException("Operation prohibited: list is read-only.");

			m_List.Clear();
		}
		void System.Collections.Generic.ICollection<ShareFileItem>.Clear() { this.Clear(); }
		void System.Collections.IList.Clear() { this.Clear(); }

		public bool IsFixedSize { get { return m_List.IsFixedSize; } }
		/// <summary>
		/// Reports only this wrapper's flag, not whether the backing list itself accepts changes.
		/// </summary>
		public bool IsReadOnly { get { return this.readOnly; } }
		bool System.Collections.IList.IsReadOnly { get { return IsReadOnly; } }
		bool System.Collections.Generic.ICollection<ShareFileItem>.IsReadOnly { get { return IsReadOnly; } }

		public void RemoveAt(int index) {
			if (this.readOnly)
				throw new NotSupportedException("Operation prohibited: list is read-only.");

			m_List.RemoveAt(index);
		}
		void System.Collections.Generic.IList<ShareFileItem>.RemoveAt(int index) { this.RemoveAt(index); }
		void System.Collections.IList.RemoveAt(int index) { this.RemoveAt(index); }

		public ShareFileItem this[int index] {
			get { return (ShareFileItem)WrapHelper(m_List[index]); }
			set {
				if (this.readOnly)
					throw new NotSupportedException("Operation prohibited: list is read-only.");

				m_List[index] = UnwrapHelper(value);
			}
		}

		//
		// IEnumerable
		//

        System.Collections.IEnumerator IEnumerable.GetEnumerator() {
            return new App.Crypto.WrappingEnumerator(m_List.GetEnumerator(), new App.Crypto.ObjectWrapper(ShareFileItemList.Wrap));
		}

		//
		// ICloneable
		//

		public object Clone() {
            // Builds a fresh ObjectList from clones of each element, so later edits to the copy do
            // not reach this list's backing list; the read-only flag carries over.
            SharedCore.ObjectList newList = new SharedCore.ObjectList();
			for (int i = 0; i < this.Count; i++)
				newList.Add(UnwrapHelper(this[i].Clone()));

			return new ShareFileItemList(newList, this.readOnly);
		}
	}

	public class ShareFileItemEnumerator : IEnumerator<ShareFileItem> {
        private IEnumerator m_Enumerator;
        private App.Crypto.ObjectWrapper Wrap;

		internal ShareFileItemEnumerator(IEnumerator enumerator, App.Crypto.ObjectWrapper wrap) {
			m_Enumerator = enumerator;
			this.Wrap = wrap;
		}

		protected Object WrapHelper(Object o) {
			if (o == null) return null;
			return Wrap(o);
		}

		public ShareFileItem Current { get { return (ShareFileItem)WrapHelper(m_Enumerator.Current); } }
		Object IEnumerator.Current { get { return WrapHelper(m_Enumerator.Current); } }

		public bool MoveNext() { return m_Enumerator.MoveNext(); }
		public void Reset() { m_Enumerator.Reset(); }
        /// <summary>
        /// Drops the inner enumerator, so any MoveNext, Reset or Current after Dispose dereferences
        /// null; the enumerator cannot be reused.
        /// </summary>
        public void Dispose() { m_Enumerator = null; }
	}
}
