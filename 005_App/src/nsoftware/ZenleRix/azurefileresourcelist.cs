/*
 * Exposes a list of NativeFileResource items as AzureFileResource objects, converting in both
 * directions. Every write unwraps its argument before storing it in the inner IList, and every
 * read, indexed get or enumeration wraps the stored item on the way out. Mutators throw
 * NotSupportedException when the list was built read-only, while reads stay open. Clone and
 * AddRange copy elements through their own Clone rather than sharing the source's objects.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using App.Crypto;
using SharedCore;

namespace nsoftware.ZenleRix {
    public sealed class AzureFileResourceList : ICloneable, IList<AzureFileResource>, IList {
		
    /// <summary>
    /// Held by reference from the internal constructor, so edits through this wrapper and through
    /// whoever supplied the list land on the same items.
    /// </summary>
    private IList m_List;
        /// <summary>
        /// Enforced only by this class's mutators; the inner list is not made read-only, and
        /// IsReadOnly reports this flag rather than the inner list's.
        /// </summary>
        private bool readOnly;

        internal AzureFileResourceList(IList list, bool readOnly) {
            this.m_List = list;
            this.readOnly = readOnly;
        }

        public void Add(AzureFileResource value) {
            if (readOnly) {
                throw new NotSupportedException("Operation prohibited: list is read-only.");
            }
            // Stores the unwrapped form, so reading the slot back normally builds a new wrapper
            // rather than returning this AzureFileResource object.
            m_List.Add(UnwrapHelper(value));
        }

        public bool Contains(AzureFileResource value) {
            // Unwrapping first lets the inner list's equality test compare native items with
            // native items; a null argument stays null.
            return m_List.Contains(UnwrapHelper(value));
        }

        public int IndexOf(AzureFileResource value) {
            return m_List.IndexOf(UnwrapHelper(value));
        }

        public void Insert(int index, AzureFileResource value) {
            if (readOnly) {
                throw new NotSupportedException("Operation prohibited: list is read-only.");
            }            
            m_List.Insert(index, UnwrapHelper(value));
        }

        public bool Remove(AzureFileResource value) {
            if (readOnly) {
                throw new NotSupportedException("Operation prohibited: list is read-only.");
            }
            // Presence is tested first because IList.Remove returns nothing; removing an item that
            // was never added leaves the list unchanged and returns false.
            bool c = m_List.Contains(UnwrapHelper(value));
            m_List.Remove(UnwrapHelper(value));
            return c;
        }

        public void CopyTo(AzureFileResource[] array, int index) {
            IEnumerator e = GetEnumerator();
            // Stops silently at the array end: with index 0, a two-slot array and three items,
            // only the first two are copied.
            while (e.MoveNext() && index < array.Length) {
                array.SetValue(WrapHelper(e.Current), index++);
            }
        }

        public IEnumerator<AzureFileResource> GetEnumerator() {
            return new AzureFileResourceEnumerator(((IEnumerable)m_List).GetEnumerator(), new ObjectWrapper(Wrap));     
        }

        /// <summary>
        /// A value of any type other than the two handled ones fails the cast in Unwrap with
        /// InvalidCastException.
        /// </summary>
        public int Add(object value) {
            if (readOnly) {
                throw new NotSupportedException("Operation prohibited: list is read-only.");
            }
            return m_List.Add(UnwrapHelper(value));
        }

        public bool Contains(object value) {
            return m_List.Contains(UnwrapHelper(value));
        }

        public int IndexOf(object value) {
            return m_List.IndexOf(UnwrapHelper(value));
        }

        public void Insert(int index, object value) {
            if (readOnly) {
                throw new NotSupportedException("Operation prohibited: list is read-only.");
            }
            m_List.Insert(index, UnwrapHelper(value));
        }

        object IList.this[int index] {
            get {
                return WrapHelper(m_List[index]);
            }
            set {
                if (readOnly) {
                    throw new NotSupportedException("Operation prohibited: list is read-only.");
                }
                m_List[index] = UnwrapHelper(value);
            }
        }

        public void Remove(object value) {
            if (readOnly) {
                throw new NotSupportedException("Operation prohibited: list is read-only.");
            }
            m_List.Remove(UnwrapHelper(value));
        }

        public void CopyTo(Array array, int index) {
            IEnumerator e = m_List.GetEnumerator();
            while (e.MoveNext() && index < array.Length) {
                array.SetValue(WrapHelper(e.Current), index++);
            }
        }

        /// <summary>
        /// An item already stored as AzureFileResource comes back as is; anything else is cast to
        /// NativeFileResource and gets a new wrapper on each call.
        /// </summary>
        private static object Wrap(object o) {
            if (o is AzureFileResource) {
                return o;
            }
            return new AzureFileResource((NativeFileResource)o);         
        }

        private static object Unwrap(object o) {
            if (o is NativeFileResource) {
                return o;
            }
            return ((AzureFileResource)o).Unwrap();
        }

        /// <summary>
        /// Null skips conversion, so null entries survive reads and writes unchanged.
        /// </summary>
        private object WrapHelper(object o) {
            if (o != null) {
                return Wrap(o);
            }
            return null;
        }

        private object UnwrapHelper(object o) {
            if (o != null) {
                return Unwrap(o);
            }
            return null;         
        }

        public int Count { get { return m_List.Count; } }

        public bool IsSynchronized { get { return m_List.IsSynchronized; } }

        public object SyncRoot { get { return m_List.SyncRoot; } }

        /// <summary>
        /// Each element is cloned before adding, so the target receives copies rather than the
        /// source's objects; on a read-only list the first Add throws.
        /// </summary>
        public void AddRange(AzureFileResourceList coll) {
            foreach (AzureFileResource o in coll) {
                this.Add((AzureFileResource)o.Clone());
            }
        }

        public void Clear() {
            if (readOnly) {
                throw new NotSupportedException("Operation prohibited: list is read-only.");
            }
            m_List.Clear();
        }

        public bool IsFixedSize { get { return m_List.IsFixedSize; } }

        public bool IsReadOnly { get { return readOnly; } }

        public void RemoveAt(int index) {
            if (readOnly) {
                throw new NotSupportedException("Operation prohibited: list is read-only.");
            }
            m_List.RemoveAt(index);         
        }

        public AzureFileResource this[int index] {
            get {
                return (AzureFileResource)WrapHelper(m_List[index]);
            }
            set {
                if (readOnly) {
                    throw new NotSupportedException("Operation prohibited: list is read-only.");
                }
                m_List[index] = UnwrapHelper(value);
            }
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() {
            return new WrappingEnumerator(((IEnumerable)m_List).GetEnumerator(), new ObjectWrapper(Wrap));     
        }

        /// <summary>
        /// Clones every item, stores the unwrapped clones in a fresh ObjectList and keeps the
        /// read-only flag, so a read-only list clones to a read-only list.
        /// </summary>
        public Object Clone() {
            ObjectList fieldOutCopy = new ObjectList();
            for (int ii = 0; ii < Count; ii++) {
                fieldOutCopy.Add(UnwrapHelper(((AzureFileResource)(this[ii])).Clone()));
            }
            return new AzureFileResourceList(fieldOutCopy, readOnly);
        }
    }
    
    
    /// <summary>
    /// Adapts a nongeneric enumerator of stored items by passing each Current through the supplied
    /// wrap delegate.
    /// </summary>
    public class AzureFileResourceEnumerator : IEnumerator<AzureFileResource> {
        private IEnumerator m_Enumerator;
        private ObjectWrapper Wrap;

        internal AzureFileResourceEnumerator(IEnumerator enumerator, ObjectWrapper wrap) {
            this.m_Enumerator = enumerator;
            this.Wrap = wrap;      
        }

        protected object WrapHelper(object o) {
            if (o != null) {
                return Wrap(o);
            }
            return null;
        }

        public AzureFileResource Current { get { return (AzureFileResource)WrapHelper(m_Enumerator.Current);}}

        object IEnumerator.Current { get { return WrapHelper(m_Enumerator.Current); } }

        public bool MoveNext() {
            return m_Enumerator.MoveNext();
        }

        public void Reset() {
            m_Enumerator.Reset();
        }

        /// <summary>
        /// Only drops the inner enumerator; later MoveNext, Reset or Current calls fail with
        /// NullReferenceException.
        /// </summary>
        public void Dispose() {
            m_Enumerator = null;
        }        
    }
}
