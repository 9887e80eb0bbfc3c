using System;
using System.Collections;
using System.Collections.Generic;

namespace nsoftware.ZenleRix {
  /// <summary>A name/value query parameter (stored by the engine as a StringPair).</summary>
  public class QueryParam : ICloneable {
    private App.Crypto.StringPair m_rec;
    public QueryParam() : this(new App.Crypto.StringPair()) { }
    public QueryParam(string name, string value) : this() { Name = name; Value = value; }
    internal QueryParam(App.Crypto.StringPair rec) { m_rec = rec; }
    internal App.Crypto.StringPair Unwrap() { return m_rec; }
    public string Name { get { return m_rec.GetFirst(); } set { m_rec.SetFirst(value); } }
    public string Value { get { return m_rec.GetSecond(); } set { m_rec.SetSecond(value); } }
    public object Clone() { return new QueryParam((App.Crypto.StringPair)m_rec.Clone()); }
  }

  /// <summary>The numbers are the engine's resource types.</summary>
  public enum BoxResourceTypes { brtFile = 0, brtFolder = 1 };

  /// <summary>A Box file or folder (stored by the engine as an ObjectMetadata).</summary>
  public class BoxResource : ICloneable {
    private App.Crypto.ObjectMetadata m_rec;
    public BoxResource() : this(new App.Crypto.ObjectMetadata()) { }
    internal BoxResource(App.Crypto.ObjectMetadata rec) { m_rec = rec; }
    internal App.Crypto.ObjectMetadata Unwrap() { return m_rec; }
    public string Id { get { return m_rec.GetChecksum(); } set { m_rec.SetChecksum(value); } }
    public string Name { get { return m_rec.GetTag(); } set { m_rec.SetTag(value); } }
    public string ParentId { get { return m_rec.GetUrl(); } set { m_rec.SetUrl(value); } }
    public BoxResourceTypes Type { get { return (BoxResourceTypes)m_rec.GetFlags(); } set { m_rec.SetFlags((int)value); } }
    public string CreatedTime { get { return m_rec.GetDescription(); } }
    public string ModifiedTime { get { return m_rec.GetHash(); } }
    public string ClientModifiedTime { get { return m_rec.GetDisplayName(); } }
    public long Size { get { return m_rec.GetTimestamp(); } }
    public object Clone() { return new BoxResource((App.Crypto.ObjectMetadata)m_rec.Clone()); }
  }

  /// <summary>The Box account (stored by the engine as a TransferState).</summary>
  public class BoxAccount : ICloneable {
    private App.Crypto.TransferState m_rec;
    public BoxAccount() : this(new App.Crypto.TransferState()) { }
    internal BoxAccount(App.Crypto.TransferState rec) { m_rec = rec; }
    internal App.Crypto.TransferState Unwrap() { return m_rec; }
    public long TotalSpace { get { return m_rec.GetTotalBytes(); } }
    public long UsedSpace { get { return m_rec.GetModifiedTicks(); } }
    public object Clone() { return new BoxAccount((App.Crypto.TransferState)m_rec.Clone()); }
  }

  /// <summary>A Box metadata entry (stored by the engine as a ListingFilter).</summary>
  public class BoxMetadata : ICloneable {
    private App.Crypto.ListingFilter m_rec;
    public BoxMetadata() : this(new App.Crypto.ListingFilter()) { }
    internal BoxMetadata(App.Crypto.ListingFilter rec) { m_rec = rec; }
    internal App.Crypto.ListingFilter Unwrap() { return m_rec; }
    public object Clone() { return new BoxMetadata((App.Crypto.ListingFilter)m_rec.Clone()); }
  }

  /// <summary>The numbers are the engine's resource types.</summary>
  public enum DropboxResourceTypes { rtFile = 0, rtFolder = 1, rtUnknown = 2 };
  /// <summary>The numbers are the engine's account types.</summary>
  public enum DropboxAccountTypes { atBasic = 0, atPro = 1, atBusiness = 2 };

  /// <summary>The numbers are the engine's download types (0 to 2).</summary>
  public enum DropboxDownloadTypes { ddtFileContent = 0, ddtThumbnail = 1, ddtFilePreviewWithMedia = 2 };
  /// <summary>The numbers are the engine's search modes (0 or 1).</summary>
  public enum DropboxSearchKinds { dskActive = 0, dskDeleted = 1 };
  /// <summary>As BoxEncryptionAlgorithms; the numbers are passed to the engine as is.</summary>
  public enum DropboxEncryptionAlgorithms { eaAES = 0, eaTripleDES = 1, eaRC2 = 2, eaBlowfish = 3 };

  /// <summary>A Dropbox file or folder (stored by the engine as an AccountRecord).</summary>
  public class DropboxResource : ICloneable {
    private App.Crypto.AccountRecord m_rec;
    public DropboxResource() : this(new App.Crypto.AccountRecord()) { }
    internal DropboxResource(App.Crypto.AccountRecord rec) { m_rec = rec; }
    internal App.Crypto.AccountRecord Unwrap() { return m_rec; }
    public string Id { get { return m_rec.GetShortLabel(); } }
    public string Name { get { return m_rec.GetCodeLabel(); } }
    public string Path { get { return m_rec.GetKeyLabel(); } }
    public DropboxResourceTypes Type { get { return (DropboxResourceTypes)m_rec.GetRevision(); } }
    public string ModifiedTime { get { return m_rec.GetLongLabel(); } }
    public string ClientModifiedTime { get { return m_rec.GetFirstLabel(); } }
    public long Size { get { return m_rec.GetCreatedStamp(); } }
    public bool Deleted { get { return m_rec.GetIsActive(); } }
    public object Clone() { return new DropboxResource((App.Crypto.AccountRecord)m_rec.Clone()); }
  }

  /// <summary>A Dropbox shared link (stored by the engine as a ListingRecord).</summary>
  public class DropboxSharedLink : ICloneable {
    private App.Crypto.ListingRecord m_rec;
    public DropboxSharedLink() : this(new App.Crypto.ListingRecord()) { }
    internal DropboxSharedLink(App.Crypto.ListingRecord rec) { m_rec = rec; }
    internal App.Crypto.ListingRecord Unwrap() { return m_rec; }
    public object Clone() { return new DropboxSharedLink((App.Crypto.ListingRecord)m_rec.Clone()); }
  }

  /// <summary>The Dropbox account (stored by the engine as a ProfileRecord).</summary>
  public class DropboxAccount : ICloneable {
    private App.Crypto.ProfileRecord m_rec;
    internal DropboxAccount(App.Crypto.ProfileRecord rec) { m_rec = rec; }
    public DropboxAccountTypes Type { get { return (DropboxAccountTypes)m_rec.GetFlagCount(); } }
    public long TotalSpace { get { return m_rec.GetThirdCount(); } }
    public long UsedSpace { get { return m_rec.GetLastStamp(); } }
    public object Clone() { return new DropboxAccount((App.Crypto.ProfileRecord)m_rec.Clone()); }
  }

  /// <summary>
  /// A typed, live view of an engine list: items are wrapped into the public type when read and
  /// unwrapped to the engine record when stored (the pattern of BoxResourceList).
  /// </summary>
  public abstract class RecordList<T> : IList<T>, IList where T : class, ICloneable {
    private IList m_List;
    private bool readOnly;
    private App.Crypto.ObjectWrapper wrap, unwrap;
    internal RecordList(IList list, bool readOnly, App.Crypto.ObjectWrapper wrap, App.Crypto.ObjectWrapper unwrap) {
      m_List = list; this.readOnly = readOnly; this.wrap = wrap; this.unwrap = unwrap;
    }
    private object W(object o) { return o == null ? null : wrap(o); }
    private object U(object o) { return o == null ? null : unwrap(o); }
    private void Check() { if (readOnly) throw new NotSupportedException("Operation prohibited: list is read-only."); }

    public T this[int index] { get { return (T)W(m_List[index]); } set { Check(); m_List[index] = U(value); } }
    object IList.this[int index] { get { return W(m_List[index]); } set { Check(); m_List[index] = U(value); } }
    public int Count { get { return m_List.Count; } }
    public bool IsReadOnly { get { return readOnly; } }
    public bool IsFixedSize { get { return m_List.IsFixedSize; } }
    public bool IsSynchronized { get { return m_List.IsSynchronized; } }
    public object SyncRoot { get { return m_List.SyncRoot; } }
    public void Add(T value) { Check(); m_List.Add(U(value)); }
    public int Add(object value) { Check(); return m_List.Add(U(value)); }
    public void Clear() { Check(); m_List.Clear(); }
    public bool Contains(T value) { return m_List.Contains(U(value)); }
    public bool Contains(object value) { return m_List.Contains(U(value)); }
    public int IndexOf(T value) { return m_List.IndexOf(U(value)); }
    public int IndexOf(object value) { return m_List.IndexOf(U(value)); }
    public void Insert(int index, T value) { Check(); m_List.Insert(index, U(value)); }
    public void Insert(int index, object value) { Check(); m_List.Insert(index, U(value)); }
    public bool Remove(T value) { Check(); bool had = m_List.Contains(U(value)); m_List.Remove(U(value)); return had; }
    public void Remove(object value) { Check(); m_List.Remove(U(value)); }
    public void RemoveAt(int index) { Check(); m_List.RemoveAt(index); }
    public void CopyTo(T[] array, int index) { for (int i = 0; i < Count && index < array.Length; i++) array[index++] = this[i]; }
    public void CopyTo(Array array, int index) { for (int i = 0; i < Count && index < array.Length; i++) array.SetValue(this[i], index++); }
    public IEnumerator<T> GetEnumerator() { for (int i = 0; i < Count; i++) yield return this[i]; }
    IEnumerator IEnumerable.GetEnumerator() { return new App.Crypto.WrappingEnumerator(m_List.GetEnumerator(), wrap); }
  }

  public sealed class DropboxResourceList : RecordList<DropboxResource> {
    internal DropboxResourceList(IList list, bool readOnly) : base(list, readOnly,
      o => o is DropboxResource ? o : new DropboxResource((App.Crypto.AccountRecord)o),
      o => o is App.Crypto.AccountRecord ? o : ((DropboxResource)o).Unwrap()) { }
  }

  public sealed class DropboxSharedLinkList : RecordList<DropboxSharedLink> {
    internal DropboxSharedLinkList(IList list, bool readOnly) : base(list, readOnly,
      o => o is DropboxSharedLink ? o : new DropboxSharedLink((App.Crypto.ListingRecord)o),
      o => o is App.Crypto.ListingRecord ? o : ((DropboxSharedLink)o).Unwrap()) { }
  }
}
