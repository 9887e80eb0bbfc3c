using System;
using SharedCore;

namespace nsoftware.ZenleRix {

  /// <summary>
  /// One instance per share link, with every field read-only to the host.
  /// </summary>
  public class SharefileLinkListEventArgs : EventArgs {

    internal string Charset;

    /// <summary>
    /// The id of the share link.
    /// </summary>
/// <remarks>
  /// The id of the share link
  /// </remarks>
    internal string _Id;
    public string Id {
      get { return _Id; }
    }

    /// <summary>
    /// An optional title set at creation of the share link.
    /// </summary>
/// <remarks>
  /// An optional title set at creation of the share link.
  /// </remarks>
    internal string _Title;
    public string Title {
      get { return _Title; }
    }

    /// <summary>
    /// The URL of the share link.
    /// </summary>
/// <remarks>
  /// The URL for the share link.
  /// </remarks>
    internal string _URL;
    public string URL {
      get { return _URL; }
    }

    /// <summary>
    /// The type of share link.
    /// </summary>
/// <remarks>
  /// The type of the sharing link. One of the following: File, FileUpload, Folder, FolderUpload.
  /// </remarks>
    internal int _LinkType;
    /// <summary>
    /// Plain int codes; the remarks name four link types, but nothing here limits the value to
    /// them.
    /// </summary>
    public int LinkType {
      get { return _LinkType; }
    }

    /// <summary>
    /// The access level of the share link.
    /// </summary>
/// <remarks>
  /// The access level of the share link: view, download or upload.
  /// </remarks>
    internal int _AccessLevel;
    /// <summary>
    /// Plain int code for view, download or upload, and it is not checked here.
    /// </summary>
    public int AccessLevel {
      get { return _AccessLevel; }
    }

    /// <summary>
    /// The expiration date of the share link.
    /// </summary>
/// <remarks>
  /// The expiration date of the share link.
  /// </remarks>
    internal string _ExpirationDate;
    public string ExpirationDate {
      get { return _ExpirationDate; }
    }

    /// <summary>
    /// The creation date of the share link.
    /// </summary>
/// <remarks>
  /// The creation date of the share link.
  /// </remarks>
    internal string _CreationDate;
    public string CreationDate {
      get { return _CreationDate; }
    }

    /// <summary>
    /// Whether the shared item is view-only.
    /// </summary>
/// <remarks>
  /// Whether the shared item is view-only.
  /// </remarks>
    internal bool _IsViewOnly;
    public bool IsViewOnly {
      get { return _IsViewOnly; }
    }

    /// <summary>
    /// The max number of downloads allowed.
    /// </summary>
/// <remarks>
  /// The max number of downloads allowed.
  /// </remarks>
    internal int _MaxDownloads;
    /// <summary>
    /// Together with TotalDownloads, this lets the host see how many downloads are left; no rule
    /// about zero or a limit is applied in this class.
    /// </summary>
    public int MaxDownloads {
      get { return _MaxDownloads; }
    }

    /// <summary>
    /// The total number of downloads that have occurred.
    /// </summary>
/// <remarks>
  /// The total number of downloads that have occurred.
  /// </remarks>
    internal int _TotalDownloads;
    public int TotalDownloads {
      get { return _TotalDownloads; }
    }

    /// <summary>
    /// Whether to send a notification on access.
    /// </summary>
/// <remarks>
  /// Whether to send a notification on access.
  /// </remarks>
    internal bool _NotifyOnAccess;
    public bool NotifyOnAccess {
      get { return _NotifyOnAccess; }
    }

    
    public SharefileLinkListEventArgs(){}
  }
}
