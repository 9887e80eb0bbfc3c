/*
 * Reports share and file-resource callbacks as directory entries on the sink. Entries are
 * forwarded when no provider is set and dropped while a set provider is probing. A provider set
 * through SetShareSource also mutes start, transfer and end events while its progress is inactive.
 */
using SharedCore;
using App.Crypto;

namespace App.Crypto {
	using System;

	internal class ShareForwarder : EventForwarder, IComponentCore, IAsyncComponent, IComponentConfig
	{
		private AzureFileProvider provider;

		public ShareForwarder(TransferClient client) : base(client)
		{
		}

		public void SetShareSource(AzureFileProvider source)
		{
			provider = source;
		}

		override protected internal bool IsSuppressed()
		{
			return provider != null && !provider.IsProgressActive();
		}

		public void FireResourceList(System.String name, System.String path, System.String share, int resourceType, System.String modifiedTime, long size, System.String eTag)
		{
			if (sink != null && (provider == null || !provider.IsProbing))
			{
				// The time text is sent empty for resources; resource type 1 marks a folder.
				sink.ReportDirListing(name, resourceType == 1, size, "", "");
			}
		}

		public void FireShareList(System.String name, System.String modifiedTime, System.String eTag, int quota)
		{
			if (sink != null && (provider == null || !provider.IsProbing))
			{
				// Shares are always folders with size zero and no time.
				sink.ReportDirListing(name, true, 0, "", "");
			}
		}
	}
}
