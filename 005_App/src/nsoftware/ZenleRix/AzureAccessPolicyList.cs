/*
 * Presents a non-generic list of AzureAccessPolicyNative items as a typed list of
 * AzureAccessPolicy objects under both IList<AzureAccessPolicy> and IList. Writes pass through
 * UnwrapHelper before reaching m_List, and reads pass through WrapHelper, so m_List keeps native
 * items while callers see wrappers. Members that change the list check the readOnly flag set at
 * construction and throw NotSupportedException; AddRange does this through Add. Enumeration gives
 * m_List's enumerator and the static Wrap method, bound as an ObjectWrapper delegate, to an
 * enumerator that wraps each Current when it is read.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using App.Crypto;
using SharedCore;

namespace nsoftware.ZenleRix
{
  public sealed class AzureAccessPolicyList : ICloneable, IList<AzureAccessPolicy>, IList
  {
    /// <summary>
    /// Kept by reference from the constructor, not copied; writes made through this class store the
    /// unwrapped form.
    /// </summary>
    private System.Collections.IList m_List;
    private bool readOnly;

    internal AzureAccessPolicyList(System.Collections.IList list, bool readOnly)
    {
      this.m_List = list;
      this.readOnly = readOnly;
    }

    #region Collection wrappers

    public void Add(AzureAccessPolicy value)
    {
      if (this.readOnly)
        throw new System.NotSupportedException("Operation prohibited: list is read-only.");
      m_List.Add(UnwrapHelper(value));
    }

    public bool Contains(AzureAccessPolicy value)
    {
      return m_List.Contains(UnwrapHelper(value));
    }

    public int IndexOf(AzureAccessPolicy value)
    {
      return m_List.IndexOf(UnwrapHelper(value));
    }

    public void Insert(int index, AzureAccessPolicy value)
    {
      if (this.readOnly)
        throw new System.NotSupportedException("Operation prohibited: list is read-only.");
      m_List.Insert(index, UnwrapHelper(value));
    }

    public bool Remove(AzureAccessPolicy value)
    {
      if (this.readOnly)
        throw new System.NotSupportedException("Operation prohibited: list is read-only.");
      // Tests the unwrapped value against stored native items, the same value used for removal.
      bool exists = m_List.Contains(UnwrapHelper(value));
      m_List.Remove(UnwrapHelper(value));
      return exists;
    }

    public void CopyTo(AzureAccessPolicy[] array, int index)
    {
      // Uses the typed enumerator, so Current is already a wrapper and Wrap passes it through
      // unchanged. Copying stops silently at the array's end: with 5 items, a 4-slot array and
      // index 2, only the first two items land, in slots 2 and 3.
      System.Collections.IEnumerator e = GetEnumerator();
      while (e.MoveNext() && index < array.Length)
        array.SetValue(WrapHelper(e.Current), index++);
    }

    public IEnumerator<AzureAccessPolicy> GetEnumerator()
    {
      // Every read of Current on a native item builds a new AzureAccessPolicy, so two reads of one
      // position give different wrapper objects.
      return new AzureAccessPolicyEnumerator(m_List.GetEnumerator(), new ObjectWrapper(Wrap));
    }

    /// <summary>
    /// Takes either a wrapper or a native item, since Unwrap passes native items through; any other
    /// non-null type throws InvalidCastException there.
    /// </summary>
    public int Add(object value)
    {
      if (this.readOnly)
        throw new System.NotSupportedException("Operation prohibited: list is read-only.");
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
      System.Collections.IEnumerator e = m_List.GetEnumerator();
      while (e.MoveNext() && index < array.Length)
        array.SetValue(WrapHelper(e.Current), index++);
    }
    #endregion

    #region (Un)wrapper functions and helpers

    /// <summary>
    /// Anything that is not already a wrapper is cast to AzureAccessPolicyNative, which throws
    /// InvalidCastException for other types.
    /// </summary>
    private static object Wrap(object o)
    {
      return o is AzureAccessPolicy ? o : new AzureAccessPolicy((AzureAccessPolicyNative)o);
    }
    private static object Unwrap(object o)
    {
      return o is AzureAccessPolicyNative ? o : ((AzureAccessPolicy)o).Unwrap();
    }

    /// <summary>
    /// Null is kept as null in both helpers, so null entries round-trip without reaching Wrap or
    /// Unwrap.
    /// </summary>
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
    int ICollection<AzureAccessPolicy>.Count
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
    /// Adds a Clone() of each item rather than the item itself. On a read-only list Add throws at
    /// the first item, while an empty coll adds nothing and never throws.
    /// </summary>
    public void AddRange(AzureAccessPolicyList coll)
    {
      foreach (AzureAccessPolicy o in coll)
        Add((AzureAccessPolicy)o.Clone());
    }

    public void Clear()
    {
      if (this.readOnly)
        throw new System.NotSupportedException("Operation prohibited: list is read-only.");
      m_List.Clear();
    }
    void ICollection<AzureAccessPolicy>.Clear() { this.Clear(); }
    void IList.Clear() { this.Clear(); }

    public bool IsFixedSize
    {
      get { return m_List.IsFixedSize; }
    }

    /// <summary>
    /// Reflects only the flag given at construction, not whether m_List itself rejects writes.
    /// </summary>
    public bool IsReadOnly
    {
      get { return readOnly; }
    }
    bool ICollection<AzureAccessPolicy>.IsReadOnly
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
    void IList<AzureAccessPolicy>.RemoveAt(int index) { this.RemoveAt(index); }
    void IList.RemoveAt(int index) { this.RemoveAt(index); }

    public AzureAccessPolicy this[int index]
    {
      get { return (AzureAccessPolicy)WrapHelper(m_List[index]); }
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
      // Each item's own Clone() result is unwrapped and stored in a new ObjectList. The copy keeps
      // this list's readOnly flag, so cloning a read-only list yields a read-only list.
      ObjectList nl = new ObjectList();
      for (int i = 0; i < this.Count; ++i)
        nl.Add(UnwrapHelper(((AzureAccessPolicy)this[i]).Clone()));
      return new AzureAccessPolicyList(nl, this.readOnly);
    }
  }
}
