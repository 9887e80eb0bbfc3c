using System;
using SharedCore;

namespace nsoftware.ZenleRix {

  /// <summary>
  /// One instance per listed item, and every field is read-only to the host.
  /// </summary>
  public class SharefileItemListEventArgs : EventArgs {

    internal string Charset;

    /// <summary>
    /// The Id of the filesystem item.
    /// </summary>
/// <remarks>
  /// The Id of the item in the top folder
  /// </remarks>
    internal string _Id;
    public string Id {
      get { return _Id; }
    }

    /// <summary>
    /// The name of the filesystem item.
    /// </summary>
/// <remarks>
  /// The name of the item. 
  /// </remarks>
    internal string _Name;
    public string Name {
      get { return _Name; }
    }

    /// <summary>
    /// The path to the filesystem item.
    /// </summary>
/// <remarks>
  /// The path of the item.
  /// </remarks>
    internal string _Path;
    public string Path {
      get { return _Path; }
    }

    /// <summary>
    /// The first name of the user who created the item.
    /// </summary>
/// <remarks>
  /// The first name of the owner of the item.
  /// </remarks>
    internal string _CreatorFirstName;
    public string CreatorFirstName {
      get { return _CreatorFirstName; }
    }

    /// <summary>
    /// The last name of the user who created the item.
    /// </summary>
/// <remarks>
  /// The last name of the owner of the item.
  /// </remarks>
    internal string _CreatorLastName;
    public string CreatorLastName {
      get { return _CreatorLastName; }
    }

    /// <summary>
    /// The type of the item
    /// </summary>
/// <remarks>
  /// An integer denoting the type of the item in the folder. There are 2 different types <i>File</i>, <i>Folder</i>.
  /// </remarks>
    internal int _ItemType;
    /// <summary>
    /// Kept as a plain int although the remarks name only File and Folder, so the class does not
    /// check the value.
    /// </summary>
    public int ItemType {
      get { return _ItemType; }
    }

    /// <summary>
    /// The Id of the parent folder.
    /// </summary>
/// <remarks>
  /// The Id of the parent folder
  /// </remarks>
    internal string _ParentId;
    public string ParentId {
      get { return _ParentId; }
    }

    /// <summary>
    /// The description of the filesystem item.
    /// </summary>
/// <remarks>
  /// A description of the item is returned in this property.
  /// </remarks>
    internal string _Description;
    public string Description {
      get { return _Description; }
    }

    /// <summary>
    /// The expiration date of the filesystem item.
    /// </summary>
/// <remarks>
  /// The expiration date of the item is returned in this property.
  /// </remarks>
    internal string _ExpirationDate;
    /// <summary>
    /// Dates are passed on as strings and are not parsed here, so their format comes from where the
    /// value was filled in.
    /// </summary>
    public string ExpirationDate {
      get { return _ExpirationDate; }
    }

    /// <summary>
    /// The creation date of the filesystem item.
    /// </summary>
/// <remarks>
  /// The creation date of the item is returned in this property.
  /// </remarks>
    internal string _CreationDate;
    public string CreationDate {
      get { return _CreationDate; }
    }

    /// <summary>
    /// The size of the item.
    /// </summary>
/// <remarks>
  /// This is the size of the item in bytes.
  /// </remarks>
    internal long _Size;
    /// <summary>
    /// Kept as a long, so sizes beyond the int range survive unchanged.
    /// </summary>
    public long Size {
      get { return _Size; }
    }

    
    public SharefileItemListEventArgs(){}
  }
}
