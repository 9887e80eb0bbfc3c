using System;
using System.Runtime;
using SharedCore;
using App.Crypto;

namespace App.Crypto
{
  /// <summary>
  /// Configuration for the Google Storage provider; accepts StorageClass, reports it by number and
  /// rejects config names that this provider does not accept.
  /// </summary>
  internal class CloudStorageConfiguration : TransferHandlerBase<ConnectionSettings, ResourceEntry, PartState>
  {
    const int StorageClassStandard = 1;
    const int StorageClassMultiRegional = 2;
    const int StorageClassRegional = 3;
    const int StorageClassNearline = 4;
    const int StorageClassColdline = 5;
    const string MultiRegionalName = "MULTI_REGIONAL";
    const string RegionalName = "REGIONAL";
    const string NearlineName = "NEARLINE";
    const string ColdlineName = "COLDLINE";
    SharedCore.ObjectList accessOptions = new SharedCore.ObjectList();
    SharedCore.ObjectList transferOptions = new SharedCore.ObjectList();
    SharedCore.ObjectList uploadOptions = new SharedCore.ObjectList();

    public CloudStorageConfiguration(Object owner, Object config) : base(owner, config, 2 /* GoogleStorage */)
    {
    }

    protected internal override ConnectionSettings CreateSettings()
    {
      return new ConnectionSettings();
    }

    protected internal override ResourceEntry CreateEntry()
    {
      return new ResourceEntry();
    }

    protected internal override PartState CreateItem()
    {
      return new PartState();
    }

    protected internal override SharedCore.ObjectList GetAccessOptions()
    {
      return accessOptions;
    }

    protected internal override SharedCore.ObjectList GetTransferOptions()
    {
      return transferOptions;
    }

    protected internal override SharedCore.ObjectList GetUploadOptions()
    {
      return uploadOptions;
    }

    /// <summary>
    /// Handles AccessKey, SecretKey and StorageClass here, throws for names this provider does not
    /// accept, and passes every other name to the base class.
    /// </summary>
    protected internal override string GetPropertyValue(ArgumentReader reader)
    {
      if (reader._0xB("AccessKey"))
      {
        if (reader._bVb())
          return _8XA();

        _OBA(reader._a4A());
      }
      else if (reader._0xB("SecretKey"))
      {
        if (reader._bVb())
          return _D1b();

        _aKB(reader._a4A());
      }
      else if (reader._0xB("StorageClass"))
      {
        if (reader._bVb())
          return GetStorageClass().ToString() ?? "";

        SetStorageClass(reader._LMb());
      }
      else if (reader._0xB("CopyPartRange") ||
        reader._0xB("EnableTransferAcceleration") ||
        reader._0xB("IncludePartMD5") ||
        reader._0xB("MaxParts") ||
        reader._0xB("PartNumberMarker") ||
        reader._0xB("ProductToken") ||
        reader._0xB("ResponseCacheControl") ||
        reader._0xB("ResponseContentDisposition") ||
        reader._0xB("ResponseContentEncoding") ||
        reader._0xB("ResponseContentLanguage") ||
        reader._0xB("ResponseContentType") ||
        reader._0xB("ResponseExpires") ||
        reader._0xB("SessionToken") ||
        reader._0xB("SimpleUploadLimit") ||
        reader._0xB("UserToken") ||
        reader._0xB("UseServerSideEncryption") ||
        reader._0xB("UseTransferAcceleration"))
      {
        throw new EngineException(202, "Unknown config property name \"" + reader._2lB() + "\".");
      }
      else
      {
        return base.GetPropertyValue(reader);
      }

      // Reached only after a set, since every read path above returns early.
      return "";
    }

    /// <summary>
    /// Maps the stored class name to its number; any name not listed, including an empty one, reads
    /// as StorageClassStandard (1).
    /// </summary>
    private int GetStorageClass()
    {
      if (_uQB.EqualsIgnoreCase(MultiRegionalName))
        return StorageClassMultiRegional;

      if (_uQB.EqualsIgnoreCase(RegionalName))
        return StorageClassRegional;

      if (_uQB.EqualsIgnoreCase(NearlineName))
        return StorageClassNearline;

      if (_uQB.EqualsIgnoreCase(ColdlineName))
        return StorageClassColdline;

      return StorageClassStandard;
    }

    /// <summary>
    /// Numbers outside 2 to 5, including 1, clear the stored name, and clearing it is how the
    /// standard class is recorded.
    /// </summary>
    private void SetStorageClass(int storageClass)
    {
      switch (storageClass)
      {
        case StorageClassMultiRegional:
          _uQB.Set(MultiRegionalName);
          break;

        case StorageClassRegional:
          _uQB.Set(RegionalName);
          break;

        case StorageClassNearline:
          _uQB.Set(NearlineName);
          break;

        case StorageClassColdline:
          _uQB.Set(ColdlineName);
          break;

        default:
          _uQB.Clear();
          break;
      }
    }

    /// <summary>
    /// Left empty, so part-list notifications are dropped for this provider.
    /// </summary>
    public override void OnPartList(int partNumber, string name, string etag, long size, string lastModified, string owner, string storageClass)
    {
    }
  }

  // Used internally to create instances of the necessary auxiliary classes
  internal class ConnectionSettings : UploadPart
  {
    public ConnectionSettings() : base()
    {
    }

    public ConnectionSettings(string first, string second, string third, string fourth) : base(first, second, third, fourth)
    {
    }
  }

  internal class ResourceEntry : FragmentState
  {
    public ResourceEntry() : base()
    {
    }

    /// <summary>
    /// Builds an entry that has only a name, with every other field left empty or zero.
    /// </summary>
    public ResourceEntry(string name) : this(name, "", 0, "", "", "", "")
    {
    }

    public ResourceEntry(string name, string etag, long size, string lastModified, string owner, string storageClass, string contentType) : base(name, etag, size, lastModified, owner, storageClass, contentType, "")
    {
    }
  }
}
