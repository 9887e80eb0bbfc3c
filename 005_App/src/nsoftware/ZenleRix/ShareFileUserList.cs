/*
 * Gives callers a typed list of ShareFileUser over an untyped backing IList that stores users in
 * their unwrapped form. Writes and lookups convert an incoming ShareFileUser through UnwrapHelper,
 * while the indexers, both CopyTo overloads and the enumerators rebuild ShareFileUser objects from
 * stored values through WrapHelper or the static Wrap method. Null is never converted. A readOnly
 * flag chosen at construction makes every mutating member throw NotSupportedException, and
 * ShareFileUserEnumerator performs the conversion during enumeration.
 */
namespace nsoftware.ZenleRix {
    using System;
	using System.Collections;
	using System.Collections.Generic;

	/// <summary>
	/// <p>Represents a list of users.</p>
	/// </summary>
	public sealed class ShareFileUserList: System.ICloneable, System.Collections.Generic.IList<ShareFileUser>, System.Collections.IList {
		/// <summary>
		/// Shared with the code that built this wrapper, since the constructor stores the reference
		/// rather than a copy.
		/// </summary>
		private IList m_List;
		/// <summary>
		/// Checked at the start of each mutating member; lookups and reads ignore it.
		/// </summary>
		private bool readOnly;

		internal ShareFileUserList(IList list, bool readOnly) {
			m_List = list;
			this.readOnly = readOnly;
		}

		public void Add(ShareFileUser value) {
			if (this.readOnly)
				throw new NotSupportedException("Operation prohibited: list is read-only.");

			m_List.Add(UnwrapHelper(value));
		}

        /// <summary>
        /// Compares unwrapped values, so equality is whatever the backing list uses for its stored
        /// values.
        /// </summary>
        public bool Contains(ShareFileUser value) {
			return m_List.Contains(UnwrapHelper(value));
		}

		public int IndexOf(ShareFileUser value) {
			return m_List.IndexOf(UnwrapHelper(value));
		}

		public void Insert(int index, ShareFileUser value) {
			if (this.readOnly)
				throw new NotSupportedException("Operation prohibited: list is read-only.");

			m_List.Insert(index, UnwrapHelper(value));
		}

		public bool Remove(ShareFileUser value) {
			if (this.readOnly)
				throw new NotSupportedException("Operation prohibited: list is read-only.");

			// The presence check before removing is what lets this overload return true or false.
			bool ret = m_List.Contains(UnwrapHelper(value));
			m_List.Remove(UnwrapHelper(value));
			return ret;
		}

		public void CopyTo(ShareFileUser[] array, int index) {
			IEnumerator enumerator = GetEnumerator();
			while (enumerator.MoveNext()) {
				// When the array fills, copying ends quietly: three users into a length-2 array at
				// index 0 fill slots 0 and 1 and skip the third.
				if (index >= array.Length) { return; }
				array.SetValue(WrapHelper(enumerator.Current), index++);
			}
		}

		public IEnumerator<ShareFileUser> GetEnumerator() {
            // The typed enumerator receives the static Wrap method, so stored values become
            // ShareFileUser only as they are read.
            return new ShareFileUserEnumerator(m_List.GetEnumerator(), new App.Crypto.ObjectWrapper(ShareFileUserList.Wrap));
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
		/// Non-generic indexer: the getter wraps, the setter unwraps after the read-only check, and
		/// index checks are left to the backing list.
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
			// Uses the backing enumerator directly and wraps each element itself, stopping early
			// in the same way as the typed overload.
			IEnumerator enumerator = m_List.GetEnumerator();
			while (enumerator.MoveNext()) {
				if (index >= array.Length) { return; }
				array.SetValue(WrapHelper(enumerator.Current), index++);
			}
		}


		
		/// <summary>
		/// Values already of the public type pass through; any other value is cast to RawShareUser,
		/// which throws InvalidCastException for an unexpected type.
		/// </summary>
		private static Object Wrap(Object o) {
			if (o is ShareFileUser) {
				return o;
			} else {
				// A new ShareFileUser is created on every read, so reading one index twice gives
				// two distinct objects.
				return new ShareFileUser((App.Crypto.RawShareUser)o);
			}
		}
		
		private static Object Unwrap(Object o) {
			if (o is App.Crypto.RawShareUser) {
				return o;
			} else {
				// Anything that is not a RawShareUser must be a ShareFileUser, and its Unwrap
				// result is what the backing list holds.
				return ((ShareFileUser)o).Unwrap();
			}
		}

		/// <summary>
		/// Null-safe front to Wrap, so null elements read back as null.
		/// </summary>
		private Object WrapHelper(Object o) {
			if (o == null) return null;
			return ShareFileUserList.Wrap(o);
		}
		
		private Object UnwrapHelper(Object o) {
			if (o == null) return null;
			return ShareFileUserList.Unwrap(o);
		}

        //
        // ICollection
        //

        public int Count { get { return m_List.Count; } }
        int System.Collections.Generic.ICollection<ShareFileUser>.Count { get { return Count; } }
        int System.Collections.ICollection.Count { get { return Count; } }
		/// <summary>
		/// Taken from the backing list, so locking SyncRoot guards the real storage.
		/// </summary>
		public bool IsSynchronized { get { return m_List.IsSynchronized; } }
		public Object SyncRoot { get { return m_List.SyncRoot; } }

		public void AddRange(ShareFileUserList coll) {
			foreach (ShareFileUser o in coll) {
				// Stores clones of coll's users rather than the users themselves; the read-only
				// check is on this list.
				Add((ShareFileUser)o.Clone());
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
		void System.Collections.Generic.ICollection<ShareFileUser>.Clear() { this.Clear(); }
		void System.Collections.IList.Clear() { this.Clear(); }

		public bool IsFixedSize { get { return m_List.IsFixedSize; } }
		/// <summary>
		/// Reflects only the flag given to the constructor, not the backing list's own IsReadOnly.
		/// </summary>
		public bool IsReadOnly { get { return this.readOnly; } }
		bool System.Collections.Generic.ICollection<ShareFileUser>.IsReadOnly { get { return IsReadOnly; } }
		bool System.Collections.IList.IsReadOnly { get { return IsReadOnly; } }

		public void RemoveAt(int index) {
			if (this.readOnly)
				throw new NotSupportedException("Operation prohibited: list is read-only.");

			m_List.RemoveAt(index);
		}
		void System.Collections.Generic.IList<ShareFileUser>.RemoveAt(int index) { this.RemoveAt(index); }
		void System.Collections.IList.RemoveAt(int index) { this.RemoveAt(index); }

		public ShareFileUser this[int index] {
			// A null stored value comes back as null; anything else is wrapped and then cast to
			// ShareFileUser.
			get { return (ShareFileUser)WrapHelper(m_List[index]); }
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
            return new App.Crypto.WrappingEnumerator(m_List.GetEnumerator(), new App.Crypto.ObjectWrapper(ShareFileUserList.Wrap));
		}

		//
		// ICloneable
		//

		public object Clone() {
            // Builds an independent backing ObjectList from cloned, unwrapped users, and the copy
            // inherits the read-only flag.
            SharedCore.ObjectList newList = new SharedCore.ObjectList();
			for (int i = 0; i < this.Count; i++)
				newList.Add(UnwrapHelper(this[i].Clone()));

			return new ShareFileUserList(newList, this.readOnly);
		}
	}

	public class ShareFileUserEnumerator : IEnumerator<ShareFileUser> {
        private IEnumerator m_Enumerator;
        private App.Crypto.ObjectWrapper Wrap;

		internal ShareFileUserEnumerator(IEnumerator enumerator, App.Crypto.ObjectWrapper wrap) {
			m_Enumerator = enumerator;
			this.Wrap = wrap;
		}

		protected Object WrapHelper(Object o) {
			if (o == null) return null;
			// Delegates to the conversion passed in by the owning list, here its static Wrap
			// method.
			return Wrap(o);
		}

		public ShareFileUser Current { get { return (ShareFileUser)WrapHelper(m_Enumerator.Current); } }
		Object IEnumerator.Current { get { return WrapHelper(m_Enumerator.Current); } }

		public bool MoveNext() { return m_Enumerator.MoveNext(); }
		public void Reset() { m_Enumerator.Reset(); }
        /// <summary>
        /// Clearing the inner enumerator makes any later MoveNext, Reset or Current fail on null.
        /// </summary>
        public void Dispose() { m_Enumerator = null; }
	}
}
