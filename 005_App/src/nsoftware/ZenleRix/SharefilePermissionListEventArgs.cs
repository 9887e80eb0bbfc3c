using System;
using SharedCore;

namespace nsoftware.ZenleRix {

  /// <summary>
  /// One instance per user and folder pair, with each permission as its own read-only flag.
  /// </summary>
  public class SharefilePermissionListEventArgs : EventArgs {

    internal string Charset;

    /// <summary>
    /// The Id of the filesystem item.
    /// </summary>
/// <remarks>
  /// The Id of the filesystem item.
  /// </remarks>
    internal string _FolderId;
    /// <summary>
    /// The folder this set of flags belongs to, paired with UserId.
    /// </summary>
    public string FolderId {
      get { return _FolderId; }
    }

    /// <summary>
    /// The user id of the user with these permissions.
    /// </summary>
/// <remarks>
  /// The userId of the user with these permissions.
  /// </remarks>
    internal string _UserId;
    public string UserId {
      get { return _UserId; }
    }

    /// <summary>
    /// Allow the user to delete items.
    /// </summary>
/// <remarks>
  /// Allow the user to delete items.
  /// </remarks>
    internal bool _CanDelete;
    /// <summary>
    /// Each flag is copied over as it arrives, and this class never works one flag out from
    /// another.
    /// </summary>
    public bool CanDelete {
      get { return _CanDelete; }
    }

    /// <summary>
    /// Allow the user to download files.
    /// </summary>
/// <remarks>
  /// Allow the user to download files.
  /// </remarks>
    internal bool _CanDownload;
    public bool CanDownload {
      get { return _CanDownload; }
    }

    /// <summary>
    /// Allow the user to manage permissions.
    /// </summary>
/// <remarks>
  /// Allow the user to manage permissions.
  /// </remarks>
    internal bool _CanManagePermissions;
    public bool CanManagePermissions {
      get { return _CanManagePermissions; }
    }

    /// <summary>
    /// Allow the user to upload files.
    /// </summary>
/// <remarks>
  /// Allow the user to upload files.
  /// </remarks>
    internal bool _CanUpload;
    public bool CanUpload {
      get { return _CanUpload; }
    }

    /// <summary>
    /// Allow the user to view the folder.
    /// </summary>
/// <remarks>
  /// Allow the user to view the folder.
  /// </remarks>
    internal bool _CanView;
    public bool CanView {
      get { return _CanView; }
    }

    /// <summary>
    /// The user is the owner of the folder.
    /// </summary>
/// <remarks>
  /// The user is the owner of the folder.
  /// </remarks>
    internal bool _IsOwner;
    public bool IsOwner {
      get { return _IsOwner; }
    }

    /// <summary>
    /// The user will be notified on file downloads.
    /// </summary>
/// <remarks>
  /// The user will be notified on file downloads.
  /// </remarks>
    internal bool _NotifyOnDownload;
    public bool NotifyOnDownload {
      get { return _NotifyOnDownload; }
    }

    /// <summary>
    /// The user will be notified on file uploads.
    /// </summary>
/// <remarks>
  /// The user will be notified on file uploads.
  /// </remarks>
    internal bool _NotifyOnUpload;
    public bool NotifyOnUpload {
      get { return _NotifyOnUpload; }
    }

    
    public SharefilePermissionListEventArgs(){}
  }
}
