/*
 * Turns path-based operations into bucket and object calls on the inherited
 * MultipartTransferConfiguration. A path is split into a bucket and an object name, the bucket is
 * set on shared base state, and each operation becomes one or more object or bucket requests.
 * Folders are objects whose names end in "/", listing filters live on the shared state and are
 * cleared in finally blocks, and rename always throws ErrorOperationNotAllowed.
 */
using System;

namespace App.Crypto {
    internal class IbmStorageProvider : MultipartTransferConfiguration {
        private TransferClient client;

		public IbmStorageProvider(object owner, object settings, TransferClient transferClient) : base(owner, settings) {
			client = transferClient;
			return;
		}
		
		/// <summary>
		/// Returns false on EngineException and true otherwise; any other exception type
		/// propagates.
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
		
		/// <summary>
		/// Without a bucket no request is attempted; ErrorMissingValue is thrown instead.
		/// </summary>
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
		/// Only the bucket is validated; an empty object name reaches DeleteObject as it is.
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
		/// An empty bucket part lists buckets once. A non-recursive call adds "/" as delimiter, and
		/// an object name such as logs is listed under the prefix logs/ with the recursive flag on.
		/// Objects are fetched page after page while the object marker is non-empty.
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
					// These are reset in finally so a failed page does not leave the filters or
					// marker active for the next call.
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
            // An empty object name creates the bucket; otherwise the folder entry is an uploaded
            // object named with a trailing "/".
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
				// Deletes what every listing page returns before removing the bucket.
				try {
					do {
						this.ListObjects();
						// Each page's names come from the GetTransferOptions list, and every one
						// is deleted before the next page is requested.
						for (int i = 0; i < this.GetTransferOptions().Size(); i++) {
							this.DeleteObject(((FragmentState)this.GetTransferOptions().ItemAt(i)).GetName());
						}
					} while (this.GetLength(this.GetObjectMarker()) > 0);
				}
				finally {
					// Clearing the marker lets the following listing start from the first page.
					this.SetMarker("");
				}
				this.DeleteBucket();
				return;
			}
			else {
				// The trailing "/" means only the folder entry object is deleted here.
				if (!objectName.EndsWith("/")) {
					objectName.Append("/");
				}
				this.DeleteObject(objectName.Value());
				return;
			}
		}
		
		public void RenameFile(string path, string newName) {
			throw new EngineException(ErrorOperationNotAllowed, "RenameFile is not supported for IBMStorage.");
		}
		
		public void UploadFile(string path, bool overwrite) {
			TextBuffer bucket = new TextBuffer();
			TextBuffer objectName = new TextBuffer();
			TransferSession.SplitLastSegment(path, bucket, objectName, true);
			this.ApplyBucket(bucket);
			// With overwrite true no probe is made, and the object is uploaded directly.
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
