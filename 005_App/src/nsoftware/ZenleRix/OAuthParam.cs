/*
 * Wraps an OAuthParamCore holding a name and a value, forwarding each property get and set to it
 * and rethrowing any EngineException as ZenleRixException. Dispose disposes the core when it is
 * disposable, and Clone wraps a clone of the core in a new instance. The internal constructor and
 * Unwrap pass cores into and out of the wrapper. The two IDescribableProps methods defer to the
 * core when it implements that interface.
 */
using System;
using App.Crypto;

namespace nsoftware.ZenleRix {
/** 
  * The OAuthParam type.
  */
public class OAuthParam : System.ICloneable, System.IDisposable, IDescribableProps {
  private OAuthParamCore obj;
  /** public constructor */
  public OAuthParam() { 
    obj = new OAuthParamCore();
  }
  public OAuthParam(string name, string value)
   { 
    obj = new OAuthParamCore(name,value);
  }

  /** @exclude */
  internal OAuthParam(OAuthParamCore obj) { 
    // Keeps the given reference instead of copying it, so changes made through either the caller's
    // core or this wrapper are seen by both.
    this.obj = obj;
  }

  internal OAuthParamCore Unwrap() { 
    return this.obj;
  }

  /**
    * The parameter name.
    */
  [System.ComponentModel.DefaultValueAttribute("")]
  public string Name {
    get {
      try {
        return obj.GetName();
      }
      catch(EngineException e) {
        throw new ZenleRixException(e);
      }
    }
    set {
      try {
        obj.SetName(value);
      }
      catch(EngineException e) {
        throw new ZenleRixException(e);
      }
    }
  }

  /**
    * The parameter value.
    */
  [System.ComponentModel.DefaultValueAttribute("")]
  public string Value {
    get {
      try {
        return obj.GetValue();
      }
      catch(EngineException e) {
        throw new ZenleRixException(e);
      }
    }
    set {
      try {
        obj.SetValue(value);
      }
      catch(EngineException e) {
        throw new ZenleRixException(e);
      }
    }
  }

  public void Dispose()
  {
    // Disposing twice does nothing. Afterwards obj is null, so properties and Clone throw
    // NullReferenceException rather than ZenleRixException.
    if(obj != null && obj is System.IDisposable)
      ((System.IDisposable)obj).Dispose();
    obj = null;
  }

  public object Clone()
  {
    return new OAuthParam((OAuthParamCore)this.obj.Clone());
  }

  [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
  public string[] GetDescriptiveProps()
  {
    if(obj is IDescribableProps)
      return ((IDescribableProps)obj).GetDescriptiveProps();
    // Returns an empty array rather than null when the core does not implement IDescribableProps.
    return new string[0];
  }

  [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
  public bool GetShouldSerialize()
  {
    return obj is IDescribableProps && ((IDescribableProps)obj).GetShouldSerialize();
  }

} /* OAuthParam */
}
