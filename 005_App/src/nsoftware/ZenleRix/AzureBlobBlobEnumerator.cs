/*
 * Adapts a non-generic enumerator into a typed AzureBlobBlob enumerator. Movement and reset go
 * straight to the inner enumerator. Current is mapped through the stored wrap delegate on every
 * read, and a null item stays null without a delegate call.
 */
using System.Collections;
using System.Collections.Generic;

using App.Crypto;

namespace nsoftware.ZenleRix
{
  public class AzureBlobBlobEnumerator : IEnumerator<AzureBlobBlob>
  {
    private System.Collections.IEnumerator m_Enumerator;

    private ObjectWrapper Wrap;

    internal AzureBlobBlobEnumerator(System.Collections.IEnumerator enumerator, ObjectWrapper wrap)
    {
      this.m_Enumerator = enumerator;
      this.Wrap = wrap;
    }

    protected object WrapHelper(object o)
    {
      return (o != null) ? this.Wrap(o) : null;
    }

    public AzureBlobBlob Current
    {
      get { return (AzureBlobBlob)WrapHelper(m_Enumerator.Current); }
    }

    object IEnumerator.Current
    {
      get { return WrapHelper(m_Enumerator.Current); }
    }

    public bool MoveNext()
    {
      return m_Enumerator.MoveNext();
    }

    public void Reset()
    {
      m_Enumerator.Reset();
    }

    /// <summary>
    /// Drops the inner reference only, so MoveNext, Reset or Current called after this throws
    /// NullReferenceException.
    /// </summary>
    public void Dispose()
    {
      m_Enumerator = null;
    }
  } // class AzureBlobBlobEnumerator
} // namespace 
