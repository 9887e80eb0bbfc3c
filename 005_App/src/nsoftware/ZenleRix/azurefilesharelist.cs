/*
 * Presents a list of NativeFileShare items as AzureFileShare objects while the inner IList keeps
 * the native form. Values going in pass through UnwrapHelper and values coming out pass through
 * WrapHelper, with AzureFileShareEnumerator doing the same lazily during foreach. A read-only flag
 * fixed at construction blocks every add, insert, set, remove and clear with
 * NotSupportedException, but leaves lookups available. Clone builds a list of cloned shares with
 * the same flag.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using App.Crypto;
using SharedCore;

namespace nsoftware.ZenleRix {
    public sealed class AzureFileShareList : ICloneable, IList<AzureFileShare>, IList {
		
    /// <summary>
    /// Stores unwrapped items; it is the caller's list, not a copy, so outside changes show
    /// through.
    /// </summary>
    private IList m_List;
        private bool readOnly;

        internal AzureFileShareList(IList list, bool readOnly) {
            this.m_List = list;
            this.readOnly = readOnly;
        }

        public void Add(AzureFileShare value) {
            if (readOnly) {
                throw new NotSupportedException("Operation prohibited: list is read-only.");
            }
            m_List.Add(UnwrapHelper(value));
        }

        public bool Contains(AzureFileShare value) {
            // Searches by unwrapped value; null stays null and so finds a stored null entry.
            return m_List.Contains(UnwrapHelper(value));
        }

        public int IndexOf(AzureFileShare value) {
            return m_List.IndexOf(UnwrapHelper(value));
        }

        public void Insert(int index, AzureFileShare value) {
            if (readOnly) {
                throw new NotSupportedException("Operation prohibited: list is read-only.");
            }            
            m_List.Insert(index, UnwrapHelper(value));
        }

        public bool Remove(AzureFileShare value) {
            if (readOnly) {
                throw new NotSupportedException("Operation prohibited: list is read-only.");
            }
            // Returns whether the value was present, checked before removal since IList.Remove
            // reports nothing; a missing value leaves the list as it was.
            bool c = m_List.Contains(UnwrapHelper(value));
            m_List.Remove(UnwrapHelper(value));
            return c;
        }

        public void CopyTo(AzureFileShare[] array, int index) {
            // Goes through the typed enumerator, which already wraps items; the second WrapHelper
            // then returns each AzureFileShare unchanged because Wrap passes wrappers through.
            IEnumerator e = GetEnumerator();
            while (e.MoveNext() && index < array.Length) {
                array.SetValue(WrapHelper(e.Current), index++);
            }
        }

        public IEnumerator<AzureFileShare> GetEnumerator() {
            return new AzureFileShareEnumerator(((IEnumerable)m_List).GetEnumerator(), new ObjectWrapper(Wrap));     
        }

        public int Add(object value) {
            if (readOnly) {
                throw new NotSupportedException("Operation prohibited: list is read-only.");
            }
            // Forwards the inner list's returned index; a value of an unsupported type fails the
            // cast inside Unwrap.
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
            // Walks the inner list directly and wraps each item here; like the typed overload, it
            // stops without error when the array is full.
            IEnumerator e = m_List.GetEnumerator();
            while (e.MoveNext() && index < array.Length) {
                array.SetValue(WrapHelper(e.Current), index++);
            }
        }

        /// <summary>
        /// Stored AzureFileShare objects are returned as they are; any other non-null item is cast
        /// to NativeFileShare and wrapped anew on each call.
        /// </summary>
        private static object Wrap(object o) {
            if (o is AzureFileShare) {
                return o;
            }
            return new AzureFileShare((NativeFileShare)o);         
        }

        /// <summary>
        /// Counterpart of Wrap: native shares pass through, and wrappers are replaced by their
        /// Unwrap result before storage.
        /// </summary>
        private static object Unwrap(object o) {
            if (o is NativeFileShare) {
                return o;
            }
            return ((AzureFileShare)o).Unwrap();
        }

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

        public void AddRange(AzureFileShareList coll) {
            foreach (AzureFileShare o in coll) {
                // Adds a clone of each source share rather than the share itself; a read-only
                // target throws on the first element.
                this.Add((AzureFileShare)o.Clone());
            }
        }

        public void Clear() {
            if (readOnly) {
                throw new NotSupportedException("Operation prohibited: list is read-only.");
            }
            m_List.Clear();
        }

        public bool IsFixedSize { get { return m_List.IsFixedSize; } }

        /// <summary>
        /// Reports this wrapper's flag, not the inner list's IsReadOnly.
        /// </summary>
        public bool IsReadOnly { get { return readOnly; } }

        public void RemoveAt(int index) {
            if (readOnly) {
                throw new NotSupportedException("Operation prohibited: list is read-only.");
            }
            m_List.RemoveAt(index);         
        }

        public AzureFileShare this[int index] {
            get {
                // Each get wraps the stored item, so two reads of one index can return different
                // AzureFileShare objects.
                return (AzureFileShare)WrapHelper(m_List[index]);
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

        public Object Clone() {
            // Fills a fresh ObjectList with unwrapped clones of every share, so the new list does
            // not share the inner list with this one, and carries the read-only flag over.
            ObjectList fieldOutCopy = new ObjectList();
            for (int ii = 0; ii < Count; ii++) {
                fieldOutCopy.Add(UnwrapHelper(((AzureFileShare)(this[ii])).Clone()));
            }
            return new AzureFileShareList(fieldOutCopy, readOnly);
        }
    }
    
    
    public class AzureFileShareEnumerator : IEnumerator<AzureFileShare> {
        private IEnumerator m_Enumerator;
        private ObjectWrapper Wrap;

        internal AzureFileShareEnumerator(IEnumerator enumerator, ObjectWrapper wrap) {
            this.m_Enumerator = enumerator;
            this.Wrap = wrap;      
        }

        protected object WrapHelper(object o) {
            if (o != null) {
                return Wrap(o);
            }
            return null;
        }

        /// <summary>
        /// Wraps on every access rather than caching, so repeated reads may yield distinct objects.
        /// </summary>
        public AzureFileShare Current { get { return (AzureFileShare)WrapHelper(m_Enumerator.Current);}}

        object IEnumerator.Current { get { return WrapHelper(m_Enumerator.Current); } }

        public bool MoveNext() {
            return m_Enumerator.MoveNext();
        }

        public void Reset() {
            m_Enumerator.Reset();
        }

        /// <summary>
        /// Releases only the reference; calling MoveNext or Current afterwards throws
        /// NullReferenceException.
        /// </summary>
        public void Dispose() {
            m_Enumerator = null;
        }        
    }
}
