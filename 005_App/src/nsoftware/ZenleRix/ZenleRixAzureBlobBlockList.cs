/*
 * Presents an inner IList of NativeBlobBlock objects as a list of AzureBlobBlock wrappers. Values
 * pass through UnwrapHelper before they are stored and through WrapHelper when they are read, and
 * null is kept as null both ways. Every mutating member first checks the read-only flag fixed at
 * construction and throws NotSupportedException when it is set. Enumerators receive the Wrap
 * delegate, so items are wrapped only as they are visited.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using App.Crypto;

namespace nsoftware.ZenleRix {
  public sealed class AzureBlobBlockList : ICloneable, IList<AzureBlobBlock>, ICollection<AzureBlobBlock>, IEnumerable<AzureBlobBlock>, IEnumerable, IList, ICollection {
    /// <summary>
    /// Kept by reference rather than copied, so changes made here appear in the caller's list, and
    /// the caller's changes appear here.
    /// </summary>
    private IList m_List;
    /// <summary>
    /// Set only by the constructor; Clone passes it on to the copy.
    /// </summary>
    private bool readOnly;

    internal AzureBlobBlockList(IList list, bool readOnly) {
      m_List = list;
      this.readOnly = readOnly;
    }

    public void Add(AzureBlobBlock value) {
      if (readOnly)
        throw new NotSupportedException("Operation prohibited: list is read-only.");
      m_List.Add(UnwrapHelper(value));
    }

    public bool Contains(AzureBlobBlock value) {
      return m_List.Contains(UnwrapHelper(value));
    }

    public int IndexOf(AzureBlobBlock value) {
      return m_List.IndexOf(UnwrapHelper(value));
    }

    public void Insert(int index, AzureBlobBlock value) {
      if (readOnly)
        throw new NotSupportedException("Operation prohibited: list is read-only.");
      m_List.Insert(index, UnwrapHelper(value));
    }

    public bool Remove(AzureBlobBlock value) {
      if (readOnly)
        throw new NotSupportedException("Operation prohibited: list is read-only.");
      // IList.Remove returns nothing, so Contains runs first to produce the result; an absent
      // block leaves the list unchanged and yields false.
      bool ret = m_List.Contains(UnwrapHelper(value));
      m_List.Remove(UnwrapHelper(value));
      return ret;
    }

    /// <summary>
    /// Copies only while index is below array.Length and stops without error once the array is
    /// full. For example, a 5-item list copied into a 3-slot array at index 1 fills slots 1 and 2
    /// only. e.Current is already a wrapper here, and Wrap passes wrappers through unchanged.
    /// </summary>
    public void CopyTo(AzureBlobBlock[] array, int index) {
      IEnumerator e = GetEnumerator();
      while (e.MoveNext() && index < array.Length)
        array.SetValue(WrapHelper(e.Current), index++);
    }

    public IEnumerator<AzureBlobBlock> GetEnumerator() {
      return new AzureBlobBlockEnumerator(m_List.GetEnumerator(), new ObjectWrapper(Wrap));
    }

    /// <summary>
    /// Returns the position the inner list reports. A value that is neither NativeBlobBlock nor
    /// AzureBlobBlock throws InvalidCastException inside Unwrap.
    /// </summary>
    public int Add(object value) {
      if (readOnly)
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
      if (readOnly)
        throw new NotSupportedException("Operation prohibited: list is read-only.");
      m_List.Insert(index, UnwrapHelper(value));
    }

    object IList.this[int index] {
      get {
        return WrapHelper(m_List[index]);
      }
      set {
        if (readOnly)
          throw new NotSupportedException("Operation prohibited: list is read-only.");
        m_List[index] = UnwrapHelper(value);
      }
    }

    public void Remove(object value) {
      if (readOnly)
        throw new NotSupportedException("Operation prohibited: list is read-only.");
      m_List.Remove(UnwrapHelper(value));
    }

    public void CopyTo(Array array, int index) {
      IEnumerator e = m_List.GetEnumerator();
      while (e.MoveNext() && index < array.Length)
        array.SetValue(WrapHelper(e.Current), index++);
    }

    /// <summary>
    /// A stored item that is already a wrapper is returned as is. Any other item is cast to
    /// NativeBlobBlock, and a fresh wrapper is built on every call.
    /// </summary>
    private static object Wrap(object o) {
      if (o is AzureBlobBlock) return o;
      return new AzureBlobBlock((NativeBlobBlock) o);
    }

    private static object Unwrap(object o) {
      if (o is NativeBlobBlock) return o;
      return ((AzureBlobBlock) o).Unwrap();
    }

    private object WrapHelper(object o) {
      if (o != null) return Wrap(o);
      return null;
    }

    private object UnwrapHelper(object o) {
      if (o != null) return Unwrap(o);
      return null;
    }

    public int Count {
      get {
        return m_List.Count;
      }
    }

    int ICollection<AzureBlobBlock>.Count {
      get {
        return this.Count;
      }
    }

    int ICollection.Count {
      get {
        return this.Count;
      }
    }

    public bool IsSynchronized {
      get {
        return m_List.IsSynchronized;
      }
    }

    public object SyncRoot {
      get {
        return m_List.SyncRoot;
      }
    }

    /// <summary>
    /// Adds a clone of each item, not the item itself. A read-only target throws on the first item,
    /// but an empty coll returns without throwing.
    /// </summary>
    public void AddRange(AzureBlobBlockList coll) {
      foreach (AzureBlobBlock o in coll) {
        Add((AzureBlobBlock) o.Clone());
      }
    }

    public void Clear() {
      if (readOnly)
        throw new NotSupportedException("Operation prohibited: list is read-only.");
      m_List.Clear();
    }

    void ICollection<AzureBlobBlock>.Clear() {
      this.Clear();
    }

    void IList.Clear() {
      this.Clear();
    }

    public bool IsFixedSize {
      get {
        return m_List.IsFixedSize;
      }
    }

    /// <summary>
    /// Reflects the constructor flag only, not the inner list's own IsReadOnly.
    /// </summary>
    public bool IsReadOnly {
      get {
        return readOnly;
      }
    }

    bool ICollection<AzureBlobBlock>.IsReadOnly {
      get {
        return this.IsReadOnly;
      }
    }

    bool IList.IsReadOnly {
      get {
        return this.IsReadOnly;
      }
    }

    public void RemoveAt(int index) {
      if (readOnly)
        throw new NotSupportedException("Operation prohibited: list is read-only.");
      m_List.RemoveAt(index);
    }

    void IList<AzureBlobBlock>.RemoveAt(int index) {
      this.RemoveAt(index);
    }

    void IList.RemoveAt(int index) {
      this.RemoveAt(index);
    }

    public AzureBlobBlock this[int index] {
      get {
        return (AzureBlobBlock) WrapHelper(m_List[index]);
      }
      set {
        if (readOnly)
          throw new NotSupportedException("Operation prohibited: list is read-only.");
        m_List[index] = UnwrapHelper(value);
      }
    }

    IEnumerator IEnumerable.GetEnumerator() {
      return new WrappingEnumerator(m_List.GetEnumerator(), new ObjectWrapper(Wrap));
    }

    /// <summary>
    /// Fills a new ArrayList with the unwrapped clone of each item and keeps the read-only flag, so
    /// edits to the copy never reach this list's inner list.
    /// </summary>
    public object Clone() {
      ArrayList temp = new ArrayList();
      for (int i = 0; i < Count; i++)
        temp.Add(UnwrapHelper(this[i].Clone()));
      return new AzureBlobBlockList(temp, readOnly);
    }
  }

  /// <summary>
  /// MoveNext and Reset go straight to the inner enumerator, and only Current applies the Wrap
  /// delegate.
  /// </summary>
  public class AzureBlobBlockEnumerator : IEnumerator<AzureBlobBlock> {
    private IEnumerator m_Enumerator;
    private ObjectWrapper Wrap;

    internal AzureBlobBlockEnumerator(IEnumerator enumerator, ObjectWrapper wrap) {
      m_Enumerator = enumerator;
      this.Wrap = wrap;
    }

    protected object WrapHelper(object o) {
      if (o != null) return Wrap(o);
      return null;
    }

    public AzureBlobBlock Current {
      get {
        return (AzureBlobBlock)(WrapHelper(m_Enumerator.Current));
      }
    }

    object IEnumerator.Current {
      get {
        return WrapHelper(m_Enumerator.Current);
      }
    }

    public bool MoveNext() {
      return m_Enumerator.MoveNext();
    }

    public void Reset() {
      m_Enumerator.Reset();
    }

    /// <summary>
    /// Clears the field only; nothing else is released.
    /// </summary>
    public void Dispose() {
       m_Enumerator = null;
    }
  }

}
