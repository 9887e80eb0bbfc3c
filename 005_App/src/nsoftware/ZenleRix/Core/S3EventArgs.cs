using System;

namespace nsoftware.ZenleRix {
  // The data of the Amazons3, Googlestorage and Ibmstorage events, set by their Fire methods;
  // written in the form of the Dropbox event args.

  public class Amazons3BucketListEventArgs : System.EventArgs {
    internal string Charset;
    internal string _BucketName;
    public string BucketName { get { return _BucketName; } }
    internal string _CreationDate;
    public string CreationDate { get { return _CreationDate; } }
    internal string _OwnerId;
    public string OwnerId { get { return _OwnerId; } }
    internal string _OwnerName;
    public string OwnerName { get { return _OwnerName; } }
  }
  public class Amazons3EndTransferEventArgs : System.EventArgs {
    internal string Charset;
    internal int _Direction;
    public int Direction { get { return _Direction; } }
  }
  public class Amazons3ErrorEventArgs : System.EventArgs {
    internal string Charset;
    internal int _ErrorCode;
    public int ErrorCode { get { return _ErrorCode; } }
    internal string _Description;
    public string Description { get { return _Description; } }
  }
  public class Amazons3FragmentCompleteEventArgs : System.EventArgs {
    internal string Charset;
    internal int _FragmentNumber;
    public int FragmentNumber { get { return _FragmentNumber; } }
    internal int _FragmentCount;
    public int FragmentCount { get { return _FragmentCount; } }
    internal bool _Interrupt;
    public bool Interrupt { get { return _Interrupt; } set { _Interrupt = value; } }
  }
  public class Amazons3HeaderEventArgs : System.EventArgs {
    internal string Charset;
    internal string _Field;
    public string Field { get { return _Field; } }
    internal string _Value;
    public string Value { get { return _Value; } }
  }
  public class Amazons3LogEventArgs : System.EventArgs {
    internal string Charset;
    internal int _LogLevel;
    public int LogLevel { get { return _LogLevel; } }
    internal string _Message;
    public string Message { get { return _Message; } }
    internal string _LogType;
    public string LogType { get { return _LogType; } }
  }
  public class Amazons3MetadataListEventArgs : System.EventArgs {
    internal string Charset;
    internal string _Name;
    public string Name { get { return _Name; } }
    internal string _Value;
    public string Value { get { return _Value; } }
  }
  public class Amazons3ObjectListEventArgs : System.EventArgs {
    internal string Charset;
    internal string _ObjectName;
    public string ObjectName { get { return _ObjectName; } }
    internal string _LastModified;
    public string LastModified { get { return _LastModified; } }
    internal long _Size;
    public long Size { get { return _Size; } }
    internal string _ETag;
    public string ETag { get { return _ETag; } }
    internal string _OwnerId;
    public string OwnerId { get { return _OwnerId; } }
    internal string _OwnerName;
    public string OwnerName { get { return _OwnerName; } }
    internal string _UploadId;
    public string UploadId { get { return _UploadId; } }
    internal string _VersionId;
    public string VersionId { get { return _VersionId; } }
    internal bool _LatestVersion;
    public bool LatestVersion { get { return _LatestVersion; } }
    internal bool _Deleted;
    public bool Deleted { get { return _Deleted; } }
  }
  public class Amazons3PartListEventArgs : System.EventArgs {
    internal string Charset;
    internal int _PartNumber;
    public int PartNumber { get { return _PartNumber; } }
    internal string _ObjectName;
    public string ObjectName { get { return _ObjectName; } }
    internal string _LastModified;
    public string LastModified { get { return _LastModified; } }
    internal long _Size;
    public long Size { get { return _Size; } }
    internal string _ETag;
    public string ETag { get { return _ETag; } }
    internal string _OwnerId;
    public string OwnerId { get { return _OwnerId; } }
    internal string _OwnerName;
    public string OwnerName { get { return _OwnerName; } }
  }
  public class Amazons3PrefixListEventArgs : System.EventArgs {
    internal string Charset;
    internal string _Prefix;
    public string Prefix { get { return _Prefix; } }
  }
  public class Amazons3ProgressEventArgs : System.EventArgs {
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
  public class Amazons3SSLServerAuthenticationEventArgs : System.EventArgs {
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
  public class Amazons3SSLStatusEventArgs : System.EventArgs {
    internal string Charset;
    internal string _Message;
    public string Message { get { return _Message; } }
  }
  public class Amazons3StartTransferEventArgs : System.EventArgs {
    internal string Charset;
    internal int _Direction;
    public int Direction { get { return _Direction; } }
  }
  public class Amazons3TransferEventArgs : System.EventArgs {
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
  public class Amazons3AsyncCompletedEventArgs : System.EventArgs {
    internal int _ErrorCode;
    public int ErrorCode { get { return _ErrorCode; } }
    internal string _Description;
    public string Description { get { return _Description; } }
  }
  public class GooglestorageBucketListEventArgs : System.EventArgs {
    internal string Charset;
    internal string _BucketName;
    public string BucketName { get { return _BucketName; } }
    internal string _CreationDate;
    public string CreationDate { get { return _CreationDate; } }
    internal string _OwnerId;
    public string OwnerId { get { return _OwnerId; } }
    internal string _OwnerName;
    public string OwnerName { get { return _OwnerName; } }
  }
  public class GooglestorageEndTransferEventArgs : System.EventArgs {
    internal string Charset;
    internal int _Direction;
    public int Direction { get { return _Direction; } }
  }
  public class GooglestorageErrorEventArgs : System.EventArgs {
    internal string Charset;
    internal int _ErrorCode;
    public int ErrorCode { get { return _ErrorCode; } }
    internal string _Description;
    public string Description { get { return _Description; } }
  }
  public class GooglestorageHeaderEventArgs : System.EventArgs {
    internal string Charset;
    internal string _Field;
    public string Field { get { return _Field; } }
    internal string _Value;
    public string Value { get { return _Value; } }
  }
  public class GooglestorageLogEventArgs : System.EventArgs {
    internal string Charset;
    internal int _LogLevel;
    public int LogLevel { get { return _LogLevel; } }
    internal string _Message;
    public string Message { get { return _Message; } }
    internal string _LogType;
    public string LogType { get { return _LogType; } }
  }
  public class GooglestorageMetadataListEventArgs : System.EventArgs {
    internal string Charset;
    internal string _Name;
    public string Name { get { return _Name; } }
    internal string _Value;
    public string Value { get { return _Value; } }
  }
  public class GooglestorageObjectListEventArgs : System.EventArgs {
    internal string Charset;
    internal string _ObjectName;
    public string ObjectName { get { return _ObjectName; } }
    internal string _LastModified;
    public string LastModified { get { return _LastModified; } }
    internal long _Size;
    public long Size { get { return _Size; } }
    internal string _ETag;
    public string ETag { get { return _ETag; } }
    internal string _OwnerId;
    public string OwnerId { get { return _OwnerId; } }
    internal string _OwnerName;
    public string OwnerName { get { return _OwnerName; } }
    internal string _UploadId;
    public string UploadId { get { return _UploadId; } }
    internal string _VersionId;
    public string VersionId { get { return _VersionId; } }
    internal bool _LatestVersion;
    public bool LatestVersion { get { return _LatestVersion; } }
    internal bool _Deleted;
    public bool Deleted { get { return _Deleted; } }
  }
  public class GooglestoragePrefixListEventArgs : System.EventArgs {
    internal string Charset;
    internal string _Prefix;
    public string Prefix { get { return _Prefix; } }
  }
  public class GooglestorageProgressEventArgs : System.EventArgs {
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
  public class GooglestorageSSLServerAuthenticationEventArgs : System.EventArgs {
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
  public class GooglestorageSSLStatusEventArgs : System.EventArgs {
    internal string Charset;
    internal string _Message;
    public string Message { get { return _Message; } }
  }
  public class GooglestorageStartTransferEventArgs : System.EventArgs {
    internal string Charset;
    internal int _Direction;
    public int Direction { get { return _Direction; } }
  }
  public class GooglestorageTransferEventArgs : System.EventArgs {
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
  public class GooglestorageAsyncCompletedEventArgs : System.EventArgs {
    internal int _ErrorCode;
    public int ErrorCode { get { return _ErrorCode; } }
    internal string _Description;
    public string Description { get { return _Description; } }
  }
  public class IbmstorageBucketListEventArgs : System.EventArgs {
    internal string Charset;
    internal string _BucketName;
    public string BucketName { get { return _BucketName; } }
    internal string _CreationDate;
    public string CreationDate { get { return _CreationDate; } }
    internal string _OwnerId;
    public string OwnerId { get { return _OwnerId; } }
    internal string _OwnerName;
    public string OwnerName { get { return _OwnerName; } }
  }
  public class IbmstorageEndTransferEventArgs : System.EventArgs {
    internal string Charset;
    internal int _Direction;
    public int Direction { get { return _Direction; } }
  }
  public class IbmstorageErrorEventArgs : System.EventArgs {
    internal string Charset;
    internal int _ErrorCode;
    public int ErrorCode { get { return _ErrorCode; } }
    internal string _Description;
    public string Description { get { return _Description; } }
  }
  public class IbmstorageFragmentCompleteEventArgs : System.EventArgs {
    internal string Charset;
    internal int _FragmentNumber;
    public int FragmentNumber { get { return _FragmentNumber; } }
    internal int _FragmentCount;
    public int FragmentCount { get { return _FragmentCount; } }
    internal bool _Interrupt;
    public bool Interrupt { get { return _Interrupt; } set { _Interrupt = value; } }
  }
  public class IbmstorageHeaderEventArgs : System.EventArgs {
    internal string Charset;
    internal string _Field;
    public string Field { get { return _Field; } }
    internal string _Value;
    public string Value { get { return _Value; } }
  }
  public class IbmstorageLogEventArgs : System.EventArgs {
    internal string Charset;
    internal int _LogLevel;
    public int LogLevel { get { return _LogLevel; } }
    internal string _Message;
    public string Message { get { return _Message; } }
    internal string _LogType;
    public string LogType { get { return _LogType; } }
  }
  public class IbmstorageMetadataListEventArgs : System.EventArgs {
    internal string Charset;
    internal string _Name;
    public string Name { get { return _Name; } }
    internal string _Value;
    public string Value { get { return _Value; } }
  }
  public class IbmstorageObjectListEventArgs : System.EventArgs {
    internal string Charset;
    internal string _ObjectName;
    public string ObjectName { get { return _ObjectName; } }
    internal string _LastModified;
    public string LastModified { get { return _LastModified; } }
    internal long _Size;
    public long Size { get { return _Size; } }
    internal string _ETag;
    public string ETag { get { return _ETag; } }
    internal string _OwnerId;
    public string OwnerId { get { return _OwnerId; } }
    internal string _OwnerName;
    public string OwnerName { get { return _OwnerName; } }
    internal string _UploadId;
    public string UploadId { get { return _UploadId; } }
    internal string _VersionId;
    public string VersionId { get { return _VersionId; } }
    internal bool _LatestVersion;
    public bool LatestVersion { get { return _LatestVersion; } }
    internal bool _Deleted;
    public bool Deleted { get { return _Deleted; } }
  }
  public class IbmstoragePartListEventArgs : System.EventArgs {
    internal string Charset;
    internal int _PartNumber;
    public int PartNumber { get { return _PartNumber; } }
    internal string _ObjectName;
    public string ObjectName { get { return _ObjectName; } }
    internal string _LastModified;
    public string LastModified { get { return _LastModified; } }
    internal long _Size;
    public long Size { get { return _Size; } }
    internal string _ETag;
    public string ETag { get { return _ETag; } }
    internal string _OwnerId;
    public string OwnerId { get { return _OwnerId; } }
    internal string _OwnerName;
    public string OwnerName { get { return _OwnerName; } }
  }
  public class IbmstoragePrefixListEventArgs : System.EventArgs {
    internal string Charset;
    internal string _Prefix;
    public string Prefix { get { return _Prefix; } }
  }
  public class IbmstorageProgressEventArgs : System.EventArgs {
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
  public class IbmstorageSSLServerAuthenticationEventArgs : System.EventArgs {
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
  public class IbmstorageSSLStatusEventArgs : System.EventArgs {
    internal string Charset;
    internal string _Message;
    public string Message { get { return _Message; } }
  }
  public class IbmstorageStartTransferEventArgs : System.EventArgs {
    internal string Charset;
    internal int _Direction;
    public int Direction { get { return _Direction; } }
  }
  public class IbmstorageTransferEventArgs : System.EventArgs {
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
  public class IbmstorageAsyncCompletedEventArgs : System.EventArgs {
    internal int _ErrorCode;
    public int ErrorCode { get { return _ErrorCode; } }
    internal string _Description;
    public string Description { get { return _Description; } }
  }
}
