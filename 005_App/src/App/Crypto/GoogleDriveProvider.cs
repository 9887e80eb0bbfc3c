/*
 * Resolves slash-separated paths to resource ids for the inherited ComponentCore by caching path
 * and id in two parallel lists, seeded with "/" mapped to the id fetched for "root". On a miss the
 * parent is resolved first, and its children are listed page by page with a query of the form
 * "'<id>' in parents", caching every child under parent/name. Public operations resolve an id, act
 * on it, then add, move or drop cache entries. The query parameters and the resources list are
 * shared base state that several methods clear and refill.
 */
using System;

namespace App.Crypto {
    internal class GoogleDriveProvider : ComponentCore {
        private TransferClient client;
        public bool IsRefreshing;
        private StringList ids = new StringList();
        private StringList paths = new StringList();
		
		public GoogleDriveProvider(object owner, object settings, TransferClient transferClient) : base(owner, settings) {
			client = transferClient;
			IsRefreshing = false;
			return;
		}
		
		/// <summary>
		/// Forwards the local file spec to the TransferClient given at construction; with a null
		/// client the call does nothing.
		/// </summary>
		protected override internal void OnProgress(LocalFileSpec file) {
			if (client != null) {
				client.SetLocalFile(file);
			}
			return;
		}
		
		/// <summary>
		/// Rebuilding costs one GetFile request for "root", and its GetPrefixName value becomes the
		/// id stored under "/".
		/// </summary>
		private void ResetCache() {
			this.ids.Clear();
			this.paths.Clear();
			ContactRecord root = new ContactRecord();
			this.GetFile("root", IdParameter, root);
			this.ids.Add(root.GetPrefixName());
			this.paths.Add("/");
			return;
		}
		
		/// <summary>
		/// A path already cached keeps its first id.
		/// </summary>
		private void CachePath(string path, string id) {
			if (this.paths.IndexOf(path) < 0) {
				this.paths.Add(path);
				this.ids.Add(id);
			}
			return;
		}
		
		/// <summary>
		/// With children, every cached path that starts with path is removed, and i steps back
		/// after each removal so the entry shifted into slot i is still checked. Without children,
		/// only the exact match goes.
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
		/// An empty path looks up "/"; a miss leaves id unchanged.
		/// </summary>
		private void LookupCachedId(string path, TextBuffer id) {
			if (this.GetLength(path) == 0) {
				path = "/";
			}
			int num = this.paths.IndexOf(path);
			if (num > -1) {
				id.Assign(this.ids.Get(num));
			}
			return;
		}
		
		/// <summary>
		/// Reset, or an empty cache, rebuilds the cache before the lookup. A miss recurses on the
		/// parent; if that leaves id empty, the method returns with no listing and no error.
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
					TextBuffer query = new TextBuffer();
					// Clearing first keeps earlier query parameters from combining with this one;
					// for a parent id X the q value is 'X' in parents.
					this.GetQueryParams().Clear();
					query.AppendChar('\'');
					query.Append(id.Value());
					query.Append("' in parents");
					this.AddQueryParam("q", query.Value());
					bool flag = false;
					do {
						this.ListResources();
						// Every child seen is cached under parent/GetJobTitle with GetPrefixName
						// as its id. A case-insensitive match on the full path sets id and ends
						// this page.
						for (int i = 0; i < this.GetResources().Size(); i++) {
							ContactRecord item = (ContactRecord)this.GetResources().ItemAt(i);
							childPath.Assign(parent.Value());
							childPath.AppendChar('/');
							childPath.Append(item.GetJobTitle());
							this.CachePath(childPath.Value(), item.GetPrefixName());
							if (!childPath.EqualsIgnoreCase(path)) {
								continue;
							}
							id.Assign(item.GetPrefixName());
							flag = true;
							break;
						}
						// Paging stops only once the next page token is empty, and id keeps any
						// match found on an earlier page. With no match, id is cleared and "File
						// not found" is thrown.
						if (this.GetLength(this.GetNextPageToken()) <= 0) {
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
					return;
				}
				else {
					return;
				}
			}
			else {
				return;
			}
		}
		
		public void DeleteFile(string path) {
			TextBuffer id = new TextBuffer();
			this.ResolveId(path, id, false);
			if (id.Length() > 0) {
				this.DeleteResource(id.Value());
				this.ForgetPath(path, false);
			}
		}
		
		public void ExportFile(string path) {
			TextBuffer id = new TextBuffer();
			this.ResolveId(path, id, false);
			if (id.Length() > 0) {
				this.ExportResource(id.Value(), "");
				return;
			}
			else {
				return;
			}
		}

		/// <summary>
		/// Any EngineException during resolution, including a failed listing, yields false; id is
		/// cleared so no partial value counts.
		/// </summary>
		public bool Exists(string path) {
			TextBuffer id = new TextBuffer();
            try {
				this.ResolveId(path, id, false);
			}
			catch (EngineException) {
				id.Clear();
			}
			return id.Length() > 0;
		}
		
		public void RefreshListing(string path) {
			TextBuffer id = new TextBuffer();
			try {
				// IsRefreshing covers only the resolution. The listing below sets its own parents
				// query and pages until no token remains.
				this.IsRefreshing = true;
				this.ResolveId(path, id, false);
			}
			finally {
				this.IsRefreshing = false;
			}
			if (id.Length() > 0) {
				TextBuffer query = new TextBuffer();
				this.GetQueryParams().Clear();
				query.AppendChar('\'');
				query.Append(id.Value());
				query.Append("' in parents");
				this.AddQueryParam("q", query.Value());
				do {
					this.ListResources();
				} while (this.GetLength(this.GetNextPageToken()) > 0);
				return;
			}
			else {
				return;
			}
		}

		public void MakeDirectory(string path, string name) {
			TextBuffer id = new TextBuffer();
			this.ResolveId(path, id, false);
			if (id.Length() > 0) {
				string newId = string.Empty;
				ContactRecord item = new ContactRecord();
				TextBuffer childPath = new TextBuffer();
				// The new item's id comes back from CopyResource, and its full record is fetched
				// so the cached name is the one the service stored.
				newId = this.CopyResource(name, id.Value());
				this.GetFile(newId, "*", item);
				childPath.Assign(path);
				childPath.AppendChar('/');
				childPath.Append(item.GetJobTitle());
				this.CachePath(childPath.Value(), item.GetPrefixName());
				return;
			}
			else {
				return;
			}
		}
		
		public void DeleteFolder(string path) {
			TextBuffer id = new TextBuffer();
			this.ResolveId(path, id, false);
			if (id.Length() > 0) {
				this.DeleteResource(id.Value());
				// Passing true also drops every cached path that begins with this one.
				this.ForgetPath(path, true);
				return;
			}
			else {
				return;
			}
		}
		
		public void RenameFile(string path, string newName) {
			TextBuffer id = new TextBuffer();
			this.ResolveId(path, id, false);
			if (id.Length() > 0) {
				ContactRecord item = new ContactRecord();
				TextBuffer parent = new TextBuffer();
				TextBuffer name = new TextBuffer();
				this.GetFile(id.Value(), "*", item);
				// The record with its new job title is the only entry in the resources list when
				// UpdateResource runs. The cache then moves the path to the parent plus the new
				// title, keeping the same id.
				item.SetJobTitle(newName);
				this.GetResources().Clear();
				this.GetResources().Add(item);
				this.UpdateResource(item.GetPrefixName());
				this.ForgetPath(path, false);
				TransferSession.SplitLastSegment(path, parent, name, false);
				parent.AppendChar('/');
				parent.Append(item.GetJobTitle());
				this.CachePath(parent.Value(), item.GetPrefixName());
				return;
			}
			else {
				return;
			}
		}
		
		public void UploadNewFile(string path, string destination) {
			TextBuffer id = new TextBuffer();
			this.ResolveId(path, id, false);
			if (id.Length() > 0) {
				string newId = string.Empty;
				ContactRecord source = new ContactRecord();
				ContactRecord moved = new ContactRecord();
				TextBuffer childPath = new TextBuffer();
				// The resources list holds one record carrying the resolved id through
				// SetMobilePhone when MoveResource runs. The list is cleared again before the
				// returned id is fetched and cached under path plus its title.
				this.GetResources().Clear();
				source.SetMobilePhone(id.Value());
				this.GetResources().Add(source);
				newId = this.MoveResource(destination, "");
				this.GetResources().Clear();
				this.GetFile(newId, "*", moved);
				childPath.Assign(path);
				childPath.AppendChar('/');
				childPath.Append(moved.GetJobTitle());
				this.CachePath(childPath.Value(), moved.GetPrefixName());
				return;
			}
			else {
				return;
			}
		}
    }
}
