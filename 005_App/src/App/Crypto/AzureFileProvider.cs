/*
 * Maps path-based operations onto a file share service inherited from FileServiceClient. Each
 * method splits the path into a share name and an item path, selects the share on the shared base
 * state and calls one base operation. An empty item path addresses the share itself: directory
 * creation and removal then create or delete the whole share, while file operations reject it with
 * ErrorMissingValue. Uploads first probe for an existing file and, when Overwrite allows, delete
 * it before ResolvePath runs.
 */
namespace App.Crypto {
    internal class AzureFileProvider : FileServiceClient {
		private TransferClient client;
		public bool IsProbing;
		
		public AzureFileProvider(object owner, object settings) : base(owner, settings) {
			this.IsProbing = false;
			return;
		}
		
		/// <summary>
		/// Returns true when GetFileProperties succeeds and false on EngineException; IsProbing is
		/// true only while that call runs.
		/// </summary>
		private bool FileExists(string name) {
			bool flag = false;
			this.IsProbing = true;
			try {
				this.GetFileProperties(name);
				flag = true;
			}
			catch (EngineException) {
			}
			this.IsProbing = false;
			return flag;
		}
		
		/// <summary>
		/// An empty share part throws ErrorMissingValue, so no request is made without a share
		/// selected.
		/// </summary>
		private void ApplyShare(TextBuffer share) {
			if (share.Length() == 0) {
				throw new EngineException(ErrorMissingValue, "RemotePath must be specified.");
			}
			else {
				this.SetShareName(share.Value());
				return;
			}
		}
		
		public void RemoveFile(string path) {
			TextBuffer share = new TextBuffer();
			TextBuffer itemPath = new TextBuffer();
			TransferSession.SplitLastSegment(path, share, itemPath, true);
			this.ApplyShare(share);
			if (itemPath.Length() == 0) {
				throw new EngineException(ErrorMissingValue, "Invalid file name.");
			}
			else {
				this.DeleteFile(itemPath.Value());
				return;
			}
		}
		
		public void DownloadFile(string path) {
			TextBuffer share = new TextBuffer();
			TextBuffer itemPath = new TextBuffer();
			TransferSession.SplitLastSegment(path, share, itemPath, true);
			this.ApplyShare(share);
			if (itemPath.Length() == 0) {
				throw new EngineException(ErrorMissingValue, "Invalid file name.");
			}
			else {
				this.GetFile(itemPath.Value());
				return;
			}
		}
		
		/// <summary>
		/// Unlike the other methods, this one does not call ApplyShare. An empty share part lists
		/// every share, paging while the share list marker is non-empty. Otherwise the item path,
		/// empty or not, is listed page by page until GetMarker is empty.
		/// </summary>
		public void ListDirectory(string path) {
			TextBuffer share = new TextBuffer();
			TextBuffer itemPath = new TextBuffer();
			TransferSession.SplitLastSegment(path, share, itemPath, true);
			if (share.Length() == 0) {
				do {
					this.ListShares();
				} while (this.GetLength(this.GetShareListMarker()) > 0);
				return;
			}
			else {
				this.SetShareName(share.Value());
				do {
					this.ListFilesAndDirectories(itemPath.Value());
				} while (this.GetLength(this.GetMarker()) > 0);
				return;
			}
		}
		
		public void MakeDirectory(string path) {
			TextBuffer share = new TextBuffer();
			TextBuffer itemPath = new TextBuffer();
			TransferSession.SplitLastSegment(path, share, itemPath, true);
			this.ApplyShare(share);
			if (itemPath.Length() == 0) {
				this.CreateShare();
				return;
			}
			else {
				this.CreateDirectory(itemPath.Value());
				return;
			}
		}
		
		public void RemoveDirectory(string path) {
			TextBuffer share = new TextBuffer();
			TextBuffer itemPath = new TextBuffer();
			TransferSession.SplitLastSegment(path, share, itemPath, true);
			this.ApplyShare(share);
			// Removing an empty item path deletes the whole share, not a directory inside it.
			if (itemPath.Length() == 0) {
				this.DeleteShare();
				return;
			}
			else {
				this.DeleteDirectory(itemPath.Value());
				return;
			}
		}
		
		public void UploadFile(string path) {
			TextBuffer share = new TextBuffer();
			TextBuffer itemPath = new TextBuffer();
			TransferSession.SplitLastSegment(path, share, itemPath, true);
			this.ApplyShare(share);
			if (itemPath.Length() == 0) {
				throw new EngineException(ErrorMissingValue, "Cannot upload files to the root of an AzureFile account.");
			}
			else {
				// The probe always runs here. With Overwrite set, the existing file is deleted
				// before ResolvePath; without it, the call throws ErrorOverwriteDenied.
				if (this.FileExists(itemPath.Value())) {
					if (this.Overwrite) {
						this.DeleteFile(itemPath.Value());
						this.ResolvePath(itemPath.Value());
						return;
					}
					else {
						throw new EngineException(ErrorOverwriteDenied, "Item with the same name already exists.");
					}
				}
				else {
					this.ResolvePath(itemPath.Value());
					return;
				}
			}
		}
	}
}
