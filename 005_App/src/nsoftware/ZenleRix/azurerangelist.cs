/*
 * Wraps an IList of NativeRange items so callers work with AzureRange objects. Writes hand
 * unwrapped values to the inner list, and reads rebuild wrappers through Wrap, either directly or
 * through AzureRangeEnumerator as a loop advances. Mutating members check the read-only flag first
 * and throw NotSupportedException when it is set. Clone and AddRange copy ranges through
 * AzureRange.Clone rather than reusing the source's objects.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using App.Crypto;
using SharedCore;

namespace nsoftware.ZenleRix {
    public sealed class AzureRangeList : ICloneable, IList<AzureRange>, IList {
		
    /// <summary>
    /// Inner storage of unwrapped ranges, taken as passed to the internal constructor; the wrapper
    /// never copies it.
    /// </summary>
    private IList m_List;
        private bool readOnly;

        internal AzureRangeList(IList list, bool readOnly) {
            this.m_List = list;
            this.readOnly = readOnly;
        }

        public void Add(AzureRange value) {
            if (readOnly) {
                throw new NotSupportedException("Operation prohibited: list is read-only.");
            }
            m_List.Add(UnwrapHelper(value));
        }

        public bool Contains(AzureRange value) {
            return m_List.Contains(UnwrapHelper(value));
        }

        public int IndexOf(AzureRange value) {
            return m_List.IndexOf(UnwrapHelper(value));
        }

        public void Insert(int index, AzureRange value) {
            if (readOnly) {
                throw new NotSupportedException("Operation prohibited: list is read-only.");
            }            
            m_List.Insert(index, UnwrapHelper(value));
        }

        public bool Remove(AzureRange value) {
            if (readOnly) {
                throw new NotSupportedException("Operation prohibited: list is read-only.");
            }
            // Measured before removing because IList.Remove gives no result; for a value not in
            // the list nothing changes and false is returned.
            bool c = m_List.Contains(UnwrapHelper(value));
            m_List.Remove(UnwrapHelper(value));
            return c;
        }

        public void CopyTo(AzureRange[] array, int index) {
            IEnumerator e = GetEnumerator();
            // Copies until either the items or the array run out: starting at index 3 in a
            // four-slot array, only one range is copied.
            while (e.MoveNext() && index < array.Length) {
                array.SetValue(WrapHelper(e.Current), index++);
            }
        }

        public IEnumerator<AzureRange> GetEnumerator() {
            // Hands Wrap to the enumerator so each range is converted only when Current is read.
            return new AzureRangeEnumerator(((IEnumerable)m_List).GetEnumerator(), new ObjectWrapper(Wrap));     
        }

        public int Add(object value) {
            if (readOnly) {
                throw new NotSupportedException("Operation prohibited: list is read-only.");
            }
            // Unwrap casts anything that is not a NativeRange to AzureRange, so other types throw
            // InvalidCastException here.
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
                // The setter stores the unwrapped value, so the getter later hands back a wrapper
                // built from it.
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
        /// Lets an already wrapped AzureRange through untouched; any other stored item must be a
        /// NativeRange and is wrapped in a new AzureRange.
        /// </summary>
        private static object Wrap(object o) {
            if (o is AzureRange) {
                return o;
            }
            return new AzureRange((NativeRange)o);         
        }

        private static object Unwrap(object o) {
            if (o is NativeRange) {
                return o;
            }
            return ((AzureRange)o).Unwrap();
        }

        /// <summary>
        /// Keeps null as null, so a null entry reads back as a null AzureRange.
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

        public void AddRange(AzureRangeList coll) {
            // Clones every range before adding; the first Add throws when this list is read-only.
            foreach (AzureRange o in coll) {
                this.Add((AzureRange)o.Clone());
            }
        }

        public void Clear() {
            if (readOnly) {
                throw new NotSupportedException("Operation prohibited: list is read-only.");
            }
            m_List.Clear();
        }

        /// <summary>
        /// Comes from the inner list, unlike IsReadOnly, which reports the wrapper's own flag.
        /// </summary>
        public bool IsFixedSize { get { return m_List.IsFixedSize; } }

        public bool IsReadOnly { get { return readOnly; } }

        public void RemoveAt(int index) {
            if (readOnly) {
                throw new NotSupportedException("Operation prohibited: list is read-only.");
            }
            // No unwrap is needed because removal is by position; out-of-range indexes are left to
            // the inner list.
            m_List.RemoveAt(index);         
        }

        public AzureRange this[int index] {
            get {
                return (AzureRange)WrapHelper(m_List[index]);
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
            // Each range is cloned and stored unwrapped in a new ObjectList, and the new list
            // keeps this list's read-only setting.
            ObjectList fieldOutCopy = new ObjectList();
            for (int ii = 0; ii < Count; ii++) {
                fieldOutCopy.Add(UnwrapHelper(((AzureRange)(this[ii])).Clone()));
            }
            return new AzureRangeList(fieldOutCopy, readOnly);
        }
    }
    
    
    /// <summary>
    /// Generic enumerator that defers conversion by running the given wrap delegate on each Current
    /// read.
    /// </summary>
    public class AzureRangeEnumerator : IEnumerator<AzureRange> {
        private IEnumerator m_Enumerator;
        private ObjectWrapper Wrap;

        internal AzureRangeEnumerator(IEnumerator enumerator, ObjectWrapper wrap) {
            this.m_Enumerator = enumerator;
            this.Wrap = wrap;      
        }

        protected object WrapHelper(object o) {
            if (o != null) {
                return Wrap(o);
            }
            return null;
        }

        public AzureRange Current { get { return (AzureRange)WrapHelper(m_Enumerator.Current);}}

        object IEnumerator.Current { get { return WrapHelper(m_Enumerator.Current); } }

        public bool MoveNext() {
            return m_Enumerator.MoveNext();
        }

        public void Reset() {
            m_Enumerator.Reset();
        }

        public void Dispose() {
            // Clears the reference only, after which any MoveNext, Reset or Current call throws
            // NullReferenceException.
            m_Enumerator = null;
        }        
    }
}
