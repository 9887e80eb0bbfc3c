/*
 * Maps path-based file operations onto a blob container API inherited from ComponentEngine. Each
 * public method splits its path into a container part and a blob name, selects the container on
 * the shared base state, then makes one or more base calls. Listing and directory removal set
 * delimiter, prefix and recursive options on that shared state and reset them in finally blocks,
 * so later calls start unfiltered. Directories are blobs whose names end in "/". IsProbing is
 * raised while an existence check or the listing before a directory removal runs.
 */
using System;

namespace App.Crypto {

    internal class AzureBlobProvider : ComponentEngine {		
			private TransferClient client;
			public bool IsProbing;
			
			public AzureBlobProvider(object owner, object settings) : base(owner, settings) {
				this.IsProbing = false;
				return;
			}
			
			/// <summary>
			/// Returns true when GetBlobProperties succeeds and false when it throws
			/// EngineException; IsProbing is true only for the span of that call.
			/// </summary>
			private bool BlobExists(string name) {
				bool flag = false;
				this.IsProbing = true;
				try {
					this.GetBlobProperties(name);
					flag = true;
				}
				catch (EngineException) {
				}

                this.IsProbing = false;
				return flag;
            }

            /// <summary>
            /// Rejects an empty container with ErrorMissingValue before any request is made, then
            /// makes it the active container on the base state.
            /// </summary>
            private void ApplyContainer(TextBuffer container) {
				if (container.Length() == 0) {
					throw new EngineException(ErrorMissingValue, "RemotePath must be specified.");
				}
				else {
					this.SetContainer(container.Value());
					return;
				}
			}

			public void DeleteFile(string path) {
				TextBuffer container = new TextBuffer();
				TextBuffer blobName = new TextBuffer();
				TransferSession.SplitLastSegment(path, container, blobName, true);
				this.ApplyContainer(container);
				if (blobName.Length() == 0) {
					throw new EngineException(ErrorMissingValue, "Invalid file name.");
				}
				else {
					this.DeleteBlob(blobName.Value(), 0);
				}
			}

			public void DownloadFile(string path) {
				TextBuffer container = new TextBuffer();
				TextBuffer blobName = new TextBuffer();
				TransferSession.SplitLastSegment(path, container, blobName, true);
				this.ApplyContainer(container);
				if (blobName.Length() == 0) {
					throw new EngineException(ErrorMissingValue, "Invalid file name.");
				}
				else {
					this.RemoveBlob(blobName.Value());
					return;
				}
			}
			
			/// <summary>
			/// An empty container part lists every container, paging until the container marker is
			/// empty. Otherwise a non-recursive call sets "/" as delimiter, and a blob name such as
			/// reports becomes the prefix reports/ with the recursive flag set.
			/// </summary>
			public void ListDirectory(string path, bool recursive) {
				TextBuffer container = new TextBuffer();
				TextBuffer blobName = new TextBuffer();
				TransferSession.SplitLastSegment(path, container, blobName, true);
				if (container.Length() == 0) {
					do {
						this.ListContainers();
					} while (this.GetLength(this.GetContainerMarker()) > 0);
					return;
				}
				else {
					this.SetContainer(container.Value());
					if (!recursive) {
						this.SetDelimiter("/");
					}
					if (blobName.Length() > 0) {
						if (!blobName.EndsWith("/")) {
							blobName.Append("/");
						}
						this.SetPrefix(blobName.Value());
						this.SetRecursive(true);
					}
					try {
						do {
							this.ListBlobs();
						} while (this.GetLength(this.GetBlobMarker()) > 0);
					}
					finally {
						// Clearing these options here keeps a later listing or removal on this
						// instance from inheriting this call's delimiter, prefix or recursive
						// flag, even when a page request throws.
						this.SetDelimiter("");
						this.SetPrefix("");
						this.SetRecursive(false);
					}
				}
			}
			
			/// <summary>
			/// An empty blob name creates the container itself; otherwise a blob named with a
			/// trailing "/" is written as the directory entry, so docs becomes docs/.
			/// </summary>
			public void MakeDirectory(string path) {
				TextBuffer container = new TextBuffer();
				TextBuffer blobName = new TextBuffer();
				TransferSession.SplitLastSegment(path, container, blobName, true);
				this.ApplyContainer(container);
				if (blobName.Length() == 0) {
					this.CreateContainer();
					return;
				}
				else {
					if (!blobName.EndsWith("/")) {
						blobName.Append("/");
					}
					this.PutBlob(blobName.Value(), 0, (long)-1);
					return;
				}
			}

			public void RemoveDirectory(string path) {
				TextBuffer container = new TextBuffer();
				TextBuffer blobName = new TextBuffer();
				TransferSession.SplitLastSegment(path, container, blobName, true);
				this.ApplyContainer(container);
				if (blobName.Length() == 0) {
					this.DeleteContainer();
					return;
				}
				else {
                    if (!blobName.EndsWith("/")) {
						blobName.Append("/");
					}
					// Lists every blob under the directory prefix, page by page, with IsProbing
					// raised; the prefix is cleared in finally before any deletion starts.
					this.IsProbing = true;
					try {
						this.SetPrefix(blobName.Value());
						do {
							this.ListBlobs();
						} while (this.GetLength(this.GetBlobMarker()) > 0);
					}
					finally {
						this.IsProbing = false;
						this.SetPrefix("");
					}
					string childName = null;
					// Each listed child is deleted except the entry whose name equals the
					// directory name ignoring case; that marker blob is deleted last, after its
					// children.
					for (int i = 0; i < this.GetBlobs().Size(); i++) {
						childName = ((AzureBlobBlobNative)this.GetBlobs().ItemAt(i)).GetName();
						if (blobName.EqualsIgnoreCase(childName)) {
							continue;
						}
						this.DeleteBlob(childName, 0);						
					}
					this.DeleteBlob(blobName.Value(), 0);
					return;
				}
			}
			
			public void UploadFile(string path) {
				TextBuffer container = new TextBuffer();
				TextBuffer blobName = new TextBuffer();
				TransferSession.SplitLastSegment(path, container, blobName, true);
				this.ApplyContainer(container);
				if (blobName.Length() == 0) {
					throw new EngineException(ErrorMissingValue, "Cannot upload files to the root of an AzureBlob account.");
				}
				else {
					// The existence probe runs only when Overwrite is false, so an allowed
					// overwrite costs no extra request.
					if (!this.Overwrite && this.BlobExists(blobName.Value())) {
						throw new EngineException(ErrorOverwriteDenied, "Item with the same name already exists.");
					}
					this.PutBlob(blobName.Value(), 0, (long)-1);
					return;
				}
			}
		}}
