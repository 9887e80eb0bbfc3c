/*
 * Binds ListingForwarder to UploadPart, FragmentState and PartState; every event is handled by the
 * inherited base code.
 */
using SharedCore;
using App.Crypto;

namespace App.Crypto {
	internal class BucketListForwarder : ListingForwarder<UploadPart, FragmentState, PartState>, IComponentSettings, IAsyncOperations, IAsyncComponent, IComponentConfig
	{
		public BucketListForwarder(TransferClient client) : base(client)
		{
		}
	}
}
