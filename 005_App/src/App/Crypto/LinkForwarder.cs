/*
 * Reports resource-listing callbacks as directory entries on the sink, with resource type 1
 * marking a folder and the modification text passed through. Shared-link entries are ignored. A
 * provider set through SetLinkSource only mutes start, transfer and end events while its progress
 * is inactive.
 */
using SharedCore;
using App.Crypto;

namespace App.Crypto {
	using System;

	internal class LinkForwarder : EventForwarder, ICloudComponent, IAsyncComponent, IComponentConfig
	{
		private RootedProvider provider;

		public LinkForwarder(TransferClient client) : base(client)
		{
		}

		public void SetLinkSource(RootedProvider source)
		{
			provider = source;
		}

		override protected internal bool IsSuppressed()
		{
			return provider != null && !provider.IsProgressActive();
		}

		public void FireResourceList(System.String id, System.String name, System.String path, int resourceType, System.String modifiedTime, long size, int accessType, System.String revision, System.String hash, bool deleted)
		{
			if (sink != null)
			{
				sink.ReportDirListing(name, resourceType == 1, size, modifiedTime, "");
			}
		}

		public void FireSharedLinkList(System.String url, System.String name, System.String id, System.String path, int resourceType, int visibility, System.String expires)
		{
		}
	}
}
