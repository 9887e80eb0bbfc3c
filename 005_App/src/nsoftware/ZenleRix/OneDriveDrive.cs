using System;
using App.Crypto;

namespace nsoftware.ZenleRix {
/** 
  * The OneDriveDrive type.
  */
public class OneDriveDrive : System.ICloneable, System.IDisposable, IDescribableProps {
  /// <summary>
  /// Every property is get-only, so all values come from this core.
  /// </summary>
  private OneDriveDriveCore obj;
  /** @exclude */
  public OneDriveDrive() { 
    obj = new OneDriveDriveCore();
  }

  /** @exclude */
  internal OneDriveDrive(OneDriveDriveCore obj) { 
    // Adopts the core by reference; the wrapper and the caller share it, and Dispose here disposes
    // it.
    this.obj = obj;
  }

  internal OneDriveDriveCore Unwrap() { 
    return this.obj;
  }

  /**
    * The available space in a deleted state, in bytes.
    */
  [System.ComponentModel.DefaultValueAttribute(0)]
  public long DeletedSpace {
    get {
      try {
        return obj.GetDeletedSpace();
      }
      catch(EngineException e) {
        // Only EngineException is wrapped; other exceptions from the core propagate as thrown.
        throw new ZenleRixException(e);
      }
    }
  }

  /**
    * The description of the drive.
    */
  [System.ComponentModel.DefaultValueAttribute("")]
  public string Description {
    get {
      try {
        return obj.GetDescription();
      }
      catch(EngineException e) {
        throw new ZenleRixException(e);
      }
    }
  }

  /**
    * The ID of the drive.
    */
  [System.ComponentModel.DefaultValueAttribute("")]
  public string Id {
    get {
      try {
        return obj.GetId();
      }
      catch(EngineException e) {
        throw new ZenleRixException(e);
      }
    }
  }

  /**
    * The name of the drive.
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
  }

  /**
    * The ID of the user that owns this drive.
    */
  [System.ComponentModel.DefaultValueAttribute("")]
  public string OwnerId {
    get {
      try {
        return obj.GetOwnerId();
      }
      catch(EngineException e) {
        throw new ZenleRixException(e);
      }
    }
  }

  /**
    * The name of the user that owns this drive.
    */
  [System.ComponentModel.DefaultValueAttribute("")]
  public string OwnerName {
    get {
      try {
        return obj.GetOwnerName();
      }
      catch(EngineException e) {
        throw new ZenleRixException(e);
      }
    }
  }

  /**
    * The available space in a normal state, in bytes.
    */
  [System.ComponentModel.DefaultValueAttribute(0)]
  public long RemainingSpace {
    get {
      try {
        return obj.GetRemainingSpace();
      }
      catch(EngineException e) {
        throw new ZenleRixException(e);
      }
    }
  }

  /**
    * The state of the drive.
    */
  [System.ComponentModel.DefaultValueAttribute(OneDriveDriveStates.dsNormal)]
  public OneDriveDriveStates State {
    get {
      try {
        // The cast does not check the value, so a number with no named OneDriveDriveStates member
        // comes through as that raw number.
        return (OneDriveDriveStates)obj.GetState();
      }
      catch(EngineException e) {
        throw new ZenleRixException(e);
      }
    }
  }

  /**
    * The total space of the drive, in bytes.
    */
  [System.ComponentModel.DefaultValueAttribute(0)]
  public long TotalSpace {
    get {
      try {
        return obj.GetTotalSpace();
      }
      catch(EngineException e) {
        throw new ZenleRixException(e);
      }
    }
  }

  /**
    * The type of drive.
    */
  [System.ComponentModel.DefaultValueAttribute(OneDriveDriveTypes.oddtPersonal)]
  public OneDriveDriveTypes Type {
    get {
      try {
        // This is the same unchecked cast as State, onto OneDriveDriveTypes.
        return (OneDriveDriveTypes)obj.GetDriveType();
      }
      catch(EngineException e) {
        throw new ZenleRixException(e);
      }
    }
  }

  /**
    * The used space in the drive, in bytes.
    */
  [System.ComponentModel.DefaultValueAttribute(0)]
  public long UsedSpace {
    get {
      try {
        return obj.GetUsedSpace();
      }
      catch(EngineException e) {
        throw new ZenleRixException(e);
      }
    }
  }

  public void Dispose()
  {
    // A second call does nothing. Afterwards obj is null, so every property and Clone throws
    // NullReferenceException, not ZenleRixException.
    if(obj != null && obj is System.IDisposable)
      ((System.IDisposable)obj).Dispose();
    obj = null;
  }

  public object Clone()
  {
    // The core's Clone result is cast back to OneDriveDriveCore; any other type would throw
    // InvalidCastException here.
    return new OneDriveDrive((OneDriveDriveCore)this.obj.Clone());
  }

  [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
  public string[] GetDescriptiveProps()
  {
    // A disposed wrapper also lands on the fallback, since null fails the type test, and callers
    // get an empty array.
    if(obj is IDescribableProps)
      return ((IDescribableProps)obj).GetDescriptiveProps();
    return new string[0];
  }

  [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
  public bool GetShouldSerialize()
  {
    // Returns false after Dispose or when the core does not describe its properties.
    return obj is IDescribableProps && ((IDescribableProps)obj).GetShouldSerialize();
  }

} /* OneDriveDrive */
}
