/*
 * Adapts a non-generic enumerator into a typed AzureAccessPolicy enumerator. MoveNext and Reset
 * pass straight to the inner enumerator. Each read of Current runs the stored wrap delegate on the
 * inner item, and a null item is returned as null without calling the delegate.
 */
using System.Collections;
using System.Collections.Generic;

using App.Crypto;

namespace nsoftware.ZenleRix
{
  public class AzureAccessPolicyEnumerator : IEnumerator<AzureAccessPolicy>
  {
    private System.Collections.IEnumerator m_Enumerator;

    private ObjectWrapper Wrap;

    internal AzureAccessPolicyEnumerator(System.Collections.IEnumerator enumerator, ObjectWrapper wrap)
    {
      this.m_Enumerator = enumerator;
      this.Wrap = wrap;
    }

    protected object WrapHelper(object o)
    {
      return (o != null) ? this.Wrap(o) : null;
    }

    public AzureAccessPolicy Current
    {
      get { return (AzureAccessPolicy)WrapHelper(m_Enumerator.Current); }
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
    /// Only drops the inner reference, so any later MoveNext, Reset or Current call throws
    /// NullReferenceException.
    /// </summary>
    public void Dispose()
    {
      m_Enumerator = null;
    }
  } // class AzureAccessPolicyEnumerator
} // namespace 
