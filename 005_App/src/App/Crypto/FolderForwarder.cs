/*
 * Reports folder-listing callbacks as directory entries on the sink, with resource type 1 marking
 * a folder. A provider set through SetFolderSource is optional for listing. Once set, it mutes
 * start, transfer and end events whenever its progress is inactive.
 */
using SharedCore;
using App.Crypto;

namespace App.Crypto {
	using System;

	internal class FolderForwarder : EventForwarder, IFolderLister, IAsyncComponent, IComponentConfig
	{
		private DropboxProvider provider;

		public FolderForwarder(TransferClient client) : base(client)
		{
		}

		public void SetFolderSource(DropboxProvider source)
		{
			provider = source;
		}

		override protected internal bool IsSuppressed()
		{
			return provider != null && !provider.IsProgressActive();
		}

		public void FireResourceList(System.String name, System.String path, int resourceType, long modifiedTime, long accessTime, long size, System.String permission, System.String owner, System.String group, int replication)
		{
			if (sink != null)
			{
				// modifiedTime is numeric, so it is turned into text before reporting, by the provider when one is set.
				sink.ReportDirListing(name, resourceType == 1, size, provider != null ? provider.FormatTimestamp(modifiedTime) : modifiedTime.ToString(), "");
			}
		}
	}
}
