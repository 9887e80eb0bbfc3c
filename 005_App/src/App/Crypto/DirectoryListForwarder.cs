/*
 * Binds ListingForwarder to UploadPart, FragmentState and PartState and adds nothing beyond the
 * inherited forwarding.
 */
using SharedCore;
using App.Crypto;

namespace App.Crypto {
	internal class DirectoryListForwarder : ListingForwarder<UploadPart, FragmentState, PartState>, IStorageComponent, IAsyncOperations, IAsyncComponent, IComponentConfig
	{
		public DirectoryListForwarder(TransferClient client) : base(client)
		{
		}
	}
}
