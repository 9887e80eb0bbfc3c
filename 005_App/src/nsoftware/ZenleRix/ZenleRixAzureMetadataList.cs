/*
 * Wraps an IList of NativeMetadata objects so callers see AzureMetadata items through typed and
 * untyped list interfaces. Most members forward to the inner list, converting AzureMetadata to its
 * native object on the way in and back to a new AzureMetadata on the way out. Mutation is refused
 * with NotSupportedException when the list was built read-only, and Clone and AddRange copy items
 * by cloning them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using App.Crypto;

namespace nsoftware.ZenleRix {
  public sealed class AzureMetadataList : ICloneable, IList<AzureMetadata>, ICollection<AzureMetadata>, IEnumerable<AzureMetadata>, IEnumerable, IList, ICollection {
    private IList m_List;
    private bool readOnly;

    /// <summary>
    /// No member reassigns the inner list or the flag after construction.
    /// </summary>
    internal AzureMetadataList(IList list, bool readOnly) {
      m_List = list;
      this.readOnly = readOnly;
    }

    public void Add(AzureMetadata value) {
      if (readOnly)
        throw new NotSupportedException("Operation prohibited: list is read-only.");
      m_List.Add(UnwrapHelper(value));
    }

    public bool Contains(AzureMetadata value) {
      return m_List.Contains(UnwrapHelper(value));
    }

    /// <summary>
    /// Searches with the native object taken from the wrapper, searches for null as null, and
    /// returns whatever index the inner list reports.
    /// </summary>
    public int IndexOf(AzureMetadata value) {
      return m_List.IndexOf(UnwrapHelper(value));
    }

    public void Insert(int index, AzureMetadata value) {
      if (readOnly)
        throw new NotSupportedException("Operation prohibited: list is read-only.");
      m_List.Insert(index, UnwrapHelper(value));
    }

    /// <summary>
    /// The read-only check comes first, so a read-only list throws even for an absent item. The
    /// result comes from Contains, which runs on the unwrapped value before removal.
    /// </summary>
    public bool Remove(AzureMetadata value) {
      if (readOnly)
        throw new NotSupportedException("Operation prohibited: list is read-only.");
      bool ret = m_List.Contains(UnwrapHelper(value));
      m_List.Remove(UnwrapHelper(value));
      return ret;
    }

    /// <summary>
    /// Stops at the end of the array without error. For example, copying a 4-item list into a
    /// 10-slot array at index 8 fills slots 8 and 9 and skips the last two items.
    /// </summary>
    public void CopyTo(AzureMetadata[] array, int index) {
      IEnumerator e = GetEnumerator();
      while (e.MoveNext() && index < array.Length)
        array.SetValue(WrapHelper(e.Current), index++);
    }

    public IEnumerator<AzureMetadata> GetEnumerator() {
      return new AzureMetadataEnumerator(m_List.GetEnumerator(), new ObjectWrapper(Wrap));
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

    /// <summary>
    /// Works like the typed indexer but takes and returns object, so setting a value of an
    /// unrelated type throws InvalidCastException in Unwrap.
    /// </summary>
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

    private static object Wrap(object o) {
      if (o is AzureMetadata) return o;
      return new AzureMetadata((NativeMetadata) o);
    }

    /// <summary>
    /// Native metadata is stored as is, and a wrapper hands over its native object through
    /// Unwrap().
    /// </summary>
    private static object Unwrap(object o) {
      if (o is NativeMetadata) return o;
      return ((AzureMetadata) o).Unwrap();
    }

    private object WrapHelper(object o) {
      if (o != null) return Wrap(o);
      return null;
    }

    /// <summary>
    /// Passes null to the inner list unchanged instead of calling Unwrap() on it.
    /// </summary>
    private object UnwrapHelper(object o) {
      if (o != null) return Unwrap(o);
      return null;
    }

    public int Count {
      get {
        return m_List.Count;
      }
    }

    int ICollection<AzureMetadata>.Count {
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
    /// Each item from coll is cloned, and the clone goes through Add, so the read-only check
    /// applies to each item.
    /// </summary>
    public void AddRange(AzureMetadataList coll) {
      foreach (AzureMetadata o in coll) {
        Add((AzureMetadata) o.Clone());
      }
    }

    public void Clear() {
      if (readOnly)
        throw new NotSupportedException("Operation prohibited: list is read-only.");
      m_List.Clear();
    }

    void ICollection<AzureMetadata>.Clear() {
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
    /// Returns the constructor flag without consulting the inner list's own read-only state.
    /// </summary>
    public bool IsReadOnly {
      get {
        return readOnly;
      }
    }

    bool IList.IsReadOnly {
      get {
        return this.IsReadOnly;
      }
    }

    bool ICollection<AzureMetadata>.IsReadOnly {
      get {
        return this.IsReadOnly;
      }
    }

    /// <summary>
    /// The read-only check runs first; the inner list then checks the position's bounds.
    /// </summary>
    public void RemoveAt(int index) {
      if (readOnly)
        throw new NotSupportedException("Operation prohibited: list is read-only.");
      m_List.RemoveAt(index);
    }

    void IList<AzureMetadata>.RemoveAt(int index) {
      this.RemoveAt(index);
    }

    void IList.RemoveAt(int index) {
      this.RemoveAt(index);
    }

    public AzureMetadata this[int index] {
      get {
        return (AzureMetadata) WrapHelper(m_List[index]);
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
    /// An empty list clones to an empty ArrayList-backed list with the same flag. Otherwise each
    /// item is cloned through its wrapper and stored in native form.
    /// </summary>
    public object Clone() {
      ArrayList temp = new ArrayList();
      for (int i = 0; i < Count; i++)
        temp.Add(UnwrapHelper(this[i].Clone()));
      return new AzureMetadataList(temp, readOnly);
    }
  }

  /// <summary>
  /// Gets its Wrap delegate from the list, so this class never converts NativeMetadata itself.
  /// </summary>
  public class AzureMetadataEnumerator : IEnumerator<AzureMetadata> {
    private IEnumerator m_Enumerator;
    private ObjectWrapper Wrap;

    internal AzureMetadataEnumerator(IEnumerator enumerator, ObjectWrapper wrap) {
      m_Enumerator = enumerator;
      this.Wrap = wrap;
    }

    protected object WrapHelper(object o) {
      if (o != null) return Wrap(o);
      return null;
    }

    public AzureMetadata Current {
      get {
        return (AzureMetadata)(WrapHelper(m_Enumerator.Current));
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
    /// Only clears the stored inner enumerator and does not dispose it.
    /// </summary>
    public void Dispose() {
       m_Enumerator = null;
    }
  }

}
