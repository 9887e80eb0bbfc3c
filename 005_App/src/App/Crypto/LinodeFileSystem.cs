/*
 * Maps path-style file operations onto the bucket and object calls of TransferEventRelay.
 * SplitLastSegment splits each path into a directory part, used as the bucket, and a last segment,
 * used as the object name or list filter. Folder-like names get a trailing "/" before use.
 */
namespace App.Crypto {
	internal class LinodeFileSystem : TransferEventRelay {
		private TransferClient client;

		public LinodeFileSystem(object owner, object events, TransferClient client) : base(owner, events) {
			this.client = client;
		}

		bool ItemExists(string path) {
			try {
				this.GetObjectInfo(path);
				return true;
			} catch (EngineException) {
			}
			return false;
		}

		void SelectRemotePath(TextBuffer remotePath) {
			// An empty directory part leaves no bucket to select, so any operation that needs one
			// stops here with ErrorMissingValue.
			if (remotePath.ByteLength() == 0) { throw new EngineException(ErrorMissingValue, "RemotePath must be specified."); }
			this.SetBucket(remotePath.ToText());
		}

		public void RemoveFile(string path) {
			TextBuffer dir = new TextBuffer(), name = new TextBuffer();
			TransferSession.SplitLastSegment(path, dir, name, true);
			this.SelectRemotePath(dir);
			this.DeleteObject(name.ToText());
		}

		public void DownloadFile(string path) {
			TextBuffer dir = new TextBuffer(), name = new TextBuffer();
			TransferSession.SplitLastSegment(path, dir, name, true);
			this.SelectRemotePath(dir);
			this.GetObject(name.ToText());
		}

		public void ListDirectory(string path, bool recursive) {
			TextBuffer dir = new TextBuffer(), filter = new TextBuffer();
			TransferSession.SplitLastSegment(path, dir, filter, true);
			// With no directory part there is no bucket to list, so the buckets themselves are
			// listed.
			if (dir.ByteLength() == 0) {
				this.ListBuckets();
				return;
			}
			this.SetBucket(dir.ToText());
			if (!recursive) { this.SetObjectDelimiter("/"); }
			if (filter.ByteLength() > 0) {
				if (!filter._ElA("/")) { filter.Append("/"); }
				this.SetObjectPrefix(filter.ToText());
				this._tCB(true);
			}
			try {
				do {
					this.ListObjects();
				} while (this._44A(this.GetObjectMarker()) > 0);
			} finally {
				// This reset runs even when a page fails, so settings from this call never filter
				// the next listing.
				this.SetObjectDelimiter(""); this.SetObjectPrefix(""); this.SetObjectMarker(""); this._tCB(false);
			}
		}

		public void CreateDirectory(string path) {
			TextBuffer dir = new TextBuffer(), name = new TextBuffer();
			TransferSession.SplitLastSegment(path, dir, name, true);
			this.SelectRemotePath(dir);
			// An empty last segment names the bucket itself, so the bucket is created instead of
			// an object.
			if (name.ByteLength() == 0) {
				this.CreateBucket();
				return;
			}
			// Unless _ElA("/") holds for the name, "/" is appended, so "docs" is created as object
			// "docs/".
			if (!name._ElA("/")) { name.Append("/"); }
			this.CreateObject(name.ToText());
		}

		public void RemoveDirectory(string path) {
			TextBuffer dir = new TextBuffer(), name = new TextBuffer();
			TransferSession.SplitLastSegment(path, dir, name, true);
			this.SelectRemotePath(dir);
			if (name.ByteLength() == 0) {
				// Deletes each object from one ListObjects call, reading each key with _jp, then
				// removes the bucket.
				this.ListObjects();
				for (int i = 0; i < this.GetTags()._SiA(); i++) { this.DeleteObject(((FragmentState)this.GetTags()._IjB(i))._jp()); }
				this.DeleteBucket();
				return;
			}
			if (!name._ElA("/")) { name.Append("/"); }
			this.DeleteObject(name.ToText());
		}

		public void RenameFile(string path, string newName) {
			throw new EngineException(ErrorOperationNotAllowed, "RenameFile is not supported for Linode.");
		}

		public void UploadFile(string path, bool overwrite) {
			TextBuffer dir = new TextBuffer(), name = new TextBuffer();
			TransferSession.SplitLastSegment(path, dir, name, true);
			this.SelectRemotePath(dir);
			if (!overwrite && this.ItemExists(name.ToText())) { throw new EngineException(ErrorOverwriteDenied, "Item with the same name already exists."); }
			this.CreateObject(name.ToText());
		}

	}
}
