using System;

namespace App.Crypto {
	/// <summary>The bucket record of the S3-style engine (TransferHandlerBase): name, creation date and owner.</summary>
	internal class UploadPart : ICloneable {
		private string name = "", creationDate = "", ownerId = "", ownerName = "";
		public UploadPart() { }
		public UploadPart(string name, string creationDate, string ownerId, string ownerName) { Assign(name, creationDate, ownerId, ownerName); }
		internal void Assign(string name, string creationDate, string ownerId, string ownerName) {
			this.name = name ?? ""; this.creationDate = creationDate ?? ""; this.ownerId = ownerId ?? ""; this.ownerName = ownerName ?? "";
		}
		public string GetName() { return name; }
		public string GetCreationDate() { return creationDate; }
		public string GetOwnerId() { return ownerId; }
		public string GetOwnerName() { return ownerName; }
		public object Clone() { return MemberwiseClone(); }
	}

	/// <summary>The object record of the S3-style engine: an object, an object version or a multipart upload.</summary>
	internal class FragmentState : ICloneable {
		private string name = "", etag = "", lastModified = "", ownerId = "", ownerName = "", storageClass = "", contentType = "", versionId = "", uploadId = "";
		private long size;
		private bool latestVersion, deleted;
		public FragmentState() { }
		public FragmentState(string name, string etag, long size, string lastModified, string ownerId, string storageClass, string contentType, string versionId) {
			Assign(name, etag, size, lastModified, ownerId, storageClass, contentType, versionId);
		}
		internal void Assign(string name, string etag, long size, string lastModified, string ownerId, string storageClass, string contentType, string versionId) {
			this.name = name ?? ""; this.etag = etag ?? ""; this.size = size; this.lastModified = lastModified ?? "";
			this.ownerId = ownerId ?? ""; this.storageClass = storageClass ?? ""; this.contentType = contentType ?? ""; this.versionId = versionId ?? "";
		}
		public string GetName() { return name; }
		public void SetName(string value) { name = value ?? ""; }
		public string GetETag() { return etag; }
		public long GetSize() { return size; }
		public string GetLastModified() { return lastModified; }
		public string GetOwnerId() { return ownerId; }
		public string GetOwnerName() { return ownerName; }
		public void SetOwnerName(string value) { ownerName = value ?? ""; }
		public string GetStorageClass() { return storageClass; }
		public string GetContentType() { return contentType; }
		public string GetVersionId() { return versionId; }
		public string GetUploadId() { return uploadId; }
		public void SetUploadId(string value) { uploadId = value ?? ""; }
		public bool GetLatestVersion() { return latestVersion; }
		public void SetLatestVersion(bool value) { latestVersion = value; }
		public bool GetDeleted() { return deleted; }
		public void SetDeleted(bool value) { deleted = value; }
		public object Clone() { return MemberwiseClone(); }
	}

	/// <summary>The part record of the S3-style engine: one part of a multipart upload.</summary>
	internal class PartState : ICloneable {
		private int partNumber;
		private string objectName = "", etag = "", lastModified = "";
		private long size;
		public PartState() { }
		public PartState(int partNumber, string objectName, string etag, long size, string lastModified) { Assign(partNumber, objectName, etag, size, lastModified); }
		internal void Assign(int partNumber, string objectName, string etag, long size, string lastModified) {
			this.partNumber = partNumber; this.objectName = objectName ?? ""; this.etag = etag ?? ""; this.size = size; this.lastModified = lastModified ?? "";
		}
		public int GetPartNumber() { return partNumber; }
		public string GetObjectName() { return objectName; }
		public string GetETag() { return etag; }
		public long GetSize() { return size; }
		public string GetLastModified() { return lastModified; }
		public object Clone() { return MemberwiseClone(); }
	}

	/// <summary>Marks a component whose methods also run as Tasks; it has no members.</summary>
	internal interface IAsyncOperations {
	}

	/// <summary>The listing events of the Googlestorage component, which the other S3-style components also have.</summary>
	internal interface IGooglestorageEvents : IAsyncComponent {
		void FireBucketList(string bucketName, string creationDate, string ownerId, string ownerName);
		void FireMetadataList(string name, string value);
		void FireObjectList(string objectName, string lastModified, long size, string ETag, string ownerId, string ownerName, string uploadId, string versionId, bool latestVersion, bool deleted);
		void FirePrefixList(string prefix);
	}

	/// <summary>The events of the Ibmstorage component: the listing events with parts and fragments.</summary>
	internal interface IStorageComponent : IGooglestorageEvents {
		void FireFragmentComplete(int fragmentNumber, int fragmentCount, bool[] interrupt);
		void FirePartList(int partNumber, string objectName, string lastModified, long size, string ETag, string ownerId, string ownerName);
	}

	/// <summary>The events of the Amazons3 component (the same set as Ibmstorage's).</summary>
	internal interface IComponentSettings : IStorageComponent {
	}
}
