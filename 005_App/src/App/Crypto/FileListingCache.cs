/*
 * Resolves slash-separated paths to item ids for the inherited BoxFileClient by keeping two
 * parallel lists, paths and ids. A cache miss resolves the parent first, then lists the parent
 * folder page by page, caching every child it sees until the wanted path turns up. Public
 * operations resolve an id, act on it, then add, rename or drop cache entries so later lookups
 * match what they changed. Whenever the cache is empty it is seeded with "/" mapped to
 * RootFolderId.
 */
using System;

namespace App.Crypto {
    internal class FileListingCache : BoxFileClient {
        private TransferClient client;
        public bool IsRefreshing;
        /// <summary>
        /// The entry at an index of paths belongs to the same index of ids; every add or removal on
        /// one list is mirrored on the other at that index.
        /// </summary>
        private StringList ids = new StringList();
        private StringList paths = new StringList();

        public FileListingCache(object owner, object settings) : base(owner, settings) {
            this.IsRefreshing = false;
            return;
        }
        private void ResetCache() {
            this.paths.Clear();
            this.ids.Clear();
            this.paths.Add("/");
            this.ids.Add(this.RootFolderId);
			return;
		}

        /// <summary>
        /// A path already cached keeps its first id, and the call does nothing.
        /// </summary>
        private void CachePath(string path, string id) {
            if (this.paths.IndexOf(path) < 0) {
                this.paths.Add(path);
                this.ids.Add(id);
            }
		}
		
		/// <summary>
		/// With children, every cached path that starts with the given text is removed, and i steps
		/// back so the entry that moved into slot i is not skipped. For paths "/", "/a", "/a/b" and
		/// path "/a", index 1 is removed, i returns to 0, and "/a/b", now at index 1, is removed
		/// next.
		/// </summary>
		private void ForgetPath(string path, bool withChildren) {
			TextBuffer entry;
			int i;
			if (withChildren) {
				entry = new TextBuffer();
				for (i = 0; i < this.paths.Count(); i++) {
					entry.Assign(this.paths.Get(i));
					if (entry.StartsWith(path)) {
						this.paths.RemoveAt(i);
						this.ids.RemoveAt(i);
						i = checked(i - 1);
					}
				}
				return;
			}
			else {
				int index = this.paths.IndexOf(path);
				if (index > -1) {
					this.paths.RemoveAt(index);
					this.ids.RemoveAt(index);
				}
				return;
			}
		}
		
		/// <summary>
		/// An empty path is looked up as "/". On a miss, id is left untouched, so callers see
		/// whatever it already held, normally empty.
		/// </summary>
		private void LookupCachedId(string path, TextBuffer id) {
			if (this.GetLength(path) == 0) {
				path = "/";
			}
			int num = this.paths.IndexOf(path);
			if (num > -1) {
				id.Assign(this.ids.Get(num));
			}
		}
		
		/// <summary>
		/// When the parent cannot be resolved, id stays empty and the method returns without
		/// listing; callers treat an empty id as nothing to do.
		/// </summary>
		private void ResolveId(string path, TextBuffer id, bool reset) {
			if (reset || this.paths.Count() == 0) {
				this.ResetCache();
			}
			this.LookupCachedId(path, id);
			if (id.Length() == 0) {
				TextBuffer parent = new TextBuffer();
				TextBuffer name = new TextBuffer();
				TextBuffer childPath = new TextBuffer();
				TransferSession.SplitLastSegment(path, parent, name, false);
				this.ResolveId(parent.Value(), id, false);
				if (id.Length() > 0) {
					bool flag = false;
					do {
						this.ListFolderItems(id.Value());
						// Each child's path is the parent, a "/" and its tag, and it is cached
						// with its GetChecksum value as the id. One listing thus fills the cache
						// for the siblings before the match: resolving "/a/b" with "/a" cached
						// caches "/a/x" and "/a/b" and stops at "/a/b".
						for (int i = 0; i < this.GetResourceList().Size(); i++) {
							ObjectMetadata item = (ObjectMetadata)this.GetResourceList().ItemAt(i);
							childPath.Assign(parent.Value());
							childPath.AppendChar('/');
							childPath.Append(item.GetTag());
							this.CachePath(childPath.Value(), item.GetChecksum());
							if (!childPath.EqualsIgnoreCase(path)) {
								continue;
							}
							id.Assign(item.GetChecksum());
							flag = true;
							break;
						}
						// The loop ends on a match or when no next marker remains; with no match,
						// id is cleared and "File not found" is thrown.
						if (flag || this.GetLength(this.GetNextMarker()) <= 0) {
							if (flag) {
								break;
							}
							id.Clear();
							TextBuffer message = new TextBuffer();
							message.Assign("File not found: ");
							message.Append(path);
							throw new EngineException(ErrorMissingValue, message.Value());
						}
					} while (true);
				}
			}
		}
		
		public void DeleteFileByPath(string path) {
			TextBuffer id = new TextBuffer();
			this.ResolveId(path, id, false);
			if (id.Length() > 0) {
				this.DeleteFile(id.Value());
				this.ForgetPath(path, false);
			}
		}
		
		public void DownloadFileByPath(string path) {
			TextBuffer id = new TextBuffer();
			this.ResolveId(path, id, false);
			if (id.Length() > 0) {
				this.DownloadFile(id.Value());
			}
		}

		public bool Exists(string path) {
			TextBuffer id = new TextBuffer();
			try {
				this.ResolveId(path, id, false);
			}
			catch (EngineException) {
				// The exception is swallowed only when the last status carries code 404 or 200;
				// with no status or any other code it is rethrown. The not-found path clears id
				// before throwing, so the method then returns false.
				if (this.GetLength(this.GetLastStatus()) == 0 || this.CompareText(this.ExtractStatusCode(this.GetLastStatus()), "404") != 0 && this.CompareText(this.ExtractStatusCode(this.GetLastStatus()), "200") != 0) {
					throw;
				}
			}
			return id.Length() > 0;
		}
		
		public void RefreshListing(string path) {
			TextBuffer id = new TextBuffer();
			try {
				// IsRefreshing is true only during id resolution, not during the folder listing
				// that follows.
				this.IsRefreshing = true;
				this.ResolveId(path, id, false);
			}
			finally {
				this.IsRefreshing = false;
			}
			if (id.Length() > 0) {
				do {
					this.ListFolderItems(id.Value());
				} while (this.GetLength(this.GetNextMarker()) > 0);
			}
		}
        public void MakeDirectory(string path, string name) {
            TextBuffer id = new TextBuffer();
            this.ResolveId(path, id, false);
            if (id.Length() > 0) {
                string newId = string.Empty;
                ObjectMetadata item = new ObjectMetadata();
                TextBuffer childPath = new TextBuffer();
                // The cached name comes from the fetched item's tag, not from the name argument.
                newId = this.CreateFolder(name, id.Value());
                this.FetchResource(newId, item);
                childPath.Assign(path);
                childPath.AppendChar('/');
                childPath.Append(item.GetTag());
                this.CachePath(childPath.Value(), item.GetChecksum());
            }
        }
		
		public void DeleteFolder(string path) {
			TextBuffer id = new TextBuffer();
			this.ResolveId(path, id, false);
			if (id.Length() > 0) {
				this.DeleteFile(id.Value());
				// Passing true drops the folder's entry and every cached path beginning with it.
				this.ForgetPath(path, true);
			}
		}
		
		public void RenameFile(string path, string newName) {
			TextBuffer id = new TextBuffer();
			this.ResolveId(path, id, false);
			if (id.Length() > 0) {
				ObjectMetadata item = new ObjectMetadata();
				TextBuffer parent = new TextBuffer();
				TextBuffer name = new TextBuffer();
				this.FetchResource(id.Value(), item);
				item.SetTag(newName);
				// The renamed item is the only entry in the resource list when RefreshResource
				// runs. The old path entry is then replaced by the parent path plus the new tag,
				// keeping the same id.
				this.GetResourceList().Clear();
				this.GetResourceList().Add(item);
				this.RefreshResource(item.GetChecksum());
				this.ForgetPath(path, false);
				TransferSession.SplitLastSegment(path, parent, name, false);
				parent.AppendChar('/');
				parent.Append(item.GetTag());
				this.CachePath(parent.Value(), item.GetChecksum());
				return;
			}
			return;
		}
		
		public void UploadFile(string path, string name) {
			TextBuffer id = new TextBuffer();
			this.ResolveId(path, id, false);
			if (id.Length() > 0) {
				string newId = string.Empty;
				TextBuffer childPath = new TextBuffer();
				// The new file is cached as path/name with the id UploadNewFile returns, so the
				// next lookup of it needs no listing.
				newId = this.UploadNewFile(name, id.Value());
				childPath.Assign(path);
				childPath.Append("/");
				childPath.Append(name);
				this.CachePath(childPath.Value(), newId);
				return;
			}
			return;
		}
		
		public void UploadNewVersion(string path) {
			TextBuffer id = new TextBuffer();
			this.ResolveId(path, id, false);
			if (id.Length() > 0) {
				ObjectMetadata item = new ObjectMetadata();
				this.FetchResource(id.Value(), item);
				// The resource list holds just the fetched item when RefreshResource runs on its
				// id.
				this.GetResourceList().Clear();
				this.GetResourceList().Add(item);
				this.RefreshResource(id.Value());
			}
		}
    }
}
