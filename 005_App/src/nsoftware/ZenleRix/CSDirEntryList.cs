using System;

namespace nsoftware.ZenleRix {
/// <summary>
/// Typed list view over an untyped inner list that stores unwrapped App.Crypto.PartInfo2 items,
/// wrapping them on the way out and unwrapping them on the way in.
/// </summary>
public sealed class CSDirEntryList : System.ICloneable, System.Collections.Generic.IList<CSDirEntry>, System.Collections.IList {
  ///<summary>
  ///Adds an item to the collection.
  ///</summary>
  ///<remarks>
  ///No check is performed to determine if the <i>value</i> already exists in the collection.
  ///<para>If <i>value</i> already exists in the collection, a duplicate is added.</para>
  ///</remarks>
  ///<param name="value">An item to add to the collection.</param>
  public void Add(CSDirEntry value) {
    if (readOnly) {
      throw new System.NotSupportedException("Operation prohibited: list is read-only.");
    }

    // The inner list stores whatever Unwrap returns, not the CSDirEntry reference itself, and null
    // is stored as null.
    m_List.Add(UnwrapHelper(value));
  }
  ///<summary>
  ///Determines whether the collection contains a specific value.
  ///</summary>
  ///<remarks>
  ///This method determines equality using the <c>Object.Equals</c> method.
  ///</remarks>
  ///<param name="value">An item to locate in the collection.</param>
  ///<returns>Returns <c>true</c> if <i>value</i> is found in the collection, and <c>false</c> otherwise.</returns>
  public bool Contains(CSDirEntry value) {
    // Equality is tested on the unwrapped objects, so a matching CSDirEntry must unwrap to an
    // object the inner list considers equal.
    return m_List.Contains(UnwrapHelper(value));
  }
  ///<summary>
  ///Returns the zero-based index of the first occurrence of an item within the collection.
  ///</summary>
  ///<param name="value">An item to locate in the collection.</param>
  ///<returns>IndexOf returns -1 if <i>value</i> is not found in the collection.</returns>
  public int IndexOf(CSDirEntry value) {
    return m_List.IndexOf(UnwrapHelper(value));
  }
  ///<summary>
  ///Inserts an item into the collection at the specified index.
  ///</summary>
  ///<remarks>
  ///No check is performed to determine if the <i>value</i> already exists in the collection.
  ///<para>If <i>value</i> already exists in the collection, a duplicate is added.</para>
  ///</remarks>
  ///<param name="index">The position to add the item into the collection.</param>
  ///<param name="value">The item to add to the collection.</param>
  ///<exception cref="ArgumentOutOfRangeException">If <i>index</i> is out of range.</exception>
  public void Insert(int index, CSDirEntry value) {
    if (readOnly) {
      throw new System.NotSupportedException("Operation prohibited: list is read-only.");
    }

    m_List.Insert(index, UnwrapHelper(value));
  }
  ///<summary>
  ///Removes the first occurrence of a specific item from the collection.
  ///</summary>
  ///<remarks>
  ///This method determines equality using the <c>Object.Equals</c>.
  ///<para>After successful completion, the collection will not contain an instance of <i>value</i>, however all other items will retain their relative order in the collection.</para>
  ///<para>Because this method performs a search to find an instance of <i>value</i> before removing it, performance is best if the element to be removed is one of the first few elements.</para>
  ///<para>Returns true if the item is successfully found and removed; otherwise, false.
  ///</para>
  ///</remarks>
  ///<param name="value">The item to remove from the collection.</param>
  ///<returns><c>true</c> if the item is successfully found and removed; otherwise, <c>false</c>.</returns>
  public bool Remove(CSDirEntry value) {
    if (readOnly) {
      throw new System.NotSupportedException("Operation prohibited: list is read-only.");
    }

    // The presence check runs before removal because the non-generic Remove returns nothing; the
    // result reports whether a match existed. Unwrap runs twice.
    bool or = m_List.Contains(UnwrapHelper(value));
    m_List.Remove(UnwrapHelper(value));
    return or;
  }
  ///<summary>
  ///Copies the collection into an array at the specified index.
  ///</summary>
  ///<remarks>
  ///Copying stops when the end of the array is reached.
  ///</remarks>
  ///<param name="array">The array into which to copy the collection.</param>
  ///<param name="index">The index of the array at which to begin copying.</param>
  public void CopyTo(CSDirEntry[] array, int index) {
    // Uses the typed enumerator, whose Current is already wrapped; WrapHelper passes those entries
    // through unchanged.
    System.Collections.IEnumerator e = GetEnumerator();
    // Items that do not fit stop silently. For example, three items copied into a length-2 array
    // at index 0 fill only slots 0 and 1.
    while (e.MoveNext() && index < array.Length) {
      array.SetValue(WrapHelper(e.Current), index++);
    }
  }
  ///<summary>
  ///Create a typed enumerator for this collection.
  ///</summary>
  ///<returns>A typed enumerator for this collection.</returns>
  public System.Collections.Generic.IEnumerator<CSDirEntry> GetEnumerator() {
    // Each enumeration step builds a new CSDirEntry around the stored item, so repeated reads give
    // distinct wrapper objects.
    return new CSDirEntryEnumerator(m_List.GetEnumerator(), new App.Crypto.ObjectWrapper(Wrap));
  }

  ///<summary>
  ///Adds an item to the collection.
  ///</summary>
  ///<remarks>
  ///No check is performed to determine if the <i>value</i> already exists in the collection.
  ///<para>If <i>value</i> already exists in the collection, a duplicate is added.</para>
  ///</remarks>
  ///<param name="value">An item to add to the collection.</param>
  ///<returns>The index of the position where the item was added.</returns>
  public int Add(object value) {
    if (readOnly) {
      throw new System.NotSupportedException("Operation prohibited: list is read-only.");
    }

    return m_List.Add(UnwrapHelper(value));
  }
  ///<summary>
  ///Determines whether the collection contains a specific value.
  ///</summary>
  ///<remarks>
  ///This method determines equality using the <c>Object.Equals</c> method.
  ///</remarks>
  ///<param name="value">An item to locate in the collection.</param>
  ///<returns>Returns <c>true</c> if <i>value</i> is found in the collection, and <c>false</c> otherwise.</returns>
  public bool Contains(object value) {
    return m_List.Contains(UnwrapHelper(value));
  }
  ///<summary>
  ///Returns the zero-based index of the first occurrence of an item within the collection.
  ///</summary>
  ///<param name="value">An item to locate in the collection.</param>
  ///<returns>IndexOf returns -1 if <i>value</i> is not found in the collection.</returns>
  public int IndexOf(object value) {
    return m_List.IndexOf(UnwrapHelper(value));
  }
  ///<summary>
  ///Inserts an item into the collection at the specified index.
  ///</summary>
  ///<remarks>
  ///No check is performed to determine if the <i>value</i> already exists in the collection.
  ///<para>If <i>value</i> already exists in the collection, a duplicate is added.</para>
  ///</remarks>
  ///<param name="index">The position to add the item into the collection.</param>
  ///<param name="value">The item to add to the collection.</param>
  ///<exception cref="ArgumentOutOfRangeException">If <i>index</i> is out of range.</exception>
  public void Insert(int index, object value) {
    if (readOnly) {
      throw new System.NotSupportedException("Operation prohibited: list is read-only.");
    }

    m_List.Insert(index, UnwrapHelper(value));
  }
  object System.Collections.IList.this[int index] {
    get {
      // The non-generic indexer wraps on read like the typed one, so IList callers never see the
      // raw PartInfo2 type.
      return WrapHelper(m_List[index]);
    }
    set {
      if (readOnly) {
        throw new System.NotSupportedException("Operation prohibited: list is read-only.");
      }

      m_List[index] = UnwrapHelper(value);
    }
  }
  ///<summary>
  ///Removes the first occurrence of a specific item from the collection.
  ///</summary>
  ///<remarks>
  ///This method determines equality using the <c>Object.Equals</c>.
  ///<para>After successful completion, the collection will not contain an instance of <i>value</i>, however all other items will retain their relative order in the collection.</para>
  ///<para>Because this method performs a search to find an instance of <i>value</i> before removing it, performance is best if the element to be removed is one of the first few elements.</para>
  ///</remarks>
  public void Remove(object value) {
    if (readOnly) {
      throw new System.NotSupportedException("Operation prohibited: list is read-only.");
    }

    m_List.Remove(UnwrapHelper(value));
  }

  ///<summary>
  ///Copies the collection into an array at the specified index.
  ///</summary>
  ///<remarks>
  ///Copying stops when the end of the array is reached.
  ///</remarks>
  ///<param name="array">The array into which to copy the collection.</param>
  ///<param name="index">The index of the array at which to begin copying.</param>
  public void CopyTo(System.Array array, int index) {
    // Enumerates the raw inner list, so each element is wrapped exactly once here, unlike the
    // typed overload.
    System.Collections.IEnumerator e = m_List.GetEnumerator();
    while (e.MoveNext() && index < array.Length) {
      array.SetValue(WrapHelper(e.Current), index++);
    }
  }



  /// <summary>
  /// Already wrapped entries pass through, so Wrap works on both raw and wrapped items. Any other
  /// type throws InvalidCastException.
  /// </summary>
  private static object Wrap(object o) {
    if(o is CSDirEntry) return o;
    return new CSDirEntry((App.Crypto.PartInfo2)o);
  }

  /// <summary>
  /// Any value that is neither PartInfo2 nor CSDirEntry throws InvalidCastException, which is how
  /// the non-generic setters reject foreign objects.
  /// </summary>
  private static object Unwrap(object o) {
    if(o is App.Crypto.PartInfo2) return o;
    return ((CSDirEntry)o).Unwrap();
  }

  ///<summary>
  ///Helper method to wrap an item.
  ///</summary>
  ///<param name='o'>Object to wrap, if not null.</param>
  ///<returns><c>null</c> if <i>o</i> is <c>null</c>, otherwise wrapped object.</returns>
  private object WrapHelper(object o) {
    // Null stays null in both directions, so stored nulls never reach the casts.
    if (o != null) return Wrap(o);
    return null;
  }

  ///<summary>
  ///Helper method to unwrap an item.
  ///</summary>
  ///<param name='o'>Object to unwrap, if not null.</param>
  ///<returns><c>null</c> if <i>o</i> is <c>null</c>, otherwise unwrapped object.</returns>
  private object UnwrapHelper(object o) {
    if (o != null) return Unwrap(o);
    return null;
  }


  // ICollection
  ///<summary>
  ///Returns the number of items in the collection.
  ///</summary>
  public int Count { get { return m_List.Count; } }
  /// <summary>
  /// Synchronization is delegated to the inner list; this wrapper adds no locking.
  /// </summary>
  public bool IsSynchronized { get { return m_List.IsSynchronized; } }
  public object SyncRoot { get { return m_List.SyncRoot; } }
  ///<summary>
  ///Adds clones of all items of another collection to this collection.
  ///</summary>
  ///<param name="coll">The collection whose items are added.</param>
  public void AddRange(CSDirEntryList coll) {
    // Each item is cloned so the lists share no entries. Add checks the read-only flag per item,
    // so a read-only target throws on the first item, and a null source item fails when Clone is
    // called on it.
    foreach (CSDirEntry r in coll) {
      Add((CSDirEntry)r.Clone());
    }
  }

  ///<summary>
  ///Removes all items from the collection.
  ///</summary>
  public void Clear() {
    if (readOnly) {
      throw new System.NotSupportedException("Operation prohibited: list is read-only.");
    }
    // The read-only flag is checked only by this wrapper; the inner list can still be changed by
    // whoever holds it.
    m_List.Clear();
  }
  void System.Collections.IList.Clear() { Clear(); }
  void System.Collections.Generic.ICollection<CSDirEntry>.Clear() { Clear(); }

  // IList
  public bool IsFixedSize { get { return m_List.IsFixedSize; } }
  ///<summary>
  ///Indicates read-only status of the collection.
  ///</summary>
  ///<remarks>
  ///Attempting to modify a read-only collection will cause a <c>NotSupportedException</c> to be thrown.
  ///</remarks>
  public bool IsReadOnly { get { return readOnly; } }
  bool System.Collections.Generic.ICollection<CSDirEntry>.IsReadOnly { get { return IsReadOnly; } }
  bool System.Collections.IList.IsReadOnly { get { return IsReadOnly; } }
  ///<summary>
  ///Removes the item at the specified index.
  ///</summary>
  ///<remarks>
  ///<para>After successful completion, the collection will no longer contain the item that was removed, and will still retain all other items in their relative order with each item's index reduced by 1.</para>
  ///<para>Performance is best when removing an item near the end of the collection.
  ///</para>
  ///</remarks>
  ///<param name="index">The index of the item to remove.</param>
  ///<exception cref="ArgumentOutOfRangeException">If <i>index</i> is out of range.</exception>
  public void RemoveAt(int index) {
    if (readOnly) {
      throw new System.NotSupportedException("Operation prohibited: list is read-only.");
    }
    m_List.RemoveAt(index);
  }
  void System.Collections.IList.RemoveAt(int index) { RemoveAt(index); }
  void System.Collections.Generic.IList<CSDirEntry>.RemoveAt(int index) { RemoveAt(index); }
  ///<summary>
  ///Returns or sets the item at the specified index.
  ///</summary>
  ///<param name="index">The index of the item to return or set.</param>
  public CSDirEntry this[int index] {
    get {
      // The cast holds because Wrap returns a CSDirEntry for any stored non-null item.
      return (CSDirEntry)WrapHelper(m_List[index]);
    }
    set {
      if (readOnly) {
        throw new System.NotSupportedException("Operation prohibited: list is read-only.");
      }

      m_List[index] = UnwrapHelper(value);
    }
  }

  ///<summary>
  ///Returns a clone of the collection.
  ///</summary>
  public object Clone() {
    // Performs a deep copy: each item is cloned, and the copy keeps the same read-only flag.
    SharedCore.ObjectList al = new SharedCore.ObjectList();
    for (int i = 0; i < Count; i++) {
      // The clone stores unwrapped PartInfo2 objects, like the original list. A null item throws
      // here.
      al.Add(UnwrapHelper(this[i].Clone()));
    }
    return new CSDirEntryList(al, readOnly);
  }


  ///<summary>
  ///Returns an enumerator for this collection.
  ///</summary>
  ///<returns>An enumerator for this collection.</returns>
  System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() {
    // Non-generic enumeration uses the same Wrap delegate, so it yields the same items as the
    // typed enumerator.
    return new App.Crypto.WrappingEnumerator(m_List.GetEnumerator(), new App.Crypto.ObjectWrapper(Wrap));
  }

#region "Fields"
  /// <summary>
  /// The given list is kept by reference, not copied, so this list shares storage with its creator.
  /// </summary>
  internal CSDirEntryList(System.Collections.IList list, bool readOnly) {
    this.m_List = list;
    this.readOnly = readOnly;
  }
  private System.Collections.IList m_List;
  private bool readOnly = false;
#endregion

}
}
