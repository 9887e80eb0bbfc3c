/*
 * Reports resource callbacks as directory entries on the sink, adding a normalized file name read
 * from the provider's configuration. SetDriveChangeSource must come first, because nothing is
 * reported while the provider is null, and entries are dropped while the provider is refreshing.
 * Change, permission and shared-drive callbacks produce no report.
 */
using SharedCore;
using App.Crypto;

namespace App.Crypto {
	using System;

	internal class SharedDriveForwarder : EventForwarder, ICloudComponent5, IAsyncComponent, IComponentConfig
	{
		private GoogleDriveProvider provider;

		public SharedDriveForwarder(TransferClient client) : base(client)
		{
		}

		public void SetDriveChangeSource(GoogleDriveProvider source)
		{
			provider = source;
		}

		override protected internal bool IsSuppressed()
		{
			return provider != null && !provider.IsProgressActive();
		}

		public void FireChangeList(System.String resourceId, System.String sharedDriveId, bool removed, System.String time, int changeType)
		{
		}

		public void FirePermissionList(System.String id, int role, int permissionType, System.String email, System.String domain, bool allowFileDiscovery)
		{
		}

		public void FireResourceList(System.String id, System.String name, System.String extension, System.String description, int resourceType, System.String sharedDriveId, System.String createdTime, System.String modifiedTime, long size, bool trashed)
		{
			if (sink != null && provider != null && !provider.IsRefreshing)
			{
				// Reads the setting for the last resource in the provider's list, so it matches
				// this entry only if the provider has already added it; with 5 resources the key
				// is "NormalizedFileName[4]".
				System.String normalizedName = provider.GetConfig("NormalizedFileName[" + (provider.GetResources().GetCount() - 1) + "]");
				sink.ReportDirListing(name, resourceType == 1, size, modifiedTime, normalizedName);
			}
		}

		public void FireSharedDriveList(System.String id, System.String name, System.String createdTime, bool hidden, int capabilities, int restrictions)
		{
		}
	}
}
