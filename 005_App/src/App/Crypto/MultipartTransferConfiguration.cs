/*
 * Configures a transfer handler for the backend that the base class knows by the code 7, using the
 * base settings, entry and part types directly. Property lookups reject five names with error 202
 * and pass every other name to the base class. When the owner implements IStorageComponent,
 * fragment-complete and part-list callbacks are forwarded to it; otherwise they are dropped.
 */
using System;
using System.Runtime;
using SharedCore;
using App.Crypto;

namespace App.Crypto
{
  internal class MultipartTransferConfiguration : TransferHandlerBase<UploadPart, FragmentState, PartState>
  {
    private IStorageComponent storageComponent;

    private SharedCore.ObjectList accessOptions = new SharedCore.ObjectList();
    private SharedCore.ObjectList transferOptions = new SharedCore.ObjectList();
    private SharedCore.ObjectList uploadOptions = new SharedCore.ObjectList();

    public MultipartTransferConfiguration(Object owner, Object config) : base(owner, config, 7 /* HadoopFileSystem */)
    {
      // Any other kind of owner leaves storageComponent null, and then both event wrappers below
      // do nothing.
      if (owner is IStorageComponent)
        storageComponent = (IStorageComponent)owner; // keep a reference to the owning component
      else
        storageComponent = null;
    }

    protected internal override UploadPart CreateSettings()
    {
      return new UploadPart();
    }

    protected internal override FragmentState CreateEntry()
    {
      return new FragmentState();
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
    /// No property is handled locally; the rejected names throw before the base class sees them.
    /// </summary>
    protected internal override string GetPropertyValue(ArgumentReader reader)
    {
      if (reader.IsName("EnableTransferAcceleration") ||
        reader.IsName("UseTransferAcceleration") ||
        reader.IsName("ProductToken") ||
        reader.IsName("UserToken") ||
        reader.IsName("UseServerSideEncryption"))
      {
        throw new EngineException(202, "Unknown config property name \"" + reader.GetName() + "\".");
      }
      else
      {
        return base.GetPropertyValue(reader);
      }
    }

    /// <summary>
    /// The cancel array is passed by reference, so any value the handler writes into it is visible
    /// to the caller afterwards.
    /// </summary>
    public override void OnFragmentComplete(int fragment, int fragmentCount, bool[] cancel) // FragmentComplete event wrapper
    {
      if (storageComponent != null)
        storageComponent.FireFragmentComplete(fragment, fragmentCount, cancel);
    }

    public override void OnPartList(int partNumber, string name, string etag, long size, string lastModified, string owner, string storageClass) // PartList event wrapper
    {
      if (storageComponent != null)
        storageComponent.FirePartList(partNumber, name, etag, size, lastModified, owner, storageClass);
    }
  }
}
