using System;

namespace nsoftware.ZenleRix {
/// <summary>
/// Forwards movement to the inner enumerator and wraps each element on read through the delegate
/// supplied by the owning list.
/// </summary>
public class CloudStorageAccountEnumerator : System.Collections.Generic.IEnumerator<CloudStorageAccount>, System.Collections.IEnumerator, System.IDisposable {

  ///<summary>
  ///Helper method to wrap an item.
  ///</summary>
  ///<param name='o'>Object to wrap, if not null.</param>
  ///<returns><c>null</c> if <i>o</i> is <c>null</c>, otherwise wrapped object.</returns>
  protected object WrapHelper(object o) {
    if (o != null) return Wrap(o);
    return null;
  }

  ///<summary>
  ///Returns the current element.
  ///</summary>
  public CloudStorageAccount Current { get { return (CloudStorageAccount)WrapHelper(m_Enumerator.Current); } }
  object System.Collections.IEnumerator.Current { get { return WrapHelper(m_Enumerator.Current); } }
  ///<summary>
  ///Moves the enumerator to the next element of the collection.
  ///</summary>
  public bool MoveNext() {
    return m_Enumerator.MoveNext();
  }

  ///<summary>
  ///Sets the enumerator to its initial position, which is before the first element in the collection.
  ///</summary>
  public void Reset() {
    m_Enumerator.Reset();
  }
  ///<summary>
  ///Releases all resources used by this object.
  ///</summary>
  public void Dispose() {
    // After Dispose, any further MoveNext, Reset or Current throws NullReferenceException, because
    // the inner enumerator is dropped without being disposed.
    m_Enumerator = null;
  }

  internal CloudStorageAccountEnumerator(System.Collections.IEnumerator enumerator, App.Crypto.ObjectWrapper wrap) {
    m_Enumerator = enumerator;
    Wrap = wrap;
  }

  private System.Collections.IEnumerator m_Enumerator;
  private App.Crypto.ObjectWrapper Wrap;
}
}
