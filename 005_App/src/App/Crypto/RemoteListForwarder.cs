/*
 * Binds ListingForwarder to FileEntry, FileHandle and FileOptions; every event is handled by the
 * inherited code.
 */
using SharedCore;
using App.Crypto;

namespace App.Crypto {
	internal class RemoteListForwarder : ListingForwarder<FileEntry, FileHandle, FileOptions>, ILicensedComponent, IAsyncOperations, IAsyncComponent, IComponentConfig
	{
		public RemoteListForwarder(TransferClient client) : base(client)
		{
		}
	}
}
