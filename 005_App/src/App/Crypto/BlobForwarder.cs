/*
 * Turns blob, container and prefix listing callbacks into directory entries on the TransferClient
 * sink, with blob and prefix names made relative to the provider's prefix. Blob and prefix entries
 * are reported only after SetBlobSource has been called, and only while the provider is not
 * probing; container entries need only the sink. The provider also mutes the inherited start,
 * transfer and end events whenever its progress is inactive.
 */
using SharedCore;
using App.Crypto;

namespace App.Crypto {
	using System;

	internal class BlobForwarder : EventForwarder, IComponentCore2, IAsyncComponent, IComponentConfig
	{
		private AzureBlobProvider provider;

		public BlobForwarder(TransferClient client) : base(client)
		{
		}

		public void SetBlobSource(AzureBlobProvider source)
		{
			provider = source;
		}

		override protected internal bool IsSuppressed()
		{
			return provider != null && !provider.IsProgressActive();
		}

		public void FireBlobList(System.String name, System.String container, int blobType, System.String snapshot, long contentLength, System.String contentType, System.String createdTime, System.String modifiedTime, System.String eTag, bool softDeleted, bool isLeased, int leaseState)
		{
			if (sink != null && provider != null && !provider.IsProbing)
			{
				TextBuffer basePrefix = new TextBuffer();
				basePrefix.SetValue(provider.GetPrefix());
				// A name equal to the whole prefix is not reported.
				if (basePrefix.EqualsValue(name))
				{
					return ;
				}

				// Example with prefix "docs/": name "docs/a/" loses its trailing slash to become
				// folder "docs/a", then loses the prefix below and is reported as "a".
				bool isFolder = name.EndsWith("/", System.StringComparison.Ordinal);
				if (isFolder)
				{
					name = ByteArrayHelper.SubstringRange(name, 0, name.Length - 1);
				}

				if (basePrefix.GetLength() > 0 && name.StartsWith(basePrefix.GetValue(), System.StringComparison.Ordinal))
				{
					name = ByteArrayHelper.SubstringFrom(name, basePrefix.GetLength());
				}
				sink.ReportDirListing(name, isFolder, contentLength, modifiedTime, "");
			}
		}

		/// <summary>
		/// Block and metadata entries produce no report.
		/// </summary>
		public void FireBlockList(System.String id, int blockType, int size)
		{
		}

		/// <summary>
		/// Containers are reported as folders of size zero whatever the provider state.
		/// </summary>
		public void FireContainerList(System.String name, System.String modifiedTime, System.String eTag, bool isLeased, int leaseState)
		{
			if (sink != null)
			{
				sink.ReportDirListing(name, true, 0, modifiedTime, "");
			}
		}

		public void FireMetadataList(System.String container, System.String blob, System.String snapshot, System.String name, System.String value)
		{
		}

		/// <summary>
		/// Same checks and trimming as FireBlobList, but prefixes carry no size or time, so 0 and
		/// empty text are sent.
		/// </summary>
		public void FirePrefixList(System.String prefix)
		{
			if (sink != null && provider != null && !provider.IsProbing)
			{
				TextBuffer basePrefix = new TextBuffer();
				basePrefix.SetValue(provider.GetPrefix());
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
				sink.ReportDirListing(prefix, isFolder, 0, "", "");
			}
		}
	}
}
