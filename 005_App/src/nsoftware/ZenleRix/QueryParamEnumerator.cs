/*
 * Adapts a non-generic enumerator into a typed QueryParam enumerator. MoveNext and Reset forward
 * to the inner enumerator. Each Current read passes the inner item through the stored wrap
 * delegate, except that null is returned as null.
 */
using System.Collections;
using System.Collections.Generic;

using App.Crypto;

namespace nsoftware.ZenleRix
{
  public class QueryParamEnumerator : IEnumerator<QueryParam>
  {
    private System.Collections.IEnumerator m_Enumerator;

    private ObjectWrapper Wrap;

    internal QueryParamEnumerator(System.Collections.IEnumerator enumerator, ObjectWrapper wrap)
    {
      this.m_Enumerator = enumerator;
      this.Wrap = wrap;
    }

    protected object WrapHelper(object o)
    {
      return (o != null) ? this.Wrap(o) : null;
    }

    public QueryParam Current
    {
      get { return (QueryParam)WrapHelper(m_Enumerator.Current); }
    }

    object IEnumerator.Current
    {
      get { return WrapHelper(m_Enumerator.Current); }
    }

    public bool MoveNext()
    {
      return m_Enumerator.MoveNext();
    }

    /// <summary>
    /// Whatever the inner enumerator does on Reset, including throwing, is what the caller gets.
    /// </summary>
    public void Reset()
    {
      m_Enumerator.Reset();
    }

    public void Dispose()
    {
      // Only clears the reference, so later calls on this enumerator throw NullReferenceException.
      m_Enumerator = null;
    }
  } // class QueryParamEnumerator
} // namespace 
