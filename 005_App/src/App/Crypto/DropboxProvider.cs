/*
 * Exposes path-based file operations as direct calls on the inherited WebHdfsClient, each
 * forwarding its path unchanged, plus a timestamp formatter.
 */
using System;

namespace App.Crypto {
    internal class DropboxProvider : WebHdfsClient {
        private TransferClient client;
        private DateTimeFormatter formatter = new DateTimeFormatter();
        private TextBuffer timestampBuffer = new TextBuffer();
		
		public DropboxProvider(object owner, object settings, TransferClient transferClient) : base(owner, settings) {
			client = transferClient;
			return;
		}
		
		/// <summary>
		/// Formats Unix milliseconds with the pattern shown into the reused timestampBuffer field;
		/// if the formatter throws, the raw number is written instead, so 1500 yields "1500".
		/// </summary>
		public string FormatTimestamp(long timestamp) {
			this.timestampBuffer.Clear();
			try {
				this.formatter.SetFromUnixMilliseconds(timestamp);
				this.formatter.FormatInto(this.timestampBuffer, "yyyy-MM-ddTHH:mm:ss.xxx'Z'");
			}
			catch (System.Exception) {
				this.timestampBuffer.AppendNumber(timestamp);
			}
			return this.timestampBuffer.Value();
		}
		
		public void DeleteFile(string path) {
			this.Delete(path);
			return;
		}
		
		/// <summary>
		/// The fetched status becomes the only entry in the resource list before Open runs on the
		/// path.
		/// </summary>
		public void DownloadItem(string path) {
			FileStatus status = new FileStatus();
			this.FetchFileStatus(path, status);
			this.GetResourceList().Clear();
			this.GetResourceList().Add(status);
			this.Open(path);
			return;
		}

		/// <summary>
		/// Only EngineException maps to false; other exceptions propagate.
		/// </summary>
		public bool TryLoad(string path) {
			FileStatus status = new FileStatus();
            try {
				this.FetchFileStatus(path, status);
				return true;
            }
            catch (EngineException) {
			}
			return false;
		}
		
		public void ListDirectory(string path) {
			this.ListStatus(path);
			return;
		}
		
		public void MakeDirectory(string path) {
			this.CreateDirectory(path);
			return;
		}
		
		public void RemoveDirectory(string path) {
			this.DeleteFile(path);
			return;
		}
		
		/// <summary>
		/// Keeps everything up to and including the last '/' and appends the new name, so
		/// "/a/b.txt" with "c.txt" targets "/a/c.txt".
		/// </summary>
		public void RenameFile(string path, string newName) {
			TextBuffer target = new TextBuffer();
			target.Assign(path);
			target.Slice(0, target.LastIndexOf('/') + 1);
			target.Append(newName);
			this.RenamePath(path, target.Value());
			return;
		}
		
		public void UploadFile(string path) {
			this.CreateFile(path);
			return;
		}
    }
}
