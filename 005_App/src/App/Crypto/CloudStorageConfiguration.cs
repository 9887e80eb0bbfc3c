/*
 * Configures a transfer handler for the storage backend that the base class knows by the code 2.
 * It supplies that handler's settings, entry and part objects and three option lists. Property
 * access goes through GetPropertyValue: AccessKey, SecretKey and StorageClass are read or written
 * here, a fixed set of names is rejected with error 202, and every other name is passed to the
 * base class. The storage class is kept as text in storageClassName and converted to and from the
 * integer codes 1 to 5, with an empty or unknown name reported as standard.
 */
using System;
using System.Runtime;
using SharedCore;
using App.Crypto;

namespace App.Crypto
{
  internal class CloudStorageConfiguration : TransferHandlerBase<ConnectionSettings, ResourceEntry, PartState>
  {
    /// <summary>
    /// Integer codes used by the StorageClass property; codes 2 to 5 each map to one of the names
    /// below, and 1 stands for an empty name.
    /// </summary>
    const int StorageClassStandard = 1;
    const int StorageClassMultiRegional = 2;
    const int StorageClassRegional = 3;
    const int StorageClassNearline = 4;
    const int StorageClassColdline = 5;
    const string MultiRegionalName = "MULTI_REGIONAL";
    const string RegionalName = "REGIONAL";
    const string NearlineName = "NEARLINE";
    const string ColdlineName = "COLDLINE";
    /// <summary>
    /// Returned as-is by the three option getters, so callers receive these same instances each
    /// time.
    /// </summary>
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
    /// A query returns the current value; a set stores the reader's value and falls through to
    /// return an empty string. The names in the third branch throw error 202 here and never reach
    /// the base class.
    /// </summary>
    protected internal override string GetPropertyValue(ArgumentReader reader)
    {
      if (reader.IsName("AccessKey"))
      {
        if (reader.IsQuery())
          return GetAccessKey();

        SetAccessKey(reader.GetString());
      }
      else if (reader.IsName("SecretKey"))
      {
        if (reader.IsQuery())
          return GetSecretKey();

        SetSecretKey(reader.GetString());
      }
      else if (reader.IsName("StorageClass"))
      {
        if (reader.IsQuery())
          return GetStorageClass().ToString() ?? "";

        SetStorageClass(reader.GetInt());
      }
      else if (reader.IsName("CopyPartRange") ||
        reader.IsName("EnableTransferAcceleration") ||
        reader.IsName("IncludePartMD5") ||
        reader.IsName("MaxParts") ||
        reader.IsName("PartNumberMarker") ||
        reader.IsName("ProductToken") ||
        reader.IsName("ResponseCacheControl") ||
        reader.IsName("ResponseContentDisposition") ||
        reader.IsName("ResponseContentEncoding") ||
        reader.IsName("ResponseContentLanguage") ||
        reader.IsName("ResponseContentType") ||
        reader.IsName("ResponseExpires") ||
        reader.IsName("SessionToken") ||
        reader.IsName("SimpleUploadLimit") ||
        reader.IsName("UserToken") ||
        reader.IsName("UseServerSideEncryption") ||
        reader.IsName("UseTransferAcceleration"))
      {
        throw new EngineException(202, "Unknown config property name \"" + reader.GetName() + "\".");
      }
      else
      {
        return base.GetPropertyValue(reader);
      }

      return "";
    }

    /// <summary>
    /// Matching ignores case, so "nearline" gives 4; an empty or unrecognised name gives 1.
    /// </summary>
    private int GetStorageClass()
    {
      if (storageClassName.EqualsIgnoreCase(MultiRegionalName))
        return StorageClassMultiRegional;

      if (storageClassName.EqualsIgnoreCase(RegionalName))
        return StorageClassRegional;

      if (storageClassName.EqualsIgnoreCase(NearlineName))
        return StorageClassNearline;

      if (storageClassName.EqualsIgnoreCase(ColdlineName))
        return StorageClassColdline;

      return StorageClassStandard;
    }

    /// <summary>
    /// Any code other than 2 to 5, including 1 and values such as 0 or 9, clears the name, which
    /// GetStorageClass then reports as 1.
    /// </summary>
    private void SetStorageClass(int storageClass)
    {
      switch (storageClass)
      {
        case StorageClassMultiRegional:
          storageClassName.Set(MultiRegionalName);
          break;

        case StorageClassRegional:
          storageClassName.Set(RegionalName);
          break;

        case StorageClassNearline:
          storageClassName.Set(NearlineName);
          break;

        case StorageClassColdline:
          storageClassName.Set(ColdlineName);
          break;

        default:
          storageClassName.Clear();
          break;
      }
    }

    /// <summary>
    /// Part listings are ignored by this handler and raise no event.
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
    /// Delegates with empty strings and a size of zero for every field except the name.
    /// </summary>
    public ResourceEntry(string name) : this(name, "", 0, "", "", "", "")
    {
    }

    /// <summary>
    /// Supplies an empty string for the base constructor's last argument.
    /// </summary>
    public ResourceEntry(string name, string etag, long size, string lastModified, string owner, string storageClass, string contentType) : base(name, etag, size, lastModified, owner, storageClass, contentType, "")
    {
    }
  }
}
