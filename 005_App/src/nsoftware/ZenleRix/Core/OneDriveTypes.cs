using System;

namespace nsoftware.ZenleRix {
  // The Onedrive component's public types: its error, enums, the resource record and the data of
  // its events, set by its Fire methods (in the form of the Dropbox ones in EventArgs.cs).

  public class ZenleRixOnedriveException : ZenleRixException {
    public ZenleRixOnedriveException() { }
    public ZenleRixOnedriveException(string msg) : base(msg) { }
    public ZenleRixOnedriveException(string msg, Exception e) : base(msg, e) { }
    internal ZenleRixOnedriveException(App.Crypto.EngineException e) : base(e) { }
  }

  /// <summary>The numbers are the engine's resource types.</summary>
  public enum OneDriveResourceTypes { rtFile = 0, rtFolder = 1 };
  /// <summary>Graph's quota states "normal", "nearing", "critical" and "exceeded", in that order.</summary>
  public enum OneDriveDriveStates { dsNormal = 0, dsNearing = 1, dsCritical = 2, dsExceeded = 3 };
  /// <summary>Graph's drive types "personal", "business" and "documentLibrary", in that order.</summary>
  public enum OneDriveDriveTypes { oddtPersonal = 0, oddtBusiness = 1, oddtDocumentLibrary = 2 };
  /// <summary>As DropboxEncryptionAlgorithms; the numbers are passed to the engine as is.</summary>
  public enum OnedriveEncryptionAlgorithms { eaAES = 0, eaTripleDES = 1, eaRC2 = 2, eaBlowfish = 3 };

  /// <summary>A OneDrive file or folder (stored by the engine as an ItemInfo).</summary>
  public class OneDriveResource : ICloneable {
    private App.Crypto.ItemInfo m_rec;
    public OneDriveResource() : this(new App.Crypto.ItemInfo()) { }
    internal OneDriveResource(App.Crypto.ItemInfo rec) { m_rec = rec; }
    internal App.Crypto.ItemInfo Unwrap() { return m_rec; }
    public string Id { get { return m_rec.Id; } set { m_rec.Id = value ?? ""; } }
    public string Name { get { return m_rec.Name; } set { m_rec.Name = value ?? ""; } }
    public string ParentId { get { return m_rec.ParentId; } set { m_rec.ParentId = value ?? ""; } }
    public OneDriveResourceTypes Type { get { return (OneDriveResourceTypes)m_rec.Type; } }
    public long Size { get { return m_rec.Size; } }
    public string CreatedTime { get { return m_rec.CreatedTime; } }
    public string ModifiedTime { get { return m_rec.ModifiedTime; } }
    public object Clone() { return new OneDriveResource((App.Crypto.ItemInfo)m_rec.Clone()); }
  }

  public class OnedriveAsyncCompletedEventArgs : System.EventArgs {
    internal string Charset;
    internal int _ErrorCode;
    public int ErrorCode { get { return _ErrorCode; } }
    internal string _Description;
    public string Description { get { return _Description; } }
  }
  public class OnedriveDriveListEventArgs : System.EventArgs {
    internal string Charset;
    internal string _Id;
    public string Id { get { return _Id; } }
    internal string _Name;
    public string Name { get { return _Name; } }
    internal string _Description;
    public string Description { get { return _Description; } }
    internal int _DriveType;
    public int DriveType { get { return _DriveType; } }
    internal string _OwnerId;
    public string OwnerId { get { return _OwnerId; } }
    internal string _OwnerName;
    public string OwnerName { get { return _OwnerName; } }
  }
  public class OnedriveEndTransferEventArgs : System.EventArgs {
    internal string Charset;
    internal int _Direction;
    public int Direction { get { return _Direction; } }
  }
  public class OnedriveErrorEventArgs : System.EventArgs {
    internal string Charset;
    internal int _ErrorCode;
    public int ErrorCode { get { return _ErrorCode; } }
    internal string _Description;
    public string Description { get { return _Description; } }
  }
  public class OnedriveFragmentCompleteEventArgs : System.EventArgs {
    internal string Charset;
    internal int _FragmentNumber;
    public int FragmentNumber { get { return _FragmentNumber; } }
    internal int _FragmentCount;
    public int FragmentCount { get { return _FragmentCount; } }
    internal bool _Interrupt;
    public bool Interrupt { get { return _Interrupt; } set { _Interrupt = value; } }
  }
  public class OnedriveHeaderEventArgs : System.EventArgs {
    internal string Charset;
    internal string _Field;
    public string Field { get { return _Field; } }
    internal string _Value;
    public string Value { get { return _Value; } }
  }
  public class OnedriveLogEventArgs : System.EventArgs {
    internal string Charset;
    internal int _LogLevel;
    public int LogLevel { get { return _LogLevel; } }
    internal string _Message;
    public string Message { get { return _Message; } }
    internal string _LogType;
    public string LogType { get { return _LogType; } }
  }
  public class OnedriveProgressEventArgs : System.EventArgs {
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
  public class OnedriveResourceListEventArgs : System.EventArgs {
    internal string Charset;
    internal string _Id;
    public string Id { get { return _Id; } }
    internal string _Name;
    public string Name { get { return _Name; } }
    internal string _Path;
    public string Path { get { return _Path; } }
    internal string _Description;
    public string Description { get { return _Description; } }
    internal int _ResourceType;
    public int ResourceType { get { return _ResourceType; } }
    internal string _CreatedTime;
    public string CreatedTime { get { return _CreatedTime; } }
    internal string _ModifiedTime;
    public string ModifiedTime { get { return _ModifiedTime; } }
    internal long _Size;
    public long Size { get { return _Size; } }
    internal string _ETag;
    public string ETag { get { return _ETag; } }
    internal bool _Deleted;
    public bool Deleted { get { return _Deleted; } }
  }
  public class OnedriveSSLServerAuthenticationEventArgs : System.EventArgs {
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
  public class OnedriveSSLStatusEventArgs : System.EventArgs {
    internal string Charset;
    internal string _Message;
    public string Message { get { return _Message; } }
  }
  public class OnedriveStartTransferEventArgs : System.EventArgs {
    internal string Charset;
    internal int _Direction;
    public int Direction { get { return _Direction; } }
  }
  public class OnedriveTransferEventArgs : System.EventArgs {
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
