using System;
using System.Collections;

namespace nsoftware.ZenleRix {
  // The public types of the Amazons3, Googlestorage and Ibmstorage components: errors, enums, and the
  // bucket, object, part and metadata records (stored by the engine as UploadPart, FragmentState,
  // PartState and StringPair).

  public class ZenleRixAmazons3Exception : ZenleRixException {
    public ZenleRixAmazons3Exception() { }
    public ZenleRixAmazons3Exception(string msg) : base(msg) { }
    public ZenleRixAmazons3Exception(string msg, Exception e) : base(msg, e) { }
    internal ZenleRixAmazons3Exception(App.Crypto.EngineException e) : base(e) { }
  }
  public class ZenleRixGooglestorageException : ZenleRixException {
    public ZenleRixGooglestorageException() { }
    public ZenleRixGooglestorageException(string msg) : base(msg) { }
    public ZenleRixGooglestorageException(string msg, Exception e) : base(msg, e) { }
    internal ZenleRixGooglestorageException(App.Crypto.EngineException e) : base(e) { }
  }
  public class ZenleRixIbmstorageException : ZenleRixException {
    public ZenleRixIbmstorageException() { }
    public ZenleRixIbmstorageException(string msg) : base(msg) { }
    public ZenleRixIbmstorageException(string msg, Exception e) : base(msg, e) { }
    internal ZenleRixIbmstorageException(App.Crypto.EngineException e) : base(e) { }
  }

  /// <summary>The canned access policies; the numbers are the engine's (see TransferHandlerBase.AclNames).</summary>
  public enum Amazons3AccessPolicies { ptPrivate = 0, ptPublicRead = 1, ptPublicReadWrite = 2, ptAuthenticatedRead = 3, ptBucketOwnerRead = 4, ptBucketOwnerFullControl = 5 };
  public enum GooglestorageAccessPolicies { ptPrivate = 0, ptPublicRead = 1, ptPublicReadWrite = 2, ptAuthenticatedRead = 3, ptBucketOwnerRead = 4, ptBucketOwnerFullControl = 5 };
  public enum IbmstorageAccessPolicies { ptPrivate = 0, ptPublicRead = 1, ptPublicReadWrite = 2, ptAuthenticatedRead = 3, ptBucketOwnerRead = 4, ptBucketOwnerFullControl = 5 };
  /// <summary>0 never, 1 always, 2 only to the same scheme.</summary>
  public enum Amazons3FollowRedirects { frNever = 0, frAlways = 1, frSameScheme = 2 };
  public enum GooglestorageFollowRedirects { frNever = 0, frAlways = 1, frSameScheme = 2 };
  public enum IbmstorageFollowRedirects { frNever = 0, frAlways = 1, frSameScheme = 2 };
  /// <summary>As BoxEncryptionAlgorithms; the numbers are passed to the engine as is.</summary>
  public enum Amazons3EncryptionAlgorithms { eaAES = 0, eaTripleDES = 1, eaRC2 = 2, eaBlowfish = 3 };
  public enum GooglestorageEncryptionAlgorithms { eaAES = 0, eaTripleDES = 1, eaRC2 = 2, eaBlowfish = 3 };
  public enum IbmstorageEncryptionAlgorithms { eaAES = 0, eaTripleDES = 1, eaRC2 = 2, eaBlowfish = 3 };

  /// <summary>A bucket (stored by the engine as an UploadPart).</summary>
  public class S3Bucket : ICloneable {
    private App.Crypto.UploadPart m_rec;
    public S3Bucket() : this(new App.Crypto.UploadPart()) { }
    internal S3Bucket(App.Crypto.UploadPart rec) { m_rec = rec; }
    internal App.Crypto.UploadPart Unwrap() { return m_rec; }
    public string Name { get { return m_rec.GetName(); } }
    public string CreationDate { get { return m_rec.GetCreationDate(); } }
    public string OwnerId { get { return m_rec.GetOwnerId(); } }
    public string OwnerName { get { return m_rec.GetOwnerName(); } }
    public object Clone() { return new S3Bucket((App.Crypto.UploadPart)m_rec.Clone()); }
  }

  /// <summary>An object, object version or multipart upload (stored by the engine as a FragmentState).</summary>
  public class S3Object : ICloneable {
    private App.Crypto.FragmentState m_rec;
    public S3Object() : this(new App.Crypto.FragmentState()) { }
    public S3Object(string name) : this(new App.Crypto.FragmentState()) { m_rec.SetName(name); }
    internal S3Object(App.Crypto.FragmentState rec) { m_rec = rec; }
    internal App.Crypto.FragmentState Unwrap() { return m_rec; }
    public string Name { get { return m_rec.GetName(); } set { m_rec.SetName(value); } }
    public string ETag { get { return m_rec.GetETag(); } }
    public long Size { get { return m_rec.GetSize(); } }
    public string LastModified { get { return m_rec.GetLastModified(); } }
    public string OwnerId { get { return m_rec.GetOwnerId(); } }
    public string OwnerName { get { return m_rec.GetOwnerName(); } }
    public string UploadId { get { return m_rec.GetUploadId(); } }
    public string VersionId { get { return m_rec.GetVersionId(); } }
    public bool LatestVersion { get { return m_rec.GetLatestVersion(); } }
    public bool Deleted { get { return m_rec.GetDeleted(); } }
    public object Clone() { return new S3Object((App.Crypto.FragmentState)m_rec.Clone()); }
  }

  /// <summary>A Google Cloud Storage bucket (stored by the engine as an UploadPart).</summary>
  public class GStorageBucket : ICloneable {
    private App.Crypto.UploadPart m_rec;
    public GStorageBucket() : this(new App.Crypto.UploadPart()) { }
    internal GStorageBucket(App.Crypto.UploadPart rec) { m_rec = rec; }
    internal App.Crypto.UploadPart Unwrap() { return m_rec; }
    public string Name { get { return m_rec.GetName(); } }
    public string CreationDate { get { return m_rec.GetCreationDate(); } }
    public string OwnerId { get { return m_rec.GetOwnerId(); } }
    public string OwnerName { get { return m_rec.GetOwnerName(); } }
    public object Clone() { return new GStorageBucket((App.Crypto.UploadPart)m_rec.Clone()); }
  }

  /// <summary>A Google Cloud Storage object (stored by the engine as a FragmentState); Name is settable for ComposeObjects.</summary>
  public class GStorageObject : ICloneable {
    private App.Crypto.FragmentState m_rec;
    public GStorageObject() : this(new App.Crypto.FragmentState()) { }
    public GStorageObject(string name) : this(new App.Crypto.FragmentState()) { m_rec.SetName(name); }
    internal GStorageObject(App.Crypto.FragmentState rec) { m_rec = rec; }
    internal App.Crypto.FragmentState Unwrap() { return m_rec; }
    public string Name { get { return m_rec.GetName(); } set { m_rec.SetName(value); } }
    public string ETag { get { return m_rec.GetETag(); } }
    public long Size { get { return m_rec.GetSize(); } }
    public string LastModified { get { return m_rec.GetLastModified(); } }
    public string OwnerId { get { return m_rec.GetOwnerId(); } }
    public string OwnerName { get { return m_rec.GetOwnerName(); } }
    public string VersionId { get { return m_rec.GetVersionId(); } }
    public bool LatestVersion { get { return m_rec.GetLatestVersion(); } }
    public bool Deleted { get { return m_rec.GetDeleted(); } }
    public object Clone() { return new GStorageObject((App.Crypto.FragmentState)m_rec.Clone()); }
  }

  /// <summary>A part of a multipart upload (stored by the engine as a PartState).</summary>
  public class S3Part : ICloneable {
    private App.Crypto.PartState m_rec;
    public S3Part() : this(new App.Crypto.PartState()) { }
    internal S3Part(App.Crypto.PartState rec) { m_rec = rec; }
    internal App.Crypto.PartState Unwrap() { return m_rec; }
    public int PartNumber { get { return m_rec.GetPartNumber(); } }
    public string ObjectName { get { return m_rec.GetObjectName(); } }
    public string ETag { get { return m_rec.GetETag(); } }
    public long Size { get { return m_rec.GetSize(); } }
    public string LastModified { get { return m_rec.GetLastModified(); } }
    public object Clone() { return new S3Part((App.Crypto.PartState)m_rec.Clone()); }
  }

  /// <summary>A metadata name and value (stored by the engine as a StringPair).</summary>
  public class S3Metadata : ICloneable {
    private App.Crypto.StringPair m_rec;
    public S3Metadata() : this(new App.Crypto.StringPair()) { }
    public S3Metadata(string name, string value) : this(new App.Crypto.StringPair(name, value)) { }
    internal S3Metadata(App.Crypto.StringPair rec) { m_rec = rec; }
    internal App.Crypto.StringPair Unwrap() { return m_rec; }
    public string Name { get { return m_rec.GetFirst(); } set { m_rec.SetFirst(value); } }
    public string Value { get { return m_rec.GetSecond(); } set { m_rec.SetSecond(value); } }
    public object Clone() { return new S3Metadata((App.Crypto.StringPair)m_rec.Clone()); }
  }

  public sealed class S3BucketList : RecordList<S3Bucket> {
    internal S3BucketList(IList list, bool readOnly) : base(list, readOnly,
      o => o is S3Bucket ? o : new S3Bucket((App.Crypto.UploadPart)o),
      o => o is App.Crypto.UploadPart ? o : ((S3Bucket)o).Unwrap()) { }
  }
  public sealed class S3ObjectList : RecordList<S3Object> {
    internal S3ObjectList(IList list, bool readOnly) : base(list, readOnly,
      o => o is S3Object ? o : new S3Object((App.Crypto.FragmentState)o),
      o => o is App.Crypto.FragmentState ? o : ((S3Object)o).Unwrap()) { }
  }
  public sealed class S3PartList : RecordList<S3Part> {
    internal S3PartList(IList list, bool readOnly) : base(list, readOnly,
      o => o is S3Part ? o : new S3Part((App.Crypto.PartState)o),
      o => o is App.Crypto.PartState ? o : ((S3Part)o).Unwrap()) { }
  }
  public sealed class S3MetadataList : RecordList<S3Metadata> {
    internal S3MetadataList(IList list, bool readOnly) : base(list, readOnly,
      o => o is S3Metadata ? o : new S3Metadata((App.Crypto.StringPair)o),
      o => o is App.Crypto.StringPair ? o : ((S3Metadata)o).Unwrap()) { }
  }
  public sealed class GStorageBucketList : RecordList<GStorageBucket> {
    internal GStorageBucketList(IList list, bool readOnly) : base(list, readOnly,
      o => o is GStorageBucket ? o : new GStorageBucket((App.Crypto.UploadPart)o),
      o => o is App.Crypto.UploadPart ? o : ((GStorageBucket)o).Unwrap()) { }
  }
  public sealed class GStorageObjectList : RecordList<GStorageObject> {
    internal GStorageObjectList(IList list, bool readOnly) : base(list, readOnly,
      o => o is GStorageObject ? o : new GStorageObject((App.Crypto.FragmentState)o),
      o => o is App.Crypto.FragmentState ? o : ((GStorageObject)o).Unwrap()) { }
  }
}
