/*
 * Generic base for listing forwarders whose handler is a TransferHandlerBase, turning bucket,
 * object and prefix callbacks into directory entries on the sink. Object and prefix names are made
 * relative to the handler's prefix, so SetFilter has to be called before those callbacks arrive.
 * Transfer events inherited from EventForwarder are muted while the handler's progress is
 * inactive.
 */
using SharedCore;
using App.Crypto;

namespace App.Crypto {
	using System;

	internal abstract class ListingForwarder<T0, T1, T2> : EventForwarder where T0 : UploadPart where T1 : FragmentState where T2 : PartState
	{
		private TransferHandlerBase<T0, T1, T2> handler;

		public ListingForwarder(TransferClient client) : base(client)
		{
		}

		public void SetFilter(TransferHandlerBase<T0, T1, T2> source)
		{
			handler = source;
		}

		override protected internal bool IsSuppressed()
		{
			return handler != null && !handler.IsProgressActive();
		}

		public void FireBucketList(System.String bucketName, System.String creationDate, System.String ownerId, System.String ownerName)
		{
			// Buckets are always folders of size zero, with the creation date sent as the time.
			if (sink != null)
			{
				sink.ReportDirListing(bucketName, true, 0, creationDate, "");
			}
		}

		public void FireMetadataList(System.String name, System.String value)
		{
		}

		public void FireObjectList(System.String objectName, System.String lastModified, long size, System.String eTag, System.String ownerId, System.String ownerName, System.String uploadId, System.String versionId, bool latestVersion, bool deleted)
		{
			if (sink != null)
			{
				TextBuffer basePrefix = new TextBuffer();
				basePrefix.SetValue(handler.GetPrefix());
				// An object whose name equals the whole prefix is not reported.
				if (basePrefix.EqualsValue(objectName))
				{
					return ;
				}

				// Example: with prefix "logs/", object "logs/2/" loses its slash to become folder
				// "logs/2" and is reported below as "2".
				bool isFolder = objectName.EndsWith("/", System.StringComparison.Ordinal);
				if (isFolder)
				{
					objectName = ByteArrayHelper.SubstringRange(objectName, 0, objectName.Length - 1);
				}

				if (basePrefix.GetLength() > 0 && objectName.StartsWith(basePrefix.GetValue(), System.StringComparison.Ordinal))
				{
					objectName = ByteArrayHelper.SubstringFrom(objectName, basePrefix.GetLength());
				}
				sink.ReportDirListing(objectName, isFolder, size, lastModified, "");
			}
		}

		public void FirePartList(int partNumber, System.String objectName, System.String lastModified, long size, System.String ETag, System.String ownerId, System.String ownerName)
		{
		}

		public void FirePrefixList(System.String prefix)
		{
			if (sink != null)
			{
				TextBuffer basePrefix = new TextBuffer();
				basePrefix.SetValue(handler.GetPrefix());
				if (basePrefix.EqualsValue(prefix))
				{
					return ;
				}

				bool isFolder = prefix.EndsWith("/", System.StringComparison.Ordinal);
				if (isFolder)
				{
					prefix = ByteArrayHelper.SubstringRange(prefix, 0, prefix.Length - 1);
				}

				if (basePrefix.GetLength() > 0 && prefix.StartsWith(basePrefix.GetValue(), System.StringComparison.Ordinal))
				{
					prefix = ByteArrayHelper.SubstringFrom(prefix, basePrefix.GetLength());
				}
				// Prefixes carry no size or time, so 0 and empty text are sent.
				sink.ReportDirListing(prefix, isFolder, 0, "", "");
			}
		}
	}
}
