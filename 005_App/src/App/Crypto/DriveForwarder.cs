/*
 * Reports drive resource callbacks as directory entries on the sink, with resource type 1 marking
 * a folder; drive entries themselves produce no report. The provider set by SetDriveSource is not
 * needed for listing. It only mutes start, transfer and end events while its progress is inactive.
 */
using SharedCore;
using App.Crypto;

namespace App.Crypto {
	using System;

	internal class DriveForwarder : EventForwarder, ICloudComponent2, IAsyncComponent, IComponentConfig
	{
		private DirectoryListing provider;

		public DriveForwarder(TransferClient client) : base(client)
		{
		}

		public void SetDriveSource(DirectoryListing source)
		{
			provider = source;
		}

		override protected internal bool IsSuppressed()
		{
			return provider != null && !provider.IsProgressActive();
		}

		public void FireDriveList(System.String id, System.String name, System.String description, int driveType, System.String ownerId, System.String ownerName)
		{
		}

		public void FireResourceList(System.String id, System.String name, System.String path, System.String description, int resourceType, System.String createdTime, System.String modifiedTime, long size, System.String eTag, bool deleted)
		{
			if (sink != null)
			{
				sink.ReportDirListing(name, resourceType == 1, size, modifiedTime, "");
			}
		}
	}
}
