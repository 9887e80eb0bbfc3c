/*
 * Binds ListingForwarder to ConnectionSettings, ResourceEntry and PartState; all event handling
 * comes from the base class.
 */
using SharedCore;
using App.Crypto;

namespace App.Crypto {
	internal class CloudListForwarder : ListingForwarder<ConnectionSettings, ResourceEntry, PartState>, ICloudLister, IAsyncOperations, IAsyncComponent, IComponentConfig
	{
		public CloudListForwarder(TransferClient client) : base(client)
		{
		}
	}
}
