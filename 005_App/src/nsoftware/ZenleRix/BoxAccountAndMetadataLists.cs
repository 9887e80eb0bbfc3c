using System;

namespace nsoftware.ZenleRix {
  /// <summary>
  /// A collection of BoxAccount items.
  /// </summary>
  public sealed class BoxAccountList : System.ICloneable, System.Collections.Generic.IList<BoxAccount>, System.Collections.IList{
    private System.Collections.IList m_List;
    private bool readOnly;

    /// <summary>
    /// The backing list is stored as given, not copied, so this wrapper and its creator share one
    /// list and each sees the other's changes. The read-only flag is fixed here, and nothing else
    /// in the class changes it.
    /// </summary>
    internal BoxAccountList(System.Collections.IList list, bool readOnly) {
      m_List = list;
      this.readOnly = readOnly;
    }

    /// <summary>
    /// Appends an item to the BoxAccountList.
    /// </summary>
    /// <param name="value">A BoxAccount to append to the collection.</param>
    public void Add(BoxAccount value) {
      // A read-only list still allows reads, lookups, enumeration and cloning. Only changes throw.
      if (readOnly) throw new System.NotSupportedException("Operation prohibited: list is read-only.");
      m_List.Add(UnwrapHelper(value));
    }

    /// <summary>
    /// Returns true if the BoxAccountList contains the given BoxAccount.
    /// </summary>
    /// <param name="value">The BoxAccount to look for.</param>
    /// <returns>True if the BoxAccountList contains the given BoxAccount.</returns>
    public bool Contains(BoxAccount value) {
      // Lookups compare the unwrapped records in the backing list, not the wrapper objects the
      // caller holds.
      return m_List.Contains(UnwrapHelper(value));
    }

    /// <summary>
    /// Retrieves the position of the given BoxAccount in the BoxAccountList.
    /// </summary>
    /// <param name="value">The BoxAccount to look for.</param>
    /// <returns>The index of the BoxAccount</returns>
    public int IndexOf(BoxAccount value) {
      return m_List.IndexOf(UnwrapHelper(value));
    }

    /// <summary>
    /// Inserts a new BoxAccount into the BoxAccountList at the given position.
    /// </summary>
    /// <param name="index">The zero-based position in the collection.</param>
    /// <param name="value">The BoxAccount to insert.</param>
    public void Insert(int index, BoxAccount value) {
      if (readOnly) throw new System.NotSupportedException("Operation prohibited: list is read-only.");
      m_List.Insert(index, UnwrapHelper(value));
    }

    /// <summary>
    /// Removes a BoxAccount from the BoxAccountList.
    /// </summary>
    /// <param name="value">The BoxAccount to remove.</param>
    /// <returns>True if the object was removed, false otherwise.</returns>
    public bool Remove(BoxAccount value) {
      if (readOnly) throw new System.NotSupportedException("Operation prohibited: list is read-only.");
      // The return value reports whether the record was present before removal. The backing list's
      // Remove returns nothing, so the check has to come first.
      bool contained = m_List.Contains(UnwrapHelper(value));
      m_List.Remove(UnwrapHelper(value));
      return contained;
    }

    /// <summary>
    /// Copies the entire BoxAccountList to a compatible one-dimensional array, starting at the specified index of the target array.
    /// </summary>
    /// <param name="array">An array to copy elements to.</param>
    /// <param name="index">The zero-based index in array at which copying begins.</param>
    public void CopyTo(BoxAccount[] array, int index) {
      System.Collections.IEnumerator enumerator = this.GetEnumerator();
      // Copying stops without an error once the target array is full. If index is already at or
      // beyond array.Length, nothing is copied.
      while(enumerator.MoveNext() && index < array.Length) {
        // Items from this enumerator are already wrapped, and WrapHelper returns them unchanged.
        array.SetValue(WrapHelper(enumerator.Current), index);
        index = index + 1;
      }
    }

    /// <summary>
    /// Returns an enumerator over the BoxAccountList.
    /// </summary>
    public System.Collections.Generic.IEnumerator<BoxAccount> GetEnumerator() {
      // The enumerator wraps each record as it is read, so callers never see the internal record
      // type.
      return new BoxAccountEnumerator(m_List.GetEnumerator(), new App.Crypto.ObjectWrapper(Wrap));
    }

    /// <summary>
    /// Appends an item to the BoxAccountList.
    /// </summary>
    /// <param name="value">An item to append to the collection.</param>
    public int Add(object value) {
      if (readOnly) throw new System.NotSupportedException("Operation prohibited: list is read-only.");
      // Returns the position the backing list reports for the new item.
      return m_List.Add(UnwrapHelper(value));
    }

    /// <summary>
    /// Returns true if the BoxAccountList contains the given item.
    /// </summary>
    /// <param name="value">An item to look for in the collection.</param>
    /// <returns>True if the collection contains the given item.</returns>
    public bool Contains(object value) {
      return m_List.Contains(UnwrapHelper(value));
    }

    /// <summary>
    /// Retrieves the position of the given item in the BoxAccountList.
    /// </summary>
    /// <param name="value">An item to look for in the collection.</param>
    /// <returns>The zero-based index of the given item, -1 if not found.</returns>
    public int IndexOf(object value) {
      return m_List.IndexOf(UnwrapHelper(value));
    }

    /// <summary>
    /// Inserts a new item into the BoxAccountList at the given position.
    /// </summary>
    /// <param name="index">The zero-based position in the collection.</param>
    /// <param name="value">An item to insert.</param>
    public void Insert(int index, object value) {
      if (readOnly) throw new System.NotSupportedException("Operation prohibited: list is read-only.");
      m_List.Insert(index, UnwrapHelper(value));
    }

    /// <summary>
    /// The untyped indexer wraps on get and unwraps on set, the same as the typed indexer.
    /// </summary>
    object System.Collections.IList.this[int index] {
      get {
        return WrapHelper(m_List[index]);
      }

      set {
        if (readOnly) throw new System.NotSupportedException("Operation prohibited: list is read-only.");
        m_List[index] = UnwrapHelper(value);
      }
    }

    /// <summary>
    /// Removes an item from the BoxAccountList.
    /// </summary>
    /// <param name="value">The item to remove.</param>
    public void Remove(object value) {
      if (readOnly) throw new System.NotSupportedException("Operation prohibited: list is read-only.");
      m_List.Remove(UnwrapHelper(value));
    }

    /// <summary>
    /// Copies the entire BoxAccountList to a compatible one-dimensional array, starting at the specified index of the target array.
    /// </summary>
    /// <param name="array">The one-dimensional array to copy elements to.</param>
    /// <param name="index">The zero-based index in array at which copying begins.</param>
    public void CopyTo(System.Array array, int index) {
      // This reads raw records from the backing list and wraps each one on the way out, unlike the
      // typed overload, which enumerates already-wrapped items.
      System.Collections.IEnumerator enumerator = m_List.GetEnumerator();
      while(enumerator.MoveNext() && index < array.Length) {
        array.SetValue(WrapHelper(enumerator.Current), index);
        index = index + 1;
      }
    }

    /// <summary>
    /// Items already wrapped pass through unchanged, so CopyTo may feed this method values that
    /// came from the typed enumerator. Any other non-null value is cast to the internal record
    /// type, and a value of some third type throws InvalidCastException.
    /// </summary>
    static object Wrap(object o) {
      if(o is BoxAccount) return o;
      return new BoxAccount((App.Crypto.TransferState) o);
    }

    /// <summary>
    /// This mirrors Wrap. Internal records pass through, and anything else must be a BoxAccount.
    /// Only unwrapped records are ever written to the backing list.
    /// </summary>
    static object Unwrap(object o) {
      if(o is App.Crypto.TransferState) return o;
      return ((BoxAccount)o).Unwrap();
    }

    /// <summary>
    /// A null entry stays null in both directions, so a null can be stored, found and returned
    /// without going through Wrap.
    /// </summary>
    object WrapHelper(object o) {
      if(o != null) return Wrap(o);
      return null;
    }

    object UnwrapHelper(object o) {
      if(o != null) return Unwrap(o);
      return null;
    }

    /// <summary>
    /// Counts the BoxAccountList.
    /// </summary>
    public int Count { get {
return m_List.Count;
}
}
    int System.Collections.Generic.ICollection<BoxAccount>.Count { get {
return Count;
}
}
    int System.Collections.ICollection.Count { get {
return Count;
}
}

    /// <summary>
    /// Returns True if the BoxAccountList is synchronized, False otherwise.
    /// </summary>
    public bool IsSynchronized { get {
// Synchronization comes entirely from the backing list. This wrapper adds no locking of its own.
return m_List.IsSynchronized;
}
}
    /// <summary>
    /// Returns the SyncRoot.
    /// </summary>
    public object SyncRoot { get {
return m_List.SyncRoot;
}
}

    /// <summary>
    /// Appends a range of an BoxAccount to the BoxAccountList.
    /// </summary>
    /// <param name="coll">The BoxAccountList to copy.</param>
    public void AddRange(BoxAccountList coll) {
      // Each source item is cloned before it is added, so the two lists never share item objects.
      // On a read-only target the first Add throws, before anything is appended.
      foreach (BoxAccount o in coll)
        Add((BoxAccount)o.Clone());
    }

    /// <summary>
    /// Removes all items from the BoxAccountList.
    /// </summary>
    public void Clear() {
      if (readOnly) throw new System.NotSupportedException("Operation prohibited: list is read-only.");
      m_List.Clear();
    }
    void System.Collections.Generic.ICollection<BoxAccount>.Clear() {
      Clear();    }

    void System.Collections.IList.Clear() {
      Clear();    }

    /// <summary>
    /// Returns True if the list is of fixed size; False otherwise.
    /// </summary>
    public bool IsFixedSize { get {
// The fixed-size setting comes from the backing list and does not depend on the read-only flag.
return m_List.IsFixedSize;
}
}

    /// <summary>
    /// Returns True if the BoxAccountList is set to read-only; False otherwise.
    /// </summary>
    public bool IsReadOnly { get {
return readOnly;
}
}
    bool System.Collections.Generic.ICollection<BoxAccount>.IsReadOnly { get {
return IsReadOnly;
}
}
    bool System.Collections.IList.IsReadOnly { get {
return IsReadOnly;
}
}

    /// <summary>
    /// Removes the item from the BoxAccountList at the given position.
    /// </summary>
    /// <param name="index">The zero-based position in the collection.</param>
    public void RemoveAt(int index) {
      if (readOnly) throw new System.NotSupportedException("Operation prohibited: list is read-only.");
      m_List.RemoveAt(index);
    }
    void System.Collections.Generic.IList<BoxAccount>.RemoveAt(int index) {
      RemoveAt(index);    }
    void System.Collections.IList.RemoveAt(int index) {
      RemoveAt(index);    }

    /// <summary>
    /// Indexer for the BoxAccountList.
    /// </summary>
    public BoxAccount this[int index] { get {
// A null entry comes back as null; every other value goes through Wrap.
return (BoxAccount) WrapHelper(m_List[index]);
}
set {
if (readOnly) throw new System.NotSupportedException("Operation prohibited: list is read-only.");
m_List[index] = UnwrapHelper(value);
}
}

    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() {
      // The untyped enumerator applies the same Wrap conversion as the typed one.
      return new App.Crypto.WrappingEnumerator(m_List.GetEnumerator(), new App.Crypto.ObjectWrapper(Wrap));
    }

    /// <summary>
    /// Clones the BoxAccountList. All items will also be cloned.
    /// </summary>
    /// <returns>The cloned BoxAccountList.</returns>
    public object Clone() {
      // The copy gets a new backing list of cloned items and keeps the read-only flag. Every entry
      // must be non-null, because Clone is called on each one.
      SharedCore.ObjectList l = new SharedCore.ObjectList();
      for (int i = 0; i < Count; i++)
        l.Add(UnwrapHelper(this[i].Clone()));
      return new BoxAccountList(l, readOnly);
    }
  }

  /// <summary>
  /// The enumerator for BoxAccountList.
  /// </summary>
  public class BoxAccountEnumerator : System.Collections.Generic.IEnumerator<BoxAccount> {
    private System.Collections.IEnumerator m_Enumerator;
    private App.Crypto.ObjectWrapper Wrap;

    /// <summary>
    /// Wrap is supplied by the owning list, and the enumerator converts each record with it lazily
    /// when Current is read.
    /// </summary>
    internal BoxAccountEnumerator(System.Collections.IEnumerator enumerator, App.Crypto.ObjectWrapper wrap) {
      m_Enumerator = enumerator;
      Wrap = wrap;
    }

    protected object WrapHelper(object o) {
      if(o != null) return Wrap(o);
      return null;
    }

    public BoxAccount Current { get {
return (BoxAccount)WrapHelper(m_Enumerator.Current);
}
}
    object System.Collections.IEnumerator.Current { get {
return WrapHelper(m_Enumerator.Current);
}
}
    /// <summary>
    /// MoveNext and Reset go straight to the backing enumerator, so its rules on changes made
    /// during enumeration apply.
    /// </summary>
    public bool MoveNext() { return m_Enumerator.MoveNext(); }
    public void Reset() { m_Enumerator.Reset(); }
    public void Dispose() {
      // After Dispose the backing enumerator reference is cleared, and the enumerator can no
      // longer be used.
      m_Enumerator = null;
    }
  }

  /// <summary>
  /// A collection of BoxMetadata items.
  /// </summary>
  public sealed class BoxMetadataList : System.ICloneable, System.Collections.Generic.IList<BoxMetadata>, System.Collections.IList{
    private System.Collections.IList m_List;
    private bool readOnly;

    /// <summary>
    /// The backing list is stored as given, not copied, so this wrapper and its creator share one
    /// list. The read-only flag is fixed here.
    /// </summary>
    internal BoxMetadataList(System.Collections.IList list, bool readOnly) {
      m_List = list;
      this.readOnly = readOnly;
    }

    /// <summary>
    /// Appends an item to the BoxMetadataList.
    /// </summary>
    /// <param name="value">A BoxMetadata to append to the collection.</param>
    public void Add(BoxMetadata value) {
      if (readOnly) throw new System.NotSupportedException("Operation prohibited: list is read-only.");
      m_List.Add(UnwrapHelper(value));
    }

    /// <summary>
    /// Returns true if the BoxMetadataList contains the given BoxMetadata.
    /// </summary>
    /// <param name="value">The BoxMetadata to look for.</param>
    /// <returns>True if the BoxMetadataList contains the given BoxMetadata.</returns>
    public bool Contains(BoxMetadata value) {
      // Lookups compare the unwrapped records, not the wrapper objects.
      return m_List.Contains(UnwrapHelper(value));
    }

    /// <summary>
    /// Retrieves the position of the given BoxMetadata in the BoxMetadataList.
    /// </summary>
    /// <param name="value">The BoxMetadata to look for.</param>
    /// <returns>The index of the BoxMetadata</returns>
    public int IndexOf(BoxMetadata value) {
      return m_List.IndexOf(UnwrapHelper(value));
    }

    /// <summary>
    /// Inserts a new BoxMetadata into the BoxMetadataList at the given position.
    /// </summary>
    /// <param name="index">The zero-based position in the collection.</param>
    /// <param name="value">The BoxMetadata to insert.</param>
    public void Insert(int index, BoxMetadata value) {
      if (readOnly) throw new System.NotSupportedException("Operation prohibited: list is read-only.");
      m_List.Insert(index, UnwrapHelper(value));
    }

    /// <summary>
    /// Removes a BoxMetadata from the BoxMetadataList.
    /// </summary>
    /// <param name="value">The BoxMetadata to remove.</param>
    /// <returns>True if the object was removed, false otherwise.</returns>
    public bool Remove(BoxMetadata value) {
      if (readOnly) throw new System.NotSupportedException("Operation prohibited: list is read-only.");
      // The return value reports whether the record was present before removal, because the
      // backing Remove returns nothing.
      bool contained = m_List.Contains(UnwrapHelper(value));
      m_List.Remove(UnwrapHelper(value));
      return contained;
    }

    /// <summary>
    /// Copies the entire BoxMetadataList to a compatible one-dimensional array, starting at the specified index of the target array.
    /// </summary>
    /// <param name="array">An array to copy elements to.</param>
    /// <param name="index">The zero-based index in array at which copying begins.</param>
    public void CopyTo(BoxMetadata[] array, int index) {
      System.Collections.IEnumerator enumerator = this.GetEnumerator();
      // Copying stops without an error once the target array is full. An index at or past the end
      // copies nothing.
      while(enumerator.MoveNext() && index < array.Length) {
        array.SetValue(WrapHelper(enumerator.Current), index);
        index = index + 1;
      }
    }

    /// <summary>
    /// Returns an enumerator over the BoxMetadataList.
    /// </summary>
    public System.Collections.Generic.IEnumerator<BoxMetadata> GetEnumerator() {
      return new BoxMetadataEnumerator(m_List.GetEnumerator(), new App.Crypto.ObjectWrapper(Wrap));
    }

    /// <summary>
    /// Appends an item to the BoxMetadataList.
    /// </summary>
    /// <param name="value">An item to append to the collection.</param>
    public int Add(object value) {
      if (readOnly) throw new System.NotSupportedException("Operation prohibited: list is read-only.");
      return m_List.Add(UnwrapHelper(value));
    }

    /// <summary>
    /// Returns true if the BoxMetadataList contains the given item.
    /// </summary>
    /// <param name="value">An item to look for in the collection.</param>
    /// <returns>True if the collection contains the given item.</returns>
    public bool Contains(object value) {
      return m_List.Contains(UnwrapHelper(value));
    }

    /// <summary>
    /// Retrieves the position of the given item in the BoxMetadataList.
    /// </summary>
    /// <param name="value">An item to look for in the collection.</param>
    /// <returns>The zero-based index of the given item, -1 if not found.</returns>
    public int IndexOf(object value) {
      return m_List.IndexOf(UnwrapHelper(value));
    }

    /// <summary>
    /// Inserts a new item into the BoxMetadataList at the given position.
    /// </summary>
    /// <param name="index">The zero-based position in the collection.</param>
    /// <param name="value">An item to insert.</param>
    public void Insert(int index, object value) {
      if (readOnly) throw new System.NotSupportedException("Operation prohibited: list is read-only.");
      m_List.Insert(index, UnwrapHelper(value));
    }

    object System.Collections.IList.this[int index] {
      get {
        return WrapHelper(m_List[index]);
      }

      set {
        if (readOnly) throw new System.NotSupportedException("Operation prohibited: list is read-only.");
        m_List[index] = UnwrapHelper(value);
      }
    }

    /// <summary>
    /// Removes an item from the BoxMetadataList.
    /// </summary>
    /// <param name="value">The item to remove.</param>
    public void Remove(object value) {
      if (readOnly) throw new System.NotSupportedException("Operation prohibited: list is read-only.");
      m_List.Remove(UnwrapHelper(value));
    }

    /// <summary>
    /// Copies the entire BoxMetadataList to a compatible one-dimensional array, starting at the specified index of the target array.
    /// </summary>
    /// <param name="array">The one-dimensional array to copy elements to.</param>
    /// <param name="index">The zero-based index in array at which copying begins.</param>
    public void CopyTo(System.Array array, int index) {
      // This reads raw records from the backing list and wraps each one on the way out.
      System.Collections.IEnumerator enumerator = m_List.GetEnumerator();
      while(enumerator.MoveNext() && index < array.Length) {
        array.SetValue(WrapHelper(enumerator.Current), index);
        index = index + 1;
      }
    }

    /// <summary>
    /// Wrapped items pass through unchanged, and any other non-null value is cast to the internal
    /// record type. A value of some third type throws InvalidCastException.
    /// </summary>
    static object Wrap(object o) {
      if(o is BoxMetadata) return o;
      return new BoxMetadata((App.Crypto.ListingFilter) o);
    }

    /// <summary>
    /// Internal records pass through, and anything else must be a BoxMetadata. Only unwrapped
    /// records are stored in the backing list.
    /// </summary>
    static object Unwrap(object o) {
      if(o is App.Crypto.ListingFilter) return o;
      return ((BoxMetadata)o).Unwrap();
    }

    /// <summary>
    /// Null stays null in both directions.
    /// </summary>
    object WrapHelper(object o) {
      if(o != null) return Wrap(o);
      return null;
    }

    object UnwrapHelper(object o) {
      if(o != null) return Unwrap(o);
      return null;
    }

    /// <summary>
    /// Counts the BoxMetadataList.
    /// </summary>
    public int Count { get {
return m_List.Count;
}
}
    int System.Collections.Generic.ICollection<BoxMetadata>.Count { get {
return Count;
}
}
    int System.Collections.ICollection.Count { get {
return Count;
}
}

    /// <summary>
    /// Returns True if the BoxMetadataList is synchronized, False otherwise.
    /// </summary>
    public bool IsSynchronized { get {
return m_List.IsSynchronized;
}
}
    /// <summary>
    /// Returns the SyncRoot.
    /// </summary>
    public object SyncRoot { get {
return m_List.SyncRoot;
}
}

    /// <summary>
    /// Appends a range of an BoxMetadata to the BoxMetadataList.
    /// </summary>
    /// <param name="coll">The BoxMetadataList to copy.</param>
    public void AddRange(BoxMetadataList coll) {
      // Each source item is cloned before it is added. On a read-only target the first Add throws.
      foreach (BoxMetadata o in coll)
        Add((BoxMetadata)o.Clone());
    }

    /// <summary>
    /// Removes all items from the BoxMetadataList.
    /// </summary>
    public void Clear() {
      if (readOnly) throw new System.NotSupportedException("Operation prohibited: list is read-only.");
      m_List.Clear();
    }
    void System.Collections.Generic.ICollection<BoxMetadata>.Clear() {
      Clear();    }

    void System.Collections.IList.Clear() {
      Clear();    }

    /// <summary>
    /// Returns True if the list is of fixed size; False otherwise.
    /// </summary>
    public bool IsFixedSize { get {
return m_List.IsFixedSize;
}
}

    /// <summary>
    /// Returns True if the BoxMetadataList is set to read-only; False otherwise.
    /// </summary>
    public bool IsReadOnly { get {
return readOnly;
}
}
    bool System.Collections.IList.IsReadOnly { get {
return IsReadOnly;
}
}
    bool System.Collections.Generic.ICollection<BoxMetadata>.IsReadOnly { get {
return IsReadOnly;
}
}

    /// <summary>
    /// Removes the item from the BoxMetadataList at the given position.
    /// </summary>
    /// <param name="index">The zero-based position in the collection.</param>
    public void RemoveAt(int index) {
      if (readOnly) throw new System.NotSupportedException("Operation prohibited: list is read-only.");
      m_List.RemoveAt(index);
    }
    void System.Collections.Generic.IList<BoxMetadata>.RemoveAt(int index) {
      RemoveAt(index);    }
    void System.Collections.IList.RemoveAt(int index) {
      RemoveAt(index);    }

    /// <summary>
    /// Indexer for the BoxMetadataList.
    /// </summary>
    public BoxMetadata this[int index] { get {
return (BoxMetadata) WrapHelper(m_List[index]);
}
set {
if (readOnly) throw new System.NotSupportedException("Operation prohibited: list is read-only.");
m_List[index] = UnwrapHelper(value);
}
}

    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() {
      return new App.Crypto.WrappingEnumerator(m_List.GetEnumerator(), new App.Crypto.ObjectWrapper(Wrap));
    }

    /// <summary>
    /// Clones the BoxMetadataList. All items will also be cloned.
    /// </summary>
    /// <returns>The cloned BoxMetadataList.</returns>
    public object Clone() {
      // The copy gets a new backing list of cloned items and keeps the read-only flag. Every entry
      // must be non-null.
      SharedCore.ObjectList l = new SharedCore.ObjectList();
      for (int i = 0; i < Count; i++)
        l.Add(UnwrapHelper(this[i].Clone()));
      return new BoxMetadataList(l, readOnly);
    }
  }

  /// <summary>
  /// The enumerator for BoxMetadataList.
  /// </summary>
  public class BoxMetadataEnumerator : System.Collections.Generic.IEnumerator<BoxMetadata> {
    private System.Collections.IEnumerator m_Enumerator;
    private App.Crypto.ObjectWrapper Wrap;

    /// <summary>
    /// Wrap is supplied by the owning list and is applied lazily when Current is read.
    /// </summary>
    internal BoxMetadataEnumerator(System.Collections.IEnumerator enumerator, App.Crypto.ObjectWrapper wrap) {
      m_Enumerator = enumerator;
      Wrap = wrap;
    }

    protected object WrapHelper(object o) {
      if(o != null) return Wrap(o);
      return null;
    }

    public BoxMetadata Current { get {
return (BoxMetadata)WrapHelper(m_Enumerator.Current);
}
}
    object System.Collections.IEnumerator.Current { get {
return WrapHelper(m_Enumerator.Current);
}
}
    public bool MoveNext() { return m_Enumerator.MoveNext(); }
    public void Reset() { m_Enumerator.Reset(); }
    public void Dispose() {
      // After Dispose the enumerator can no longer be used.
      m_Enumerator = null;
    }
  }

}
