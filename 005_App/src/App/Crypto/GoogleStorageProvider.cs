/*
 * Maps path-based file operations onto a bucket and object API inherited from
 * CloudStorageConfiguration. Each method splits the path into a bucket and an object name, selects
 * the bucket on the shared base state and calls object or bucket operations. Directories are
 * objects whose names end in "/", listing options set on the shared state are reset in finally
 * blocks, and renaming always throws.
 */
using System;

namespace App.Crypto {
    internal class GoogleStorageProvider : CloudStorageConfiguration {
        private TransferClient client;
		
		public GoogleStorageProvider(object owner, object settings, TransferClient transferClient) : base(owner, settings) {
			client = transferClient;
			return;
		}
		
		/// <summary>
		/// Any EngineException from GetObjectInfo counts as absent; other exceptions propagate.
		/// </summary>
		private bool ObjectExists(string name) {
			try {
				this.GetObjectInfo(name);
				return true;
			}
			catch (EngineException) {
			}
			return false;
		}
		
		private void ApplyBucket(TextBuffer bucket) {
			if (bucket.Length() == 0) {
				throw new EngineException(ErrorMissingValue, "RemotePath must be specified.");
			}
			else {
				this.SetBucket(bucket.Value());
				return;
			}
		}
		
		/// <summary>
		/// Only the bucket is checked; the object name is passed on even when empty.
		/// </summary>
		public void DeleteFile(string path) {
			TextBuffer bucket = new TextBuffer();
			TextBuffer objectName = new TextBuffer();
			TransferSession.SplitLastSegment(path, bucket, objectName, true);
			this.ApplyBucket(bucket);
			this.DeleteObject(objectName.Value());
			return;
		}
		
		public void DownloadFile(string path) {
			TextBuffer bucket = new TextBuffer();
			TextBuffer objectName = new TextBuffer();
			TransferSession.SplitLastSegment(path, bucket, objectName, true);
			this.ApplyBucket(bucket);
			this.FetchObject(objectName.Value());
			return;
		}
		
		/// <summary>
		/// With no bucket part, buckets are listed in a single call, without paging. Otherwise "/"
		/// becomes the delimiter for a non-recursive listing, and a non-empty object name becomes a
		/// prefix ending in "/", so photos lists under photos/.
		/// </summary>
		public void ListDirectory(string path, bool recursive) {
			TextBuffer bucket = new TextBuffer();
			TextBuffer objectName = new TextBuffer();
			TransferSession.SplitLastSegment(path, bucket, objectName, true);
			if (bucket.Length() == 0) {
				this.ListBuckets();
				return;
			}
			else {
				this.SetBucket(bucket.Value());
				if (!recursive) {
					this.SetDelimiter("/");
				}
				if (objectName.Length() > 0) {
					if (!objectName.EndsWith("/")) {
						objectName.Append("/");
					}
					this.SetPrefix(objectName.Value());
					this.SetRecursive(true);
				}
				try {
					do {
						this.ListObjects();
					} while (this.GetLength(this.GetObjectMarker()) > 0);
				}
				finally {
					// Delimiter, prefix, marker and recursive flag are cleared even when a page
					// fails, so the next listing or delete starts unfiltered from the first page.
					this.SetDelimiter("");
					this.SetPrefix("");
					this.SetMarker("");
					this.SetRecursive(false);
				}
				return;
			}
		}
		
		public void MakeDirectory(string path) {
			TextBuffer bucket = new TextBuffer();
			TextBuffer objectName = new TextBuffer();
			TransferSession.SplitLastSegment(path, bucket, objectName, true);
			this.ApplyBucket(bucket);
			// An empty object name creates the bucket; otherwise an object named with a trailing
			// "/" is uploaded as the directory entry.
			if (objectName.Length() == 0) {
				this.CreateBucket();
				return;
			}
			else {
				if (!objectName.EndsWith("/")) {
					objectName.Append("/");
				}
				this.UploadObject(objectName.Value());
				return;
			}
		}

		public void DeleteItem(string path) {
			TextBuffer bucket = new TextBuffer();
			TextBuffer objectName = new TextBuffer();
			TransferSession.SplitLastSegment(path, bucket, objectName, true);
			this.ApplyBucket(bucket);
			if (objectName.Length() == 0) {
				// Every listing page is fetched and its objects deleted before the bucket is deleted.
				try {
					do {
						this.ListObjects();
						// Object names are read from the GetTransferOptions list after each page.
						for (int i = 0; i < this.GetTransferOptions().Size(); i++) {
							this.DeleteObject(((FragmentState)this.GetTransferOptions().ItemAt(i)).GetName());
						}
					} while (this.GetLength(this.GetObjectMarker()) > 0);
				}
				finally {
					// The marker is reset so later listings begin at the first page, whether or
					// not a delete failed.
					this.SetMarker("");
				}
				this.DeleteBucket();
				return;
			}
			else {
				// A non-empty name always gets a trailing "/", so this branch deletes only the
				// directory entry object, not the objects under it.
				if (!objectName.EndsWith("/")) {
					objectName.Append("/");
				}
				this.DeleteObject(objectName.Value());
				return;
			}
		}

		public void RenameFile(string path, string newName) {
			throw new EngineException(ErrorOperationNotAllowed, "RenameFile is not supported for GoogleStorage.");
		}
		
		public void UploadFile(string path, bool overwrite) {
			TextBuffer bucket = new TextBuffer();
			TextBuffer objectName = new TextBuffer();
			TransferSession.SplitLastSegment(path, bucket, objectName, true);
			this.ApplyBucket(bucket);
			// The existence probe runs only when overwrite is false.
			if (!overwrite && this.ObjectExists(objectName.Value())) {
				throw new EngineException(ErrorOverwriteDenied, "Item with the same name already exists.");
			}
			else {
				this.UploadObject(objectName.Value());
				return;
			}
		}
    }
}
