/*
 * Reports resource-listing callbacks as directory entries on the sink, with resource type 1
 * marking a folder and modifiedTime as the time text. Entries are forwarded when no provider is
 * set and dropped while the provider is refreshing. Metadata callbacks produce no report.
 */
using SharedCore;
using App.Crypto;

namespace App.Crypto {
	using System;

	internal class ResourceForwarder : EventForwarder, IBoxEvents, IAsyncComponent, IComponentConfig
	{
		private FileListingCache provider;

		public ResourceForwarder(TransferClient client) : base(client)
		{
		}

		public void SetResourceSource(FileListingCache source)
		{
			provider = source;
		}

		override protected internal bool IsSuppressed()
		{
			return provider != null && !provider.IsProgressActive();
		}

		public void FireMetadataList(System.String name, System.String value, int valueType, System.String containerScope, System.String containerSchema, System.String resourceId)
		{
		}

		public void FireResourceList(System.String id, System.String name, System.String description, int resourceType, System.String createdTime, System.String modifiedTime, long size, System.String versionId, System.String eTag, System.String hash, bool trashed, System.String sharedLink)
		{
			// Only the size and modifiedTime of the entry reach the sink.
			if (sink != null && (provider == null || !provider.IsRefreshing))
			{
				sink.ReportDirListing(name, resourceType == 1, size, modifiedTime, "");
			}
		}
	}
}
