using System;
using SharedCore;

namespace nsoftware.ZenleRix {

  /// <summary>
  /// One instance per listed user, with every field read-only to the host.
  /// </summary>
  public class SharefileUserListEventArgs : EventArgs {

    internal string Charset;

    /// <summary>
    /// The Id of the user.
    /// </summary>
/// <remarks>
  /// The Id of the user.
  /// </remarks>
    internal string _Id;
    public string Id {
      get { return _Id; }
    }

    /// <summary>
    /// The first name of the user.
    /// </summary>
/// <remarks>
  /// The first name of the user.
  /// </remarks>
    internal string _FirstName;
    public string FirstName {
      get { return _FirstName; }
    }

    /// <summary>
    /// The last name of the user.
    /// </summary>
/// <remarks>
  /// The last name of the user.
  /// </remarks>
    internal string _LastName;
    public string LastName {
      get { return _LastName; }
    }

    /// <summary>
    /// The company of the user.
    /// </summary>
/// <remarks>
  /// Company of the user.
  /// </remarks>
    internal string _Company;
    public string Company {
      get { return _Company; }
    }

    /// <summary>
    /// The email of the user.
    /// </summary>
/// <remarks>
  /// The email of the user is returned in this property.
  /// </remarks>
    internal string _Email;
    public string Email {
      get { return _Email; }
    }

    /// <summary>
    /// The creation date of the user.
    /// </summary>
/// <remarks>
  /// The creation date of the user is returned in this property.
  /// </remarks>
    internal string _CreationDate;
    /// <summary>
    /// Stored as a string that is not parsed, like the other date fields in these classes.
    /// </summary>
    public string CreationDate {
      get { return _CreationDate; }
    }

    
    public SharefileUserListEventArgs(){}
  }
}
