/*
 * Exposes an inner IList of NativeBlobContainer objects as a list of AzureBlobContainer values.
 * Writes unwrap each container into its native object before storing it. Reads wrap the stored
 * native object in a new AzureBlobContainer, and null is kept as null in both directions. A
 * read-only flag set in the constructor gates the mutating members, which throw
 * NotSupportedException when it is set, while reads and searches stay allowed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using App.Crypto;

namespace nsoftware.ZenleRix {
  public sealed class AzureBlobContainerList : ICloneable, IList<AzureBlobContainer>, ICollection<AzureBlobContainer>, IEnumerable<AzureBlobContainer>, IEnumerable, IList, ICollection {
    /// <summary>
    /// Held by reference, so edits made through this wrapper are visible to every other holder of
    /// the same list, and the other way around.
    /// </summary>
    private IList m_List;
    private bool readOnly;

    internal AzureBlobContainerList(IList list, bool readOnly) {
      m_List = list;
      this.readOnly = readOnly;
    }

    public void Add(AzureBlobContainer value) {
      if (readOnly)
        throw new NotSupportedException("Operation prohibited: list is read-only.");
      m_List.Add(UnwrapHelper(value));
    }

    public bool Contains(AzureBlobContainer value) {
      return m_List.Contains(UnwrapHelper(value));
    }

    public int IndexOf(AzureBlobContainer value) {
      return m_List.IndexOf(UnwrapHelper(value));
    }

    public void Insert(int index, AzureBlobContainer value) {
      if (readOnly)
        throw new NotSupportedException("Operation prohibited: list is read-only.");
      m_List.Insert(index, UnwrapHelper(value));
    }

    public bool Remove(AzureBlobContainer value) {
      if (readOnly)
        throw new NotSupportedException("Operation prohibited: list is read-only.");
      // Contains is needed to produce the bool because IList.Remove returns void. When the
      // container is absent, nothing is removed and the method returns false.
      bool ret = m_List.Contains(UnwrapHelper(value));
      m_List.Remove(UnwrapHelper(value));
      return ret;
    }

    public void CopyTo(AzureBlobContainer[] array, int index) {
      IEnumerator e = GetEnumerator();
      while (e.MoveNext() && index < array.Length)
        array.SetValue(WrapHelper(e.Current), index++);
    }

    public IEnumerator<AzureBlobContainer> GetEnumerator() {
      return new AzureBlobContainerEnumerator(m_List.GetEnumerator(), new ObjectWrapper(Wrap));
    }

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

    /// <summary>
    /// Reads the inner list directly and stops silently when index reaches array.Length.
    /// Array.SetValue throws if the array's element type cannot hold an AzureBlobContainer.
    /// </summary>
    public void CopyTo(Array array, int index) {
      IEnumerator e = m_List.GetEnumerator();
      while (e.MoveNext() && index < array.Length)
        array.SetValue(WrapHelper(e.Current), index++);
    }

    /// <summary>
    /// Anything that is neither a wrapper nor a NativeBlobContainer throws InvalidCastException
    /// here. Each call creates a new wrapper.
    /// </summary>
    private static object Wrap(object o) {
      if (o is AzureBlobContainer) return o;
      return new AzureBlobContainer((NativeBlobContainer) o);
    }

    /// <summary>
    /// UnwrapHelper keeps null from reaching this method. A native container passes through, and a
    /// wrapper gives up its native object.
    /// </summary>
    private static object Unwrap(object o) {
      if (o is NativeBlobContainer) return o;
      return ((AzureBlobContainer) o).Unwrap();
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

    int ICollection<AzureBlobContainer>.Count {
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
    /// Each source item is cloned before Add, so this list receives the clones. A read-only target
    /// throws on the first item, and an empty source never throws.
    /// </summary>
    public void AddRange(AzureBlobContainerList coll) {
      foreach (AzureBlobContainer o in coll) {
        Add((AzureBlobContainer) o.Clone());
      }
    }

    public void Clear() {
      if (readOnly)
        throw new NotSupportedException("Operation prohibited: list is read-only.");
      m_List.Clear();
    }

    void ICollection<AzureBlobContainer>.Clear() {
      this.Clear();
    }

    void IList.Clear() {
      this.Clear();
    }

    /// <summary>
    /// Taken from the inner list and independent of the read-only flag.
    /// </summary>
    public bool IsFixedSize {
      get {
        return m_List.IsFixedSize;
      }
    }

    public bool IsReadOnly {
      get {
        return readOnly;
      }
    }

    bool ICollection<AzureBlobContainer>.IsReadOnly {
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

    void IList<AzureBlobContainer>.RemoveAt(int index) {
      this.RemoveAt(index);
    }

    void IList.RemoveAt(int index) {
      this.RemoveAt(index);
    }

    /// <summary>
    /// In the getter, the inner list checks the index before any wrapping. The setter unwraps the
    /// value first and then lets the inner list check the index.
    /// </summary>
    public AzureBlobContainer this[int index] {
      get {
        return (AzureBlobContainer) WrapHelper(m_List[index]);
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
    /// The copy gets its own ArrayList holding an unwrapped clone of each item, and it keeps the
    /// flag, so a read-only list clones to a read-only list.
    /// </summary>
    public object Clone() {
      ArrayList temp = new ArrayList();
      for (int i = 0; i < Count; i++)
        temp.Add(UnwrapHelper(this[i].Clone()));
      return new AzureBlobContainerList(temp, readOnly);
    }
  }

  /// <summary>
  /// Moves with the inner enumerator through MoveNext and Reset, and wraps whatever the inner
  /// enumerator points at when Current is read.
  /// </summary>
  public class AzureBlobContainerEnumerator : IEnumerator<AzureBlobContainer> {
    private IEnumerator m_Enumerator;
    private ObjectWrapper Wrap;

    internal AzureBlobContainerEnumerator(IEnumerator enumerator, ObjectWrapper wrap) {
      m_Enumerator = enumerator;
      this.Wrap = wrap;
    }

    protected object WrapHelper(object o) {
      if (o != null) return Wrap(o);
      return null;
    }

    /// <summary>
    /// When the stored item is native, each read builds a new wrapper, so reading Current twice at
    /// one position gives two distinct objects.
    /// </summary>
    public AzureBlobContainer Current {
      get {
        return (AzureBlobContainer)(WrapHelper(m_Enumerator.Current));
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

    public void Dispose() {
       m_Enumerator = null;
    }
  }

}
