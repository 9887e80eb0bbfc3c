using System;

namespace nsoftware.ZenleRix {
/// <summary>
/// Typed list view over an untyped inner list that stores unwrapped App.Crypto.ClientConfig items,
/// so items are wrapped on the way out and unwrapped on the way in.
/// </summary>
public sealed class CloudStorageAccountList : System.ICloneable, System.Collections.Generic.IList<CloudStorageAccount>, System.Collections.IList {
  ///<summary>
  ///Adds an item to the collection.
  ///</summary>
  ///<remarks>
  ///No check is performed to determine if the <i>value</i> already exists in the collection.
  ///<para>If <i>value</i> already exists in the collection, a duplicate is added.</para>
  ///</remarks>
  ///<param name="value">An item to add to the collection.</param>
  public void Add(CloudStorageAccount value) {
    if (readOnly) {
      throw new System.NotSupportedException("Operation prohibited: list is read-only.");
    }

    // The inner list holds only the unwrapped form, so an account is stored as whatever Unwrap
    // returns rather than by its own reference, and null is stored as null.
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
  public bool Contains(CloudStorageAccount value) {
    // Equality is tested on the unwrapped objects, so a newly wrapped account read from this list
    // matches only when its Unwrap result compares equal to a stored item.
    return m_List.Contains(UnwrapHelper(value));
  }
  ///<summary>
  ///Returns the zero-based index of the first occurrence of an item within the collection.
  ///</summary>
  ///<param name="value">An item to locate in the collection.</param>
  ///<returns>IndexOf returns -1 if <i>value</i> is not found in the collection.</returns>
  public int IndexOf(CloudStorageAccount value) {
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
  public void Insert(int index, CloudStorageAccount value) {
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
  public bool Remove(CloudStorageAccount value) {
    if (readOnly) {
      throw new System.NotSupportedException("Operation prohibited: list is read-only.");
    }

    // The presence check runs before removal because the non-generic Remove returns nothing; the
    // result reports whether any match existed. Unwrap runs twice, once per call.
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
  public void CopyTo(CloudStorageAccount[] array, int index) {
    // Uses the typed enumerator, whose Current is already wrapped; WrapHelper then passes those
    // accounts through unchanged.
    System.Collections.IEnumerator e = GetEnumerator();
    // Items that do not fit stop silently instead of throwing. For example, four items copied into
    // a length-3 array at index 1 fill only slots 1 and 2.
    while (e.MoveNext() && index < array.Length) {
      array.SetValue(WrapHelper(e.Current), index++);
    }
  }
  ///<summary>
  ///Create a typed enumerator for this collection.
  ///</summary>
  ///<returns>A typed enumerator for this collection.</returns>
  public System.Collections.Generic.IEnumerator<CloudStorageAccount> GetEnumerator() {
    // Each enumeration step builds a new CloudStorageAccount around the stored item, so repeated
    // reads give distinct wrapper objects.
    return new CloudStorageAccountEnumerator(m_List.GetEnumerator(), new App.Crypto.ObjectWrapper(Wrap));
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
      // The non-generic indexer wraps on read just like the typed one, so IList callers never see
      // the inner configuration type.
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
    // typed overload, which receives already wrapped items.
    System.Collections.IEnumerator e = m_List.GetEnumerator();
    while (e.MoveNext() && index < array.Length) {
      array.SetValue(WrapHelper(e.Current), index++);
    }
  }



  /// <summary>
  /// Already wrapped values pass through, so Wrap works on both raw and wrapped items. Any other
  /// type fails the cast with InvalidCastException.
  /// </summary>
  private static object Wrap(object o) {
    if(o is CloudStorageAccount) return o;
    return new CloudStorageAccount((App.Crypto.ClientConfig)o);
  }

  /// <summary>
  /// Any value that is neither the raw type nor a CloudStorageAccount throws InvalidCastException,
  /// which is how the non-generic setters reject foreign objects.
  /// </summary>
  private static object Unwrap(object o) {
    if(o is App.Crypto.ClientConfig) return o;
    return ((CloudStorageAccount)o).Unwrap();
  }

  ///<summary>
  ///Helper method to wrap an item.
  ///</summary>
  ///<param name='o'>Object to wrap, if not null.</param>
  ///<returns><c>null</c> if <i>o</i> is <c>null</c>, otherwise wrapped object.</returns>
  private object WrapHelper(object o) {
    // Null stays null in both directions, so stored nulls never reach the casts in Wrap and
    // Unwrap.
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
  public void AddRange(CloudStorageAccountList coll) {
    // Each item is cloned so the two lists share no entries. Add checks the read-only flag per
    // item, so a read-only target throws on the first item, and a null source item fails when
    // Clone is called on it.
    foreach (CloudStorageAccount r in coll) {
      Add((CloudStorageAccount)r.Clone());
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
  void System.Collections.Generic.ICollection<CloudStorageAccount>.Clear() { Clear(); }
  void System.Collections.IList.Clear() { Clear(); }

  // IList
  public bool IsFixedSize { get { return m_List.IsFixedSize; } }
  ///<summary>
  ///Indicates read-only status of the collection.
  ///</summary>
  ///<remarks>
  ///Attempting to modify a read-only collection will cause a <c>NotSupportedException</c> to be thrown.
  ///</remarks>
  public bool IsReadOnly { get { return readOnly; } }
  bool System.Collections.Generic.ICollection<CloudStorageAccount>.IsReadOnly { get { return IsReadOnly; } }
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
  void System.Collections.Generic.IList<CloudStorageAccount>.RemoveAt(int index) { RemoveAt(index); }
  ///<summary>
  ///Returns or sets the item at the specified index.
  ///</summary>
  ///<param name="index">The index of the item to return or set.</param>
  public CloudStorageAccount this[int index] {
    get {
      // The cast holds because Wrap returns a CloudStorageAccount for any stored non-null item.
      return (CloudStorageAccount)WrapHelper(m_List[index]);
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
      // The clone stores the unwrapped form of each cloned account, like the original list. A
      // null item throws here.
      al.Add(UnwrapHelper(this[i].Clone()));
    }
    return new CloudStorageAccountList(al, readOnly);
  }


  ///<summary>
  ///Returns an enumerator for this collection.
  ///</summary>
  ///<returns>An enumerator for this collection.</returns>
  System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() {
    // Non-generic enumeration uses the same Wrap delegate, so it yields the same wrapped items as
    // the typed enumerator.
    return new App.Crypto.WrappingEnumerator(m_List.GetEnumerator(), new App.Crypto.ObjectWrapper(Wrap));
  }

#region "Fields"
  /// <summary>
  /// The given list is kept by reference, not copied, so this list and its creator share one
  /// storage.
  /// </summary>
  internal CloudStorageAccountList(System.Collections.IList list, bool readOnly) {
    this.m_List = list;
    this.readOnly = readOnly;
  }
  private System.Collections.IList m_List;
  private bool readOnly = false;
#endregion

}
}
