/*
 * Binds the generic ListingForwarder to UploadPart, FragmentState and PartState; all event
 * handling is inherited unchanged.
 */
using SharedCore;
using App.Crypto;

namespace App.Crypto {
	internal class ArchiveListForwarder : ListingForwarder<UploadPart, FragmentState, PartState>, ICloudComponent4, IAsyncOperations, IAsyncComponent, IComponentConfig
	{
		public ArchiveListForwarder(TransferClient client) : base(client)
		{
		}
	}
}
