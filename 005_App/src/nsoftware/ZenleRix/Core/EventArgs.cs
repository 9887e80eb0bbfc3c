using System;

namespace nsoftware.ZenleRix {
  // The data of the Dropbox component's events, set by its Fire methods; written in the form of
  // the Box component's event args in Box.cs.

  public class DropboxAsyncCompletedEventArgs : System.EventArgs {
    internal string Charset;
    internal int _ErrorCode;
    public int ErrorCode { get { return _ErrorCode; } }
    internal string _Description;
    public string Description { get { return _Description; } }
  }
  public class DropboxEndTransferEventArgs : System.EventArgs {
    internal string Charset;
    internal int _Direction;
    public int Direction { get { return _Direction; } }
  }
  public class DropboxErrorEventArgs : System.EventArgs {
    internal string Charset;
    internal int _ErrorCode;
    public int ErrorCode { get { return _ErrorCode; } }
    internal string _Description;
    public string Description { get { return _Description; } }
  }
  public class DropboxFragmentCompleteEventArgs : System.EventArgs {
    internal string Charset;
    internal int _FragmentNumber;
    public int FragmentNumber { get { return _FragmentNumber; } }
    internal int _FragmentCount;
    public int FragmentCount { get { return _FragmentCount; } }
    internal bool _Interrupt;
    public bool Interrupt { get { return _Interrupt; } set { _Interrupt = value; } }
  }
  public class DropboxHeaderEventArgs : System.EventArgs {
    internal string Charset;
    internal string _Field;
    public string Field { get { return _Field; } }
    internal string _Value;
    public string Value { get { return _Value; } }
  }
  public class DropboxLogEventArgs : System.EventArgs {
    internal string Charset;
    internal int _LogLevel;
    public int LogLevel { get { return _LogLevel; } }
    internal string _Message;
    public string Message { get { return _Message; } }
    internal string _LogType;
    public string LogType { get { return _LogType; } }
  }
  public class DropboxProgressEventArgs : System.EventArgs {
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
  public class DropboxResourceListEventArgs : System.EventArgs {
    internal string Charset;
    internal string _Id;
    public string Id { get { return _Id; } }
    internal string _Name;
    public string Name { get { return _Name; } }
    internal string _Path;
    public string Path { get { return _Path; } }
    internal int _ResourceType;
    public int ResourceType { get { return _ResourceType; } }
    internal string _ModifiedTime;
    public string ModifiedTime { get { return _ModifiedTime; } }
    internal long _Size;
    public long Size { get { return _Size; } }
    internal int _AccessType;
    public int AccessType { get { return _AccessType; } }
    internal string _Revision;
    public string Revision { get { return _Revision; } }
    internal string _Hash;
    public string Hash { get { return _Hash; } }
    internal bool _Deleted;
    public bool Deleted { get { return _Deleted; } }
  }
  public class DropboxSharedLinkListEventArgs : System.EventArgs {
    internal string Charset;
    internal string _URL;
    public string URL { get { return _URL; } }
    internal string _Name;
    public string Name { get { return _Name; } }
    internal string _Id;
    public string Id { get { return _Id; } }
    internal string _Path;
    public string Path { get { return _Path; } }
    internal int _ResourceType;
    public int ResourceType { get { return _ResourceType; } }
    internal int _Visibility;
    public int Visibility { get { return _Visibility; } }
    internal string _Expires;
    public string Expires { get { return _Expires; } }
  }
  public class DropboxSSLServerAuthenticationEventArgs : System.EventArgs {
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
  public class DropboxSSLStatusEventArgs : System.EventArgs {
    internal string Charset;
    internal string _Message;
    public string Message { get { return _Message; } }
  }
  public class DropboxStartTransferEventArgs : System.EventArgs {
    internal string Charset;
    internal int _Direction;
    public int Direction { get { return _Direction; } }
  }
  public class DropboxTransferEventArgs : System.EventArgs {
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

  // The data of the Box component's *Completed events (Box.cs derives one class per method from it).
  public class BoxAsyncCompletedEventArgs : System.EventArgs {
    internal int _ErrorCode;
    public int ErrorCode { get { return _ErrorCode; } }
    internal string _Description;
    public string Description { get { return _Description; } }
  }
}
