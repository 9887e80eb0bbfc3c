/*
 * Wraps a non-generic list of StringPair items as a typed list of QueryParam objects under both
 * IList<QueryParam> and IList. Incoming values go through UnwrapHelper and outgoing ones through
 * WrapHelper, so m_List stores StringPair items while callers see QueryParam wrappers. Changes are
 * refused with NotSupportedException when the readOnly flag from the constructor is set, and reads
 * are never blocked. Enumeration hands m_List's enumerator and the static Wrap method, as an
 * ObjectWrapper delegate, to an enumerator that wraps each item as Current is read.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using App.Crypto;
using SharedCore;

namespace nsoftware.ZenleRix
{
  public sealed class QueryParamList : ICloneable, IList<QueryParam>, IList
  {
    /// <summary>
    /// Referenced, not copied, from the constructor; writes through this class store StringPair
    /// items.
    /// </summary>
    private System.Collections.IList m_List;
    private bool readOnly;

    internal QueryParamList(System.Collections.IList list, bool readOnly)
    {
      this.m_List = list;
      this.readOnly = readOnly;
    }

    #region Collection wrappers

    public void Add(QueryParam value)
    {
      if (this.readOnly)
        throw new System.NotSupportedException("Operation prohibited: list is read-only.");
      m_List.Add(UnwrapHelper(value));
    }

    public bool Contains(QueryParam value)
    {
      return m_List.Contains(UnwrapHelper(value));
    }

    public int IndexOf(QueryParam value)
    {
      return m_List.IndexOf(UnwrapHelper(value));
    }

    public void Insert(int index, QueryParam value)
    {
      if (this.readOnly)
        throw new System.NotSupportedException("Operation prohibited: list is read-only.");
      m_List.Insert(index, UnwrapHelper(value));
    }

    public bool Remove(QueryParam value)
    {
      if (this.readOnly)
        throw new System.NotSupportedException("Operation prohibited: list is read-only.");
      // This tests the unwrapped value against stored items, as the removal below does, so the
      // returned flag reports whether an item was actually removed.
      bool exists = m_List.Contains(UnwrapHelper(value));
      m_List.Remove(UnwrapHelper(value));
      return exists;
    }

    public void CopyTo(QueryParam[] array, int index)
    {
      System.Collections.IEnumerator e = GetEnumerator();
      // Stops without error once the array is full: with 4 items, a 3-slot array and index 0, the
      // first three are copied and the fourth is skipped.
      while (e.MoveNext() && index < array.Length)
        array.SetValue(WrapHelper(e.Current), index++);
    }

    public IEnumerator<QueryParam> GetEnumerator()
    {
      // Every Current read on a StringPair builds a new QueryParam, so two reads of one position
      // give distinct objects.
      return new QueryParamEnumerator(m_List.GetEnumerator(), new ObjectWrapper(Wrap));
    }

    public int Add(object value)
    {
      if (this.readOnly)
        throw new System.NotSupportedException("Operation prohibited: list is read-only.");
      // Either a QueryParam or a StringPair may be passed, since Unwrap lets StringPair through;
      // any other non-null type throws InvalidCastException there.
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
      // Unlike the typed Remove, this overload reports nothing, and what happens for a missing
      // item is left to m_List's Remove.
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

    private static object Wrap(object o)
    {
      // A QueryParam passes through unchanged, while anything else is cast to StringPair, which
      // throws InvalidCastException for other types.
      return o is QueryParam ? o : new QueryParam((StringPair)o);
    }
    private static object Unwrap(object o)
    {
      return o is StringPair ? o : ((QueryParam)o).Unwrap();
    }

    private object WrapHelper(object o)
    {
      // Both helpers keep null as null, so null entries are stored and read back without reaching
      // Wrap or Unwrap.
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
    int ICollection<QueryParam>.Count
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

    public void AddRange(QueryParamList coll)
    {
      // Adds clones rather than the source items. A read-only target throws in Add at the first
      // item, but an empty coll never throws.
      foreach (QueryParam o in coll)
        Add((QueryParam)o.Clone());
    }

    public void Clear()
    {
      if (this.readOnly)
        throw new System.NotSupportedException("Operation prohibited: list is read-only.");
      m_List.Clear();
    }
    void ICollection<QueryParam>.Clear() { this.Clear(); }
    void IList.Clear() { this.Clear(); }

    public bool IsFixedSize
    {
      get { return m_List.IsFixedSize; }
    }

    /// <summary>
    /// Returns only the constructor's flag, not whether m_List itself accepts writes.
    /// </summary>
    public bool IsReadOnly
    {
      get { return readOnly; }
    }
    bool ICollection<QueryParam>.IsReadOnly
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
    void IList<QueryParam>.RemoveAt(int index) { this.RemoveAt(index); }
    void IList.RemoveAt(int index) { this.RemoveAt(index); }

    public QueryParam this[int index]
    {
      get { return (QueryParam)WrapHelper(m_List[index]); }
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
      // Each item's Clone() result is unwrapped into a new ObjectList, and the copy inherits this
      // list's readOnly flag.
      ObjectList nl = new ObjectList();
      for (int i = 0; i < this.Count; ++i)
        nl.Add(UnwrapHelper(this[i].Clone()));
      return new QueryParamList(nl, this.readOnly);
    }
  }
}
