using System;
using System.Collections;

namespace nsoftware.ZenleRix {
  // The public types of the Googledrive component: its records (over the engine records that
  // App.Crypto.ComponentCore keeps), their lists, enums, error and event args, in the form of
  // the Dropbox ones.

  /// <summary>The numbers are the engine's resource types.</summary>
  public enum GDriveResourceTypes { grtFile = 0, grtFolder = 1 };
  /// <summary>The numbers are the engine's list scopes (Drive's corpora user, domain, drive, allDrives).</summary>
  public enum GoogledriveListResourcesScopes { lrsUser = 0, lrsDomain = 1, lrsDrive = 2, lrsAllDrives = 3 };
  /// <summary>As DropboxEncryptionAlgorithms; the numbers are passed to the engine as is.</summary>
  public enum GoogledriveEncryptionAlgorithms { eaAES = 0, eaTripleDES = 1, eaRC2 = 2, eaBlowfish = 3 };

  /// <summary>A Google Drive file or folder (stored by the engine as a ContactRecord).</summary>
  public class GDriveResource : ICloneable {
    private App.Crypto.ContactRecord m_rec;
    public GDriveResource() : this(new App.Crypto.ContactRecord()) { }
    internal GDriveResource(App.Crypto.ContactRecord rec) { m_rec = rec; }
    internal App.Crypto.ContactRecord Unwrap() { return m_rec; }
    public string Id { get { return m_rec.GetPrefixName(); } set { m_rec.SetPrefixName(value); } }
    public string Name { get { return m_rec.GetJobTitle(); } set { m_rec.SetJobTitle(value); } }
    /// <summary>The parents' ids, separated by commas.</summary>
    public string ParentIds { get { return m_rec.GetNickName(); } set { m_rec.SetNickName(value); } }
    public string MIMEType { get { return m_rec.GetMiddleName(); } }
    public string ViewLink { get { return m_rec.GetWebsiteUrl(); } }
    public GDriveResourceTypes Type { get { return (GDriveResourceTypes)m_rec.GetPriorityLevel(); } }
    public string CreatedTime { get { return m_rec.GetCompanyName(); } set { m_rec.SetCompanyName(value); } }
    public string ModifiedTime { get { return m_rec.GetDepartmentName(); } set { m_rec.SetDepartmentName(value); } }
    public long Size { get { return m_rec.GetStampValue(); } }
    public bool Trashed { get { return m_rec.GetIsArchived(); } }
    public object Clone() { return new GDriveResource((App.Crypto.ContactRecord)m_rec.Clone()); }
  }

  /// <summary>The Google Drive account (stored by the engine as a ScheduleRecord).</summary>
  public class GDriveAccount : ICloneable {
    private App.Crypto.ScheduleRecord m_rec;
    internal GDriveAccount(App.Crypto.ScheduleRecord rec) { m_rec = rec; }
    /// <summary>The storage limit in bytes; -1 when there is none.</summary>
    public long StorageQuota { get { return m_rec.GetStartTick(); } }
    public long StorageUsage { get { return m_rec.GetEndTick(); } }
    public object Clone() { return new GDriveAccount((App.Crypto.ScheduleRecord)m_rec.Clone()); }
  }

  /// <summary>A change of a resource or shared drive (stored by the engine as a NoteRecord).</summary>
  public class GDriveChange : ICloneable {
    private App.Crypto.NoteRecord m_rec;
    public GDriveChange() : this(new App.Crypto.NoteRecord()) { }
    internal GDriveChange(App.Crypto.NoteRecord rec) { m_rec = rec; }
    internal App.Crypto.NoteRecord Unwrap() { return m_rec; }
    public object Clone() { return new GDriveChange((App.Crypto.NoteRecord)m_rec.Clone()); }
  }

  /// <summary>A permission on a resource (stored by the engine as a MeasureRecord).</summary>
  public class GDrivePermission : ICloneable {
    private App.Crypto.MeasureRecord m_rec;
    public GDrivePermission() : this(new App.Crypto.MeasureRecord()) { }
    internal GDrivePermission(App.Crypto.MeasureRecord rec) { m_rec = rec; }
    internal App.Crypto.MeasureRecord Unwrap() { return m_rec; }
    public object Clone() { return new GDrivePermission((App.Crypto.MeasureRecord)m_rec.Clone()); }
  }

  /// <summary>A shared drive (stored by the engine as a SummaryRecord).</summary>
  public class GDriveSharedDrive : ICloneable {
    private App.Crypto.SummaryRecord m_rec;
    public GDriveSharedDrive() : this(new App.Crypto.SummaryRecord()) { }
    internal GDriveSharedDrive(App.Crypto.SummaryRecord rec) { m_rec = rec; }
    internal App.Crypto.SummaryRecord Unwrap() { return m_rec; }
    public object Clone() { return new GDriveSharedDrive((App.Crypto.SummaryRecord)m_rec.Clone()); }
  }

  public sealed class GDriveResourceList : RecordList<GDriveResource> {
    internal GDriveResourceList(IList list, bool readOnly) : base(list, readOnly,
      o => o is GDriveResource ? o : new GDriveResource((App.Crypto.ContactRecord)o),
      o => o is App.Crypto.ContactRecord ? o : ((GDriveResource)o).Unwrap()) { }
  }

  public sealed class GDriveChangeList : RecordList<GDriveChange> {
    internal GDriveChangeList(IList list, bool readOnly) : base(list, readOnly,
      o => o is GDriveChange ? o : new GDriveChange((App.Crypto.NoteRecord)o),
      o => o is App.Crypto.NoteRecord ? o : ((GDriveChange)o).Unwrap()) { }
  }

  public sealed class GDrivePermissionList : RecordList<GDrivePermission> {
    internal GDrivePermissionList(IList list, bool readOnly) : base(list, readOnly,
      o => o is GDrivePermission ? o : new GDrivePermission((App.Crypto.MeasureRecord)o),
      o => o is App.Crypto.MeasureRecord ? o : ((GDrivePermission)o).Unwrap()) { }
  }

  public sealed class GDriveSharedDriveList : RecordList<GDriveSharedDrive> {
    internal GDriveSharedDriveList(IList list, bool readOnly) : base(list, readOnly,
      o => o is GDriveSharedDrive ? o : new GDriveSharedDrive((App.Crypto.SummaryRecord)o),
      o => o is App.Crypto.SummaryRecord ? o : ((GDriveSharedDrive)o).Unwrap()) { }
  }

  public class ZenleRixGoogledriveException : ZenleRixException {
    public ZenleRixGoogledriveException() { }
    public ZenleRixGoogledriveException(string msg) : base(msg) { }
    public ZenleRixGoogledriveException(string msg, Exception e) : base(msg, e) { }
    internal ZenleRixGoogledriveException(App.Crypto.EngineException e) : base(e) { }
  }

  // The data of the Googledrive component's events, set by its Fire methods.
  public class GoogledriveAsyncCompletedEventArgs : System.EventArgs {
    internal string Charset;
    internal int _ErrorCode;
    public int ErrorCode { get { return _ErrorCode; } }
    internal string _Description;
    public string Description { get { return _Description; } }
  }
  public class GoogledriveChangeListEventArgs : System.EventArgs {
    internal string Charset;
    internal string _ResourceId;
    public string ResourceId { get { return _ResourceId; } }
    internal string _SharedDriveId;
    public string SharedDriveId { get { return _SharedDriveId; } }
    internal bool _Removed;
    public bool Removed { get { return _Removed; } }
    internal string _Time;
    public string Time { get { return _Time; } }
    internal int _ChangeType;
    public int ChangeType { get { return _ChangeType; } }
  }
  public class GoogledriveEndTransferEventArgs : System.EventArgs {
    internal string Charset;
    internal int _Direction;
    public int Direction { get { return _Direction; } }
  }
  public class GoogledriveErrorEventArgs : System.EventArgs {
    internal string Charset;
    internal int _ErrorCode;
    public int ErrorCode { get { return _ErrorCode; } }
    internal string _Description;
    public string Description { get { return _Description; } }
  }
  public class GoogledriveFragmentCompleteEventArgs : System.EventArgs {
    internal string Charset;
    internal int _FragmentNumber;
    public int FragmentNumber { get { return _FragmentNumber; } }
    internal int _FragmentCount;
    public int FragmentCount { get { return _FragmentCount; } }
    internal bool _Interrupt;
    public bool Interrupt { get { return _Interrupt; } set { _Interrupt = value; } }
  }
  public class GoogledriveHeaderEventArgs : System.EventArgs {
    internal string Charset;
    internal string _Field;
    public string Field { get { return _Field; } }
    internal string _Value;
    public string Value { get { return _Value; } }
  }
  public class GoogledriveLogEventArgs : System.EventArgs {
    internal string Charset;
    internal int _LogLevel;
    public int LogLevel { get { return _LogLevel; } }
    internal string _Message;
    public string Message { get { return _Message; } }
    internal string _LogType;
    public string LogType { get { return _LogType; } }
  }
  public class GoogledrivePermissionListEventArgs : System.EventArgs {
    internal string Charset;
    internal string _Id;
    public string Id { get { return _Id; } }
    internal int _Role;
    public int Role { get { return _Role; } }
    internal int _PermissionType;
    public int PermissionType { get { return _PermissionType; } }
    internal string _Email;
    public string Email { get { return _Email; } }
    internal string _Domain;
    public string Domain { get { return _Domain; } }
    internal bool _AllowFileDiscovery;
    public bool AllowFileDiscovery { get { return _AllowFileDiscovery; } }
  }
  public class GoogledriveProgressEventArgs : System.EventArgs {
    internal string Charset;
    internal int _Direction;
    public int Direction { get { return _Direction; } }
    internal long _BytesTransferred;
    public long BytesTransferred { get { return _BytesTransferred; } }
    internal long _TotalBytes;
    public long TotalBytes { get { return _TotalBytes; } }
    internal int _PercentDone;
    public int PercentDone { get { return _PercentDone; } }
  }
  public class GoogledriveResourceListEventArgs : System.EventArgs {
    internal string Charset;
    internal string _Id;
    public string Id { get { return _Id; } }
    internal string _Name;
    public string Name { get { return _Name; } }
    internal string _Extension;
    public string Extension { get { return _Extension; } }
    internal string _Description;
    public string Description { get { return _Description; } }
    internal int _ResourceType;
    public int ResourceType { get { return _ResourceType; } }
    internal string _SharedDriveId;
    public string SharedDriveId { get { return _SharedDriveId; } }
    internal string _CreatedTime;
    public string CreatedTime { get { return _CreatedTime; } }
    internal string _ModifiedTime;
    public string ModifiedTime { get { return _ModifiedTime; } }
    internal long _Size;
    public long Size { get { return _Size; } }
    internal bool _Trashed;
    public bool Trashed { get { return _Trashed; } }
  }
  public class GoogledriveSharedDriveListEventArgs : System.EventArgs {
    internal string Charset;
    internal string _Id;
    public string Id { get { return _Id; } }
    internal string _Name;
    public string Name { get { return _Name; } }
    internal string _CreatedTime;
    public string CreatedTime { get { return _CreatedTime; } }
    internal bool _Hidden;
    public bool Hidden { get { return _Hidden; } }
    internal int _Capabilities;
    public int Capabilities { get { return _Capabilities; } }
    internal int _Restrictions;
    public int Restrictions { get { return _Restrictions; } }
  }
  public class GoogledriveSSLServerAuthenticationEventArgs : System.EventArgs {
    internal string Charset;
    internal byte[] _CertEncodedB;
    public byte[] CertEncoded { get { return _CertEncodedB; } }
    internal string _CertSubject;
    public string CertSubject { get { return _CertSubject; } }
    internal string _CertIssuer;
    public string CertIssuer { get { return _CertIssuer; } }
    internal string _Status;
    public string Status { get { return _Status; } }
    internal bool _Accept;
    public bool Accept { get { return _Accept; } set { _Accept = value; } }
  }
  public class GoogledriveSSLStatusEventArgs : System.EventArgs {
    internal string Charset;
    internal string _Message;
    public string Message { get { return _Message; } }
  }
  public class GoogledriveStartTransferEventArgs : System.EventArgs {
    internal string Charset;
    internal int _Direction;
    public int Direction { get { return _Direction; } }
  }
  public class GoogledriveTransferEventArgs : System.EventArgs {
    internal string Charset;
    internal int _Direction;
    public int Direction { get { return _Direction; } }
    internal long _BytesTransferred;
    public long BytesTransferred { get { return _BytesTransferred; } }
    internal int _PercentDone;
    public int PercentDone { get { return _PercentDone; } }
    internal byte[] _TextB;
    public byte[] Text { get { return _TextB; } }
  }
}
