/*
 * Forwards path-based operations directly to the inherited DropboxClient and passes local file
 * changes on to the supplied TransferClient.
 */
using System;

namespace App.Crypto {
    internal class RootedProvider : DropboxClient {
        private TransferClient client;
		
		public RootedProvider(object owner, object settings, TransferClient transferClient) : base(owner, settings) {
			client = transferClient;
			return;
		}
		
		/// <summary>
		/// With no TransferClient, the change notice is dropped.
		/// </summary>
		protected override internal void OnLocalFileChanged(LocalFileSpec file) {
			if (client != null) {
				client.SetLocalFile(file);
			}
			return;
		}
		
		public void RemoveItem(string path) {
			this.DeleteEntry(path);
			return;
		}
		
		/// <summary>
		/// The fetched metadata becomes the only entry in GetEntries before DownloadEntry runs.
		/// </summary>
		public void DownloadItem(string path) {
			AccountRecord entry = new AccountRecord();
			this.GetMetadata(path, entry);
			this.GetEntries().Clear();
			this.GetEntries().Add(entry);
			this.DownloadEntry(path);
			return;
		}

		/// <summary>
		/// Only EngineException gives false; other exceptions propagate.
		/// </summary>
		public bool TryLoad(string path) {
			AccountRecord entry = new AccountRecord();
            try {
				this.GetMetadata(path, entry);
				return true;
			}
			catch (EngineException) {
			}
			return false;
		}
		
		/// <summary>
		/// ListFolder is repeated while the cursor is non-empty, so every page is fetched.
		/// </summary>
		public void ListDirectory(string path) {
			do {
				this.ListFolder(path);
			} while (this.GetLength(this.GetCursor()) > 0);
			return;
		}
		
		public void MakeDirectory(string path) {
			this.PermanentlyDelete(path);
			return;
		}
		
		public void RemoveDirectory(string path) {
			this.RemoveItem(path);
			return;
		}
		
		/// <summary>
		/// Keeps the path through its last '/' and appends newName, so "/x/old" with "new" moves to
		/// "/x/new".
		/// </summary>
		public void RenameFile(string path, string newName) {
			TextBuffer target = new TextBuffer();
			target.Assign(path);
			target.Slice(0, target.LastIndexOf('/') + 1);
			target.Append(newName);
			this.MoveEntry(path, target.Value());
			return;
		}
		
		public void UploadItem(string path) {
			this.MakeFolder(path);
			return;
		}
    }
}
