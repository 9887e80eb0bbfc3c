/*
 * Binds ListingForwarder to UploadPart, FragmentState and PartState; behaviour is inherited
 * without change.
 */
using SharedCore;
using App.Crypto;

namespace App.Crypto {
	internal class FileListForwarder : ListingForwarder<UploadPart, FragmentState, PartState>, IRuntimeComponent, IAsyncOperations, IAsyncComponent, IComponentConfig
	{
		public FileListForwarder(TransferClient client) : base(client)
		{
		}
	}
}
