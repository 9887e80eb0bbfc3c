/*
 * Exposes a non-generic list of AzureBlobBlobNative items as a typed AzureBlobBlob list under both
 * IList<AzureBlobBlob> and IList. Values entering the list are unwrapped by UnwrapHelper and
 * values leaving it are wrapped by WrapHelper, so m_List holds native items and callers get
 * wrappers. Every member that changes the list first checks the readOnly flag fixed at
 * construction and throws NotSupportedException when it is set. Both enumerators receive m_List's
 * enumerator together with the static Wrap method as an ObjectWrapper delegate, and wrap items
 * lazily as Current is read.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using App.Crypto;
using SharedCore;

namespace nsoftware.ZenleRix
{
  public sealed class AzureBlobBlobList : ICloneable, IList<AzureBlobBlob>, IList
  {
    /// <summary>
    /// Held by reference from the constructor rather than copied; items written through this class
    /// are stored unwrapped.
    /// </summary>
    private System.Collections.IList m_List;
    private bool readOnly;

    internal AzureBlobBlobList(System.Collections.IList list, bool readOnly)
    {
      this.m_List = list;
      this.readOnly = readOnly;
    }

    #region Collection wrappers

    public void Add(AzureBlobBlob value)
    {
      if (this.readOnly)
        throw new System.NotSupportedException("Operation prohibited: list is read-only.");
      m_List.Add(UnwrapHelper(value));
    }

    public bool Contains(AzureBlobBlob value)
    {
      // Passes the unwrapped value to m_List.Contains, so the match follows m_List's comparison of
      // native items, not of wrappers.
      return m_List.Contains(UnwrapHelper(value));
    }

    public int IndexOf(AzureBlobBlob value)
    {
      return m_List.IndexOf(UnwrapHelper(value));
    }

    public void Insert(int index, AzureBlobBlob value)
    {
      if (this.readOnly)
        throw new System.NotSupportedException("Operation prohibited: list is read-only.");
      m_List.Insert(index, UnwrapHelper(value));
    }

    public bool Remove(AzureBlobBlob value)
    {
      if (this.readOnly)
        throw new System.NotSupportedException("Operation prohibited: list is read-only.");
      // Checks presence with the same unwrapped value that removal uses, so the returned flag
      // reflects an actual removal.
      bool exists = m_List.Contains(UnwrapHelper(value));
      m_List.Remove(UnwrapHelper(value));
      return exists;
    }

    public void CopyTo(AzureBlobBlob[] array, int index)
    {
      System.Collections.IEnumerator e = GetEnumerator();
      // Copying ends quietly once index reaches array.Length: with 3 items, a 3-slot array and
      // index 1, the first two items go to slots 1 and 2 and the third is dropped.
      while (e.MoveNext() && index < array.Length)
        array.SetValue(WrapHelper(e.Current), index++);
    }

    public IEnumerator<AzureBlobBlob> GetEnumerator()
    {
      // A new enumerator is built per call, and each Current read on a native item constructs a
      // fresh AzureBlobBlob.
      return new AzureBlobBlobEnumerator(m_List.GetEnumerator(), new ObjectWrapper(Wrap));
    }

    public int Add(object value)
    {
      if (this.readOnly)
        throw new System.NotSupportedException("Operation prohibited: list is read-only.");
      // Accepts a wrapper or a native item alike, because Unwrap lets native items through; other
      // non-null types throw InvalidCastException in Unwrap.
      return m_List.Add(UnwrapHelper(value));
    }

    public bool Contains(object value)
    {
      return m_List.Contains(UnwrapHelper(value));
    }

    public int IndexOf(object value)
    {
      return m_List.IndexOf(UnwrapHelper(value));
    }

    public void Insert(int index, object value)
    {
      if (this.readOnly)
        throw new System.NotSupportedException("Operation prohibited: list is read-only.");
      m_List.Insert(index, UnwrapHelper(value));
    }

    object IList.this[int index]
    {
      get { return WrapHelper(m_List[index]); }
      set
      {
        if (this.readOnly)
          throw new System.NotSupportedException("Operation prohibited: list is read-only.");
        m_List[index] = UnwrapHelper(value);
      }
    }

    public void Remove(object value)
    {
      if (this.readOnly)
        throw new System.NotSupportedException("Operation prohibited: list is read-only.");
      m_List.Remove(UnwrapHelper(value));
    }

    public void CopyTo(Array array, int index)
    {
      // Walks m_List directly and wraps each item here; SetValue throws InvalidCastException if
      // the array's element type cannot hold an AzureBlobBlob.
      System.Collections.IEnumerator e = m_List.GetEnumerator();
      while (e.MoveNext() && index < array.Length)
        array.SetValue(WrapHelper(e.Current), index++);
    }
    #endregion

    #region (Un)wrapper functions and helpers

    private static object Wrap(object o)
    {
      // Wrappers pass through, and anything else is cast to AzureBlobBlobNative, which throws
      // InvalidCastException for other types.
      return o is AzureBlobBlob ? o : new AzureBlobBlob((AzureBlobBlobNative)o);
    }
    private static object Unwrap(object o)
    {
      return o is AzureBlobBlobNative ? o : ((AzureBlobBlob)o).Unwrap();
    }

    private object WrapHelper(object o)
    {
      return (o != null) ? Wrap(o) : null;
    }

    private object UnwrapHelper(object o)
    {
      return (o != null) ? Unwrap(o) : null;
    }
    #endregion

    #region Collection overrides

    public int Count
    {
      get { return m_List.Count; }
    }
    int ICollection<AzureBlobBlob>.Count
    {
      get { return this.Count; }
    }
    int ICollection.Count
    {
      get { return this.Count; }
    }

    public bool IsSynchronized
    {
      get { return m_List.IsSynchronized; }
    }

    public object SyncRoot
    {
      get { return m_List.SyncRoot; }
    }

    /// <summary>
    /// Each source item is cloned before Add, so this list gets its own copies; Add's read-only
    /// check throws on the first item, and an empty coll never throws.
    /// </summary>
    public void AddRange(AzureBlobBlobList coll)
    {
      foreach (AzureBlobBlob o in coll)
        Add((AzureBlobBlob)o.Clone());
    }

    public void Clear()
    {
      if (this.readOnly)
        throw new System.NotSupportedException("Operation prohibited: list is read-only.");
      m_List.Clear();
    }
    void ICollection<AzureBlobBlob>.Clear() { this.Clear(); }
    void IList.Clear() { this.Clear(); }

    public bool IsFixedSize
    {
      get { return m_List.IsFixedSize; }
    }

    public bool IsReadOnly
    {
      get { return readOnly; }
    }
    bool ICollection<AzureBlobBlob>.IsReadOnly
    {
      get { return this.IsReadOnly; }
    }
    bool IList.IsReadOnly
    {
      get { return this.IsReadOnly; }
    }


    public void RemoveAt(int index)
    {
      if (this.readOnly)
        throw new System.NotSupportedException("Operation prohibited: list is read-only.");
      m_List.RemoveAt(index);
    }
    void IList<AzureBlobBlob>.RemoveAt(int index) { this.RemoveAt(index); }
    void IList.RemoveAt(int index) { this.RemoveAt(index); }

    public AzureBlobBlob this[int index]
    {
      // Index range checks are left to m_List, and a native slot yields a new wrapper on each
      // read.
      get { return (AzureBlobBlob)WrapHelper(m_List[index]); }
      set
      {
        if (this.readOnly)
          throw new System.NotSupportedException("Operation prohibited: list is read-only.");
        m_List[index] = UnwrapHelper(value);
      }
    }

    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
    {
      return new WrappingEnumerator(m_List.GetEnumerator(), new ObjectWrapper(Wrap));
    }
    #endregion

    public object Clone()
    {
      // Builds a new ObjectList from the unwrapped Clone() of every item and carries over the
      // readOnly flag to the copy.
      ObjectList nl = new ObjectList();
      for (int i = 0; i < this.Count; ++i)
        nl.Add(UnwrapHelper(((AzureBlobBlob)this[i]).Clone()));
      return new AzureBlobBlobList(nl, this.readOnly);
    }
  }
}
