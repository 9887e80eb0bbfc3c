/*
 * Reports bucket and file listing callbacks as directory entries on the sink, with file names made
 * relative to the provider's prefix. Bucket entries are forwarded even when no provider is set,
 * but file entries only after SetFileSource; both are dropped while the provider is listing. App
 * key, metadata and part callbacks produce no report.
 */
using SharedCore;
using App.Crypto;

namespace App.Crypto {
	using System;

	internal class FileForwarder : EventForwarder, IClientEvents, IAsyncComponent, IComponentConfig
	{
		private S3BucketProvider provider;

		public FileForwarder(TransferClient client) : base(client)
		{
		}

		public void SetFileSource(S3BucketProvider source)
		{
			provider = source;
		}

		override protected internal bool IsSuppressed()
		{
			return provider != null && !provider.IsProgressActive();
		}

		public void FireAppKeyList(System.String keyId, System.String keyName, System.String capabilities, System.String allowedBucketId, System.String allowedPrefix, long expirationTime)
		{
		}

		public void FireBucketList(System.String id, System.String name, System.String kind, long revision)
		{
			if (sink != null && (provider == null || !provider.IsListing))
			{
				sink.ReportDirListing(name, true, 0, "", "");
			}
		}

		public void FireFileList(System.String id, System.String name, System.String bucketId, long size, System.String contentType, long createdTime, long modifiedTime, System.String kind, System.String sha1Hash)
		{
			if (sink != null && provider != null && !provider.IsListing)
			{
				TextBuffer basePrefix = new TextBuffer();
				basePrefix.SetValue(provider.GetPrefix());
				// A name equal to the whole prefix is not reported.
				if (basePrefix.EqualsValue(name))
				{
					return ;
				}

				// Folder status comes from kind being "folder", not from the name; only folders
				// lose a trailing slash, so a non-folder named "a/" keeps it.
				bool isFolder = kind.Equals("folder");
				if (isFolder && name.EndsWith("/", System.StringComparison.Ordinal))
				{
					name = ByteArrayHelper.SubstringRange(name, 0, name.Length - 1);
				}

				if (basePrefix.GetLength() > 0 && name.StartsWith(basePrefix.GetValue(), System.StringComparison.Ordinal))
				{
					name = ByteArrayHelper.SubstringFrom(name, basePrefix.GetLength());
				}
				// The time sent is createdTime as formatted by the provider; modifiedTime is not
				// used.
				sink.ReportDirListing(name, isFolder, size, provider.FormatTimestamp(createdTime), "");
			}
		}

		public void FireMetadataList(System.String bucketId, System.String fileId, System.String name, System.String value)
		{
		}

		public void FirePartList(int partNumber, System.String fileId, long size, long createdTime, System.String sha1Hash)
		{
		}
	}
}
