/*
 * Maps slash paths onto a bucket-id based API inherited from B2Connection. Each path loses one
 * leading and one trailing slash and is split into a bucket name and a key. The bucket name is
 * turned into a bucket id through a name-to-id cache filled from bucket listings, and most
 * operations pass that id, not the name, to the base call. Listing options and the start file name
 * are shared base state cleared in finally blocks, and IsListing is raised while a listing
 * resolves its bucket.
 */
using System;

namespace App.Crypto {
    internal class S3BucketProvider : B2Connection {
        private TransferClient client;
        public bool IsListing;
        private TextBuffer pathBuffer = new TextBuffer();
        private DateTimeFormatter formatter = new DateTimeFormatter();
        private TextBuffer timestampBuffer = new TextBuffer();
        /// <summary>
        /// bucketIds and bucketNames are parallel: the name at an index belongs to the id at the
        /// same index, and both lists change together.
        /// </summary>
        private StringList bucketIds = new StringList();
        private StringList bucketNames = new StringList();

        public S3BucketProvider(object owner, object settings) : base(owner, settings) {
            this.IsListing = false;
        }

        /// <summary>
        /// Zero returns an empty string without formatting. If formatting throws, the number itself
        /// is written, so 1500 gives "1500".
        /// </summary>
        public string FormatTimestamp(long timestamp) {
            this.timestampBuffer.Clear();
            if (timestamp == 0L) {
                return this.timestampBuffer.Value();
            }
            try {
                this.formatter.SetFromUnixMilliseconds(timestamp);
                this.formatter.FormatInto(this.timestampBuffer, "yyyy-MM-ddTHH:mm:ss.xxx'Z'");
            }
            catch (System.Exception) {
                this.timestampBuffer.AppendNumber(timestamp);
            }
            return this.timestampBuffer.Value();
        }
		
		/// <summary>
		/// Strips at most one leading and one trailing slash, so "/a/b/" becomes "a/b" and "//a"
		/// becomes "/a". The result is built in the reused pathBuffer field.
		/// </summary>
		private string TrimSlashes(string path) {
			this.pathBuffer.Assign(path);
			if (this.pathBuffer.StartsWith("/")) {
				this.pathBuffer.RemoveLeading(1);
			}
			if (this.pathBuffer.EndsWith("/")) {
				this.pathBuffer.Slice(0, this.pathBuffer.Length() - 1);
			}
			return this.pathBuffer.Value();
		}

        /// <summary>
        /// Empty names and "/" are not cached. Names are stored trimmed, and a name already present
        /// keeps its first id.
        /// </summary>
        private void CacheBucket(string name, string id) {
            if (this.GetLength(name) == 0 || this.CompareText("/", name) == 0) {
                return;
            }
            name = this.TrimSlashes(name);
            if (this.bucketNames.IndexOf(name) < 0) {
                this.bucketNames.Add(name);
                this.bucketIds.Add(id);
            }
        }

        /// <summary>
        /// Looks up by id, not by name; an unknown id is ignored.
        /// </summary>
        private void ForgetBucket(string id) {
            int i = this.bucketIds.IndexOf(id);
            if (i > -1) {
                this.bucketNames.RemoveAt(i);
                this.bucketIds.RemoveAt(i);
            }
        }
		
		/// <summary>
		/// Returns false for an empty, "/" or uncached name, leaving bucketId untouched.
		/// </summary>
		private bool TryGetCachedBucketId(string name, TextBuffer bucketId) {
			if (this.GetLength(name) == 0 || this.CompareText("/", name) == 0) {
				return false;
			}
			else {
				name = this.TrimSlashes(name);
				int num = this.bucketNames.IndexOf(name);
				if (num <= -1) {
					return false;
				}
				else {
					bucketId.Assign(this.bucketIds.Get(num));
					return true;
				}
			}
		}
		
		/// <summary>
		/// Callers pass the same buffer as name and output, as in ResolveBucketId(bucket.Value(),
		/// bucket). The name is read first, so on return that buffer holds the bucket id instead of
		/// the name.
		/// </summary>
		private void ResolveBucketId(string name, TextBuffer bucketId) {
			TextBuffer trimmed = new TextBuffer();
			trimmed.Assign(this.TrimSlashes(name));
			if (!this.TryGetCachedBucketId(trimmed.Value(), bucketId)) {
				TextBuffer bucketName = new TextBuffer();
				TextBuffer rest = new TextBuffer();
				TransferSession.SplitLastSegment(trimmed.Value(), bucketName, rest, true);
				// On a miss, one ListBuckets call is made. Buckets are cached until the first
				// case-insensitive name match, which ends the loop; no match throws "Bucket not
				// found" with bucketId cleared.
				this.ListBuckets();
				bool flag = false;
				for (int i = 0; i < this.GetBuckets().Size(); i++) {
					BucketInfo bucket = (BucketInfo)this.GetBuckets().ItemAt(i);
					this.CacheBucket(bucket.GetBucketName(), bucket.GetBucketId());
					if (bucketName.EqualsIgnoreCase(bucket.GetBucketName())) {
						bucketId.Assign(bucket.GetBucketId());
						flag = true;
						break;
					}
				}
				if (!flag) {
					bucketId.Clear();
					TextBuffer message = new TextBuffer();
					message.Assign("Bucket not found: ");
					message.Append(bucketName.Value());
					throw new EngineException(ErrorMissingValue, message.Value());
				}
			}
		}
		
		public void DeleteFile(string path) {
			TextBuffer bucket = new TextBuffer();
			TextBuffer key = new TextBuffer();
			path = this.TrimSlashes(path);
			TransferSession.SplitLastSegment(path, bucket, key, true);
			// From here on, bucket holds the resolved id that ProcessFile receives.
			this.ResolveBucketId(bucket.Value(), bucket);
			this.ProcessFile(bucket.Value(), key.Value());
		}

        public void DownloadFile(string path) {
            TextBuffer bucket = new TextBuffer();
            TextBuffer key = new TextBuffer();
            path = this.TrimSlashes(path);
            TransferSession.SplitLastSegment(path, bucket, key, true);
            this.CreateEntry(bucket.Value(), key.Value());
        }
		
		public void ListDirectory(string path, bool recursive) {
			TextBuffer bucket = new TextBuffer();
			TextBuffer key = new TextBuffer();
			path = this.TrimSlashes(path);
			TransferSession.SplitLastSegment(path, bucket, key, true);
			if (bucket.Length() == 0) {
				this.ListBuckets();
				return;
			}
			else {
				// IsListing is true only while the bucket id is resolved, and it is reset even if
				// resolution throws.
				try {
					this.IsListing = true;
					this.ResolveBucketId(bucket.Value(), bucket);
				}
				finally {
					this.IsListing = false;
				}
				// Non-recursive listings use "/" as delimiter, and a key such as logs becomes the
				// prefix logs/. Pages are requested while GetNextFileName is non-empty.
				if (!recursive) {
					this.SetDelimiter("/");
				}
				if (key.Length() > 0) {
					if (!key.EndsWith("/")) {
						key.Append("/");
					}
					this.SetPrefix(key.Value());
				}
				try {
					do {
						this.ListFileNames(bucket.Value());
					} while (this.GetLength(this.GetNextFileName()) > 0);
				}
				finally {
					// Clearing delimiter, prefix and start file name keeps the next listing from
					// starting filtered or mid-bucket.
					this.SetDelimiter("");
					this.SetPrefix("");
					this.SetStartFileName("");
				}
			}
		}

        public void MakeDirectory(string path) {
            TextBuffer bucket = new TextBuffer();
            TextBuffer key = new TextBuffer();
            path = this.TrimSlashes(path);
            TransferSession.SplitLastSegment(path, bucket, key, true);
            // An empty key creates the bucket and caches its name with the id CreateBucket
            // returns, so later paths into it skip the bucket listing.
            if (key.Length() == 0) {
                string bucketId = string.Empty;
                bucketId = this.CreateBucket(bucket.Value(), "");
                this.CacheBucket(bucket.Value(), bucketId);
                return;
            }
            else {
                // A folder is stored as an object whose key ends in "/", written into the resolved
                // bucket id.
                if (!key.EndsWith("/")) {
                    key.Append("/");
                }
                this.ResolveBucketId(bucket.Value(), bucket);
                this.PutObject(bucket.Value(), key.Value());
                return;
            }
        }
		
		public void RemoveDirectory(string path) {
			TextBuffer bucket = new TextBuffer();
			TextBuffer key = new TextBuffer();
			path = this.TrimSlashes(path);
			TransferSession.SplitLastSegment(path, bucket, key, true);
			// Resolution happens before either branch, so an unknown bucket throws even for a
			// key-only removal.
			this.ResolveBucketId(bucket.Value(), bucket);
			if (key.Length() == 0) {
				// All file versions are listed page by page while a next file id remains, then
				// visited from the last to the first.
				do {
					this.ListFileVersions(bucket.Value());
				} while (this.GetLength(this.GetNextFileId()) > 0);
				FileInfo version = null;
				for (int i = this.GetFileVersions().Size() - 1; i >= 0; i = checked(i - 1)) {
					version = (FileInfo)this.GetFileVersions().ItemAt(i);
					// Versions whose action is "start" are cancelled with CancelLargeFile; all
					// others are deleted as versions.
					if (this.CompareText("start", version.GetAction()) == 0) {
						this.CancelLargeFile(version.GetFileId());
					}
					else {
						this.DeleteFileVersion(version.GetFileId());
					}
				}
				// The bucket is deleted by id, and its cache entry is dropped by the same id.
				this.DeleteBucketById(bucket.Value());
				this.ForgetBucket(bucket.Value());
				return;
			}
			else {
				// For a key, the folder entry key/ is passed to ProcessFile, the same call
				// DeleteFile uses.
				if (!key.EndsWith("/")) {
					key.Append("/");
				}
				this.ProcessFile(bucket.Value(), key.Value());
				return;
			}
		}

		public void UploadFile(string path, bool overwrite) {
			TextBuffer bucket = new TextBuffer();
			TextBuffer key = new TextBuffer();
			path = this.TrimSlashes(path);
			TransferSession.SplitLastSegment(path, bucket, key, true);
			// The probe runs on the bucket name and key as split, before resolution, and only when
			// overwrite is false.
			if (!overwrite && this.ObjectExists(bucket.Value(), key.Value())) {
				throw new EngineException(ErrorOverwriteDenied, "Item with the same name already exists.");
			}
			else {
				this.ResolveBucketId(bucket.Value(), bucket);
				this.PutObject(bucket.Value(), key.Value());
				return;
			}
		}
    }
}
