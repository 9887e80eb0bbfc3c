/*
 * Wraps an untyped backing IList so callers see a typed list of ShareFilePermission while the list
 * itself stores the converted form. Incoming permissions pass through UnwrapHelper on every write
 * and on every lookup, and stored values are rebuilt as ShareFilePermission objects through
 * WrapHelper or the static Wrap method whenever they are read. Null is never converted in either
 * direction. The readOnly flag given to the internal constructor blocks Add, Insert, Remove,
 * RemoveAt, Clear, AddRange and both indexer setters, and ShareFilePermissionEnumerator performs
 * the read-side conversion during enumeration.
 */
namespace nsoftware.ZenleRix {
    using System;
	using System.Collections;
	using System.Collections.Generic;

	/// <summary>
	/// <p>Represents a list of permissions.</p>
	/// </summary>
	public sealed class ShareFilePermissionList: System.ICloneable, System.Collections.Generic.IList<ShareFilePermission>, System.Collections.IList {
		/// <summary>
		/// Kept by reference rather than copied, so whoever built this list and this wrapper see
		/// the same elements.
		/// </summary>
		private IList m_List;
		private bool readOnly;

		/// <summary>
		/// Internal, so only code in this assembly decides which backing list is wrapped and
		/// whether it may change.
		/// </summary>
		internal ShareFilePermissionList(IList list, bool readOnly) {
			m_List = list;
			this.readOnly = readOnly;
		}

		public void Add(ShareFilePermission value) {
			if (this.readOnly)
				throw new NotSupportedException("Operation prohibited: list is read-only.");

			m_List.Add(UnwrapHelper(value));
		}

        public bool Contains(ShareFilePermission value) {
			// Contains and IndexOf do not check the flag, so they work on read-only lists too.
			return m_List.Contains(UnwrapHelper(value));
		}

		public int IndexOf(ShareFilePermission value) {
			return m_List.IndexOf(UnwrapHelper(value));
		}

		public void Insert(int index, ShareFilePermission value) {
			if (this.readOnly)
				throw new NotSupportedException("Operation prohibited: list is read-only.");

			m_List.Insert(index, UnwrapHelper(value));
		}

		/// <summary>
		/// Returns whether the unwrapped value was present just before removal, since IList.Remove
		/// gives no result of its own.
		/// </summary>
		public bool Remove(ShareFilePermission value) {
			if (this.readOnly)
				throw new NotSupportedException("Operation prohibited: list is read-only.");

			bool ret = m_List.Contains(UnwrapHelper(value));
			m_List.Remove(UnwrapHelper(value));
			return ret;
		}

		public void CopyTo(ShareFilePermission[] array, int index) {
			IEnumerator enumerator = GetEnumerator();
			while (enumerator.MoveNext()) {
				// If the array runs out of room the loop just returns: four permissions into a
				// length-3 array from index 2 write only the first one, into slot 2.
				if (index >= array.Length) { return; }
				array.SetValue(WrapHelper(enumerator.Current), index++);
			}
		}

		public IEnumerator<ShareFilePermission> GetEnumerator() {
            // Enumeration converts lazily: the enumerator receives the raw backing enumerator plus
            // the static Wrap method.
            return new ShareFilePermissionEnumerator(m_List.GetEnumerator(), new App.Crypto.ObjectWrapper(ShareFilePermissionList.Wrap));
		}

		public int Add(object value) {
			if (this.readOnly)
				throw new NotSupportedException("Operation prohibited: list is read-only.");

			// Returns the position reported by the backing list's Add.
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
		/// Explicit non-generic indexer with the same wrap-on-get and unwrap-on-set behaviour as
		/// the typed indexer.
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

		public void CopyTo(Array array, int index) {
			// Enumerates the backing list directly and wraps each value itself, with the same
			// silent stop when the array is full.
			IEnumerator enumerator = m_List.GetEnumerator();
			while (enumerator.MoveNext()) {
				if (index >= array.Length) { return; }
				array.SetValue(WrapHelper(enumerator.Current), index++);
			}
		}


		
		/// <summary>
		/// Values already of the public type pass through; everything else is cast to
		/// NativePermissionOptions, and a stored value of another type throws InvalidCastException.
		/// </summary>
		private static Object Wrap(Object o) {
			if (o is ShareFilePermission) {
				return o;
			} else {
				// Each read creates a fresh ShareFilePermission, so repeated reads of one slot are
				// separate instances.
				return new ShareFilePermission((App.Crypto.NativePermissionOptions)o);
			}
		}
		
		/// <summary>
		/// NativePermissionOptions values are kept as they are; otherwise the value must be a
		/// ShareFilePermission and its Unwrap result is stored.
		/// </summary>
		private static Object Unwrap(Object o) {
			if (o is App.Crypto.NativePermissionOptions) {
				return o;
			} else {
				return ((ShareFilePermission)o).Unwrap();
			}
		}

		private Object WrapHelper(Object o) {
			if (o == null) return null;
			return ShareFilePermissionList.Wrap(o);
		}
		
		/// <summary>
		/// Guards Unwrap against null so a null element can be stored or looked up without a cast.
		/// </summary>
		private Object UnwrapHelper(Object o) {
			if (o == null) return null;
			return ShareFilePermissionList.Unwrap(o);
		}

        //
        // ICollection
        //

        public int Count { get { return m_List.Count; } }
        int System.Collections.Generic.ICollection<ShareFilePermission>.Count { get { return Count; } }
        int System.Collections.ICollection.Count { get { return Count; } }
		/// <summary>
		/// Both properties reflect the backing list, so callers synchronize on the real storage.
		/// </summary>
		public bool IsSynchronized { get { return m_List.IsSynchronized; } }
		public Object SyncRoot { get { return m_List.SyncRoot; } }

		public void AddRange(ShareFilePermissionList coll) {
			foreach (ShareFilePermission o in coll) {
				// Adds a clone of each permission from coll rather than the object itself, and
				// fails at the first Add if this list is read-only.
				Add((ShareFilePermission)o.Clone());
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
		void System.Collections.Generic.ICollection<ShareFilePermission>.Clear() { this.Clear(); }
		void System.Collections.IList.Clear() { this.Clear(); }

		public bool IsFixedSize { get { return m_List.IsFixedSize; } }
		/// <summary>
		/// Only this wrapper's flag is reported; a backing list that refuses changes on its own is
		/// not reflected here.
		/// </summary>
		public bool IsReadOnly { get { return this.readOnly; } }
		bool System.Collections.Generic.ICollection<ShareFilePermission>.IsReadOnly { get { return IsReadOnly; } }
		bool System.Collections.IList.IsReadOnly { get { return IsReadOnly; } }

		public void RemoveAt(int index) {
			if (this.readOnly)
				throw new NotSupportedException("Operation prohibited: list is read-only.");

			m_List.RemoveAt(index);
		}
		void System.Collections.Generic.IList<ShareFilePermission>.RemoveAt(int index) { this.RemoveAt(index); }
		void System.Collections.IList.RemoveAt(int index) { this.RemoveAt(index); }

		public ShareFilePermission this[int index] {
			// Casts the wrapped value back to the typed element; a null slot returns null.
			get { return (ShareFilePermission)WrapHelper(m_List[index]); }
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
            return new App.Crypto.WrappingEnumerator(m_List.GetEnumerator(), new App.Crypto.ObjectWrapper(ShareFilePermissionList.Wrap));
		}

		//
		// ICloneable
		//

		public object Clone() {
            // The copy gets its own ObjectList filled with cloned, unwrapped elements and keeps
            // the original's read-only setting.
            SharedCore.ObjectList newList = new SharedCore.ObjectList();
			for (int i = 0; i < this.Count; i++)
				newList.Add(UnwrapHelper(this[i].Clone()));

			return new ShareFilePermissionList(newList, this.readOnly);
		}
	}

	public class ShareFilePermissionEnumerator : IEnumerator<ShareFilePermission> {
        private IEnumerator m_Enumerator;
        private App.Crypto.ObjectWrapper Wrap;

		internal ShareFilePermissionEnumerator(IEnumerator enumerator, App.Crypto.ObjectWrapper wrap) {
			m_Enumerator = enumerator;
			this.Wrap = wrap;
		}

		protected Object WrapHelper(Object o) {
			if (o == null) return null;
			// Applies whatever conversion the owning list supplied, which for this list is its
			// static Wrap.
			return Wrap(o);
		}

		public ShareFilePermission Current { get { return (ShareFilePermission)WrapHelper(m_Enumerator.Current); } }
		Object IEnumerator.Current { get { return WrapHelper(m_Enumerator.Current); } }

		public bool MoveNext() { return m_Enumerator.MoveNext(); }
		public void Reset() { m_Enumerator.Reset(); }
        /// <summary>
        /// After Dispose the inner enumerator is gone, and further MoveNext, Reset or Current calls
        /// fail on null.
        /// </summary>
        public void Dispose() { m_Enumerator = null; }
	}
}
