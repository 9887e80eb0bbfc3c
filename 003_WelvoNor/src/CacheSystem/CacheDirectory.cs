/*
 * Keeps one folder's directory listing in a SQLite database and fills it from a remote connector.
 * EnsureFileIsValid starts DownloadDirectory on a background task. That task clears the Files
 * table, streams connector items through a CacheDirectoryStreamWriter into OnWriteItems, and
 * finally signals EventDownloadComplete. Readers such as FileFind and CacheDirectoryStreamReader
 * block on that event until then. DownloadDirectoryAsync instead fills a FilesAsync table while
 * Files stays readable, then swaps it in under the write side of the shared cacheLock. Single-file
 * edits take that write lock and refresh changeToken, which lets a background download notice that
 * the listing changed while it ran.
 */
using Microsoft.Data.Sqlite;
using Newtonsoft.Json;
using BRADETO.Shared;
using WelvoNor.Connectors;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.IO;
using System.IO.Compression;
using System.Threading;
using System.Threading.Tasks;

namespace WelvoNor.CacheSystem
{
	public class CacheDirectory : IDisposable
	{
		/// <summary>
		/// Guards _taskDownloadDirectory and _tokenDownload, so that starting, finishing and
		/// aborting a download see one consistent task reference.
		/// </summary>
		private readonly object myLock = new object();

		public ConnectorManager ConnectorManager { get; set; }

		/// <summary>
		/// Starts signaled, so FileFind and stream readers do not block before any download has
		/// been requested. DownloadPending resets it and DirectoryDownloadComplete sets it again.
		/// </summary>
		public ManualResetEvent EventDownloadComplete { get; private set; } = new ManualResetEvent(true);

		public event OnAddFilesToListingHandler OnAddFilesToListing;

		private string _dbFileSpec { get; set; }

		public delegate void OnDirItemWritten(long lastRowId);

		/// <summary>
		/// Raised with 0 after each committed batch in OnWriteItems. Every reader returned by
		/// GetStreamListFiles subscribes here, so a waiting reader wakes and re-queries.
		/// </summary>
		public OnDirItemWritten ItemWritten;

		/// <summary>
		/// Shared lock passed in by the caller. DownloadDirectory holds the read side for the whole
		/// download, so FileCreate, FileUpdate and FileDelete, which need the write side, wait
		/// until the listing is complete.
		/// </summary>
		ReaderWriterLockSlim cacheLock;
		private string _dbFileSpecOnDisk;
		private ObjectPool<SqliteConnection> pool;
		private CacheInfo CacheInfo;
		/// <summary>
		/// Created up front so AbortDownloadAndWait and OnDirectoryAddItem have a token to check
		/// even before the first download. DownloadStart replaces it for each new download.
		/// </summary>
		private CancellationTokenSource _tokenDownload = new CancellationTokenSource();
		private Task<bool> _taskDownloadDirectory;
		/// <summary>
		/// Lets EnsureFileIsValid return only once the background task has cleared Files and holds
		/// the read lock.
		/// </summary>
		ManualResetEvent eventDownloadStarted = new ManualResetEvent(false);
		ManualResetEvent eventShutDown = new ManualResetEvent(false);
		private LoggerInstance Log;
		/// <summary>
		/// Replaced on every single-file edit. DownloadDirectoryAsync compares its value at the
		/// start and at the end to detect edits made during the download.
		/// </summary>
		private string changeToken;
		private bool IsLocalOnly = false;

		public CacheDirectory(string dbFileSpec, CacheInfo theCacheInfo, ConnectorManager theConnectorManager, LoggerInstance log, ReaderWriterLockSlim theCacheLock, bool fileIsLocalOnly = false)
		{
			IsLocalOnly = fileIsLocalOnly;
			cacheLock = theCacheLock;
			CacheInfo = theCacheInfo;
			ConnectorManager = theConnectorManager;
			Log = log;
			_dbFileSpecOnDisk = dbFileSpec;
			// The pool's connections are opened with this "Filename=<path>" connection string
			// through ConnectionFactory.
			_dbFileSpec = string.Format("Filename={0}", dbFileSpec);
			// Runs at construction so the Files table and its index exist before any query or
			// download touches them.
			Initialize();
		}

		public void Dispose()
		{
			// Both fields are nulled after disposal, so a second Dispose call does nothing.
			if (_tokenDownload != null)
			{
				_tokenDownload.Dispose();
				_tokenDownload = null;
			}
			if (pool != null)
			{
				pool.RemoveAll();
				pool = null;
			}
		}

		private void Initialize()
		{
			if (pool == null)
			{
				// The pool builds each new connection through ConnectionFactory. Every
				// CacheDatabaseContext draws from this pool.
				pool = new ObjectPool<SqliteConnection>(() => { return ConnectionFactory(); });
			}

			using (CacheDatabaseContext ctx = GetDatabaseContext())
			{
				// Create default tables		
				CreateTable("Files", ctx.Connection);

				// Lookups, updates and deletes all match on FileNameUpperCase, which this index
				// serves.
				String sql = $"CREATE INDEX IF NOT EXISTS IdxFileName ON Files(FileNameUpperCase);";
				ctx.Connection.ExecuteNonQuery(sql);
			}
		}

		private void SetChangeToken()
		{
			changeToken = Utility.GetChangeToken();
		}

		/// <summary>
		/// Reports true from the moment EnsureFileIsValid stores the task until its continuation
		/// clears the reference, whatever the task's outcome.
		/// </summary>
		public bool DownloadInProgress()
		{
			bool inProgress = false;
			lock (myLock)
			{
				if (_taskDownloadDirectory != null)
				{
					inProgress = true;
				}
			}
			return inProgress;
		}

		/// <summary>
		/// Resets EventDownloadComplete first so that readers arriving from now on wait for the new
		/// listing. It then gives the download a fresh token, because a token cancelled by an
		/// earlier abort would stop the new download at its first item.
		/// </summary>
		private void DownloadStart()
		{
			// Indicate we are downloading
			DownloadPending();

			// Rest cancellation token
			lock (myLock)
			{
				_tokenDownload = new CancellationTokenSource();
			}
		}

		/// <summary>
		/// Starts a download only when the cached info is invalid, no download task is running and
		/// the directory is not local-only. Otherwise it returns at once. It holds myLock while
		/// waiting, so a concurrent caller cannot start a second download.
		/// </summary>
		public void EnsureFileIsValid()
		{
			lock (myLock)
			{
				// Do we have listing and is it valid time wise?
				if (!CacheInfo.IsValid && _taskDownloadDirectory == null && !IsLocalOnly)
				{
					Log.Info($"Directory '{CacheInfo.FileSpec}' is not valid, download directory");

					DownloadStart();

					// Reset before the task starts so that the wait below cannot pass on a signal
					// left over from an earlier download.
					eventDownloadStarted.Reset();

					Log.Info(string.Format("Downloading directory '{0}'", CacheInfo.FileSpec));
					_taskDownloadDirectory = Task.Factory.StartNew(() =>
					{
						return DownloadDirectory(ConnectorManager, CacheInfo);
					}, _tokenDownload.Token, TaskCreationOptions.LongRunning, TaskScheduler.Default);
					// Runs on any outcome, including fault and cancellation. It releases the task
					// under myLock so that DownloadInProgress turns false and a later call can
					// start a new download.
					_taskDownloadDirectory.ContinueWith((t1) =>
					{
						if (t1.Status == TaskStatus.RanToCompletion)
							_ = t1.Result;
						lock (myLock)
						{
							if (_taskDownloadDirectory != null)
								_taskDownloadDirectory.Dispose();
							_taskDownloadDirectory = null;
						}
					}, TaskScheduler.Default);

					// Returns once DownloadDirectory has emptied Files, or once it has ended
					// early; its finally block sets this event too.
					eventDownloadStarted.WaitOne();
				}

			}
		}

		/// <summary>
		/// Called from DownloadDirectory's finally block on every exit. The Stale flag is cleared
		/// only on success, so a failed or cancelled download leaves the listing marked stale.
		/// Setting the event last releases the waiting readers after the state is recorded.
		/// </summary>
		private void DirectoryDownloadComplete(bool success)
		{
			Log.Info($"Directory listing '{CacheInfo.FileSpec}' id='{CacheInfo.FileId}' is complete success({success})");

			CacheInfo.DownloadedTime = Utility.GetCurrentTime();
			CacheInfo.ChangeState(CacheInfo.ContentState.Complete, success);
			CacheInfo.UpdateLastValidateTime();
			if (success)
			{
				CacheInfo.ClearStateFlags(CacheInfo.ContentState.Stale);
			}

			EventDownloadComplete.Set();
		}

		/// <summary>
		/// Cancels the current token and waits for the download task while holding myLock. Because
		/// DownloadDirectory's finally block always sets EventDownloadComplete, the final wait
		/// returns once that download has ended.
		/// </summary>
		public void AbortDownloadAndWait()
		{
			lock (myLock)
			{
				if (_tokenDownload != null)
				{
					Log.Debug($"Aborting listing for {CacheInfo.FileSpec}");
					_tokenDownload.Cancel();
				}

				if (_taskDownloadDirectory != null)
				{
					try
					{
						Log.Verbose($"Aborting directory listing '{CacheInfo.FileSpec}' ...");
						Task[] tasks = new Task[] { _taskDownloadDirectory };
						// A cancelled or faulted task makes WaitAll throw AggregateException. That
						// exception is logged here and not rethrown.
						Task.WaitAll(tasks);
						Log.Verbose($"Listing task complete for '{CacheInfo.FileSpec}'");
					}
					catch (AggregateException taskException)
					{
						Log.Error("Directory download aborted ", taskException);
					}
				}

				// Let waiting writers know that they are releaved but the data isn't valid until download completes			
				WaitForDownloadToComplete();
			}
		}

		public CacheDatabaseContext GetDatabaseContext()
		{
			return new CacheDatabaseContext(pool);
		}

		/// <summary>
		/// Makes WaitForDownloadToComplete block until the next DirectoryDownloadComplete.
		/// </summary>
		public void DownloadPending()
		{
			EventDownloadComplete.Reset();
		}

		public void WaitForDownloadToComplete()
		{
			EventDownloadComplete.WaitOne();
		}

		/// <summary>
		/// Raises OnAddFilesToListing so subscribers can write extra items into the same stream. It
		/// returns false only if a subscriber set Cancel. With no subscribers it returns true.
		/// </summary>
		private bool AddCacheFilesToListing(CacheDirectoryStreamWriter writer)
		{
			if (OnAddFilesToListing != null)
			{
				AddFilesToListingEventArgs listingArgs = new AddFilesToListingEventArgs();

				// Setup Convience properties of Directory
				listingArgs.FolderId = CacheInfo.FileId;
				listingArgs.StreamWriter = writer;
				listingArgs.Directory = this;

				// Add additional directory items to the stream.  In this case we are adding local items.
				OnAddFilesToListing(CacheInfo.FileId, listingArgs);
				if (listingArgs.Cancel)
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Refreshes the listing without blocking readers. Rows go into FilesAsync, and Files is
		/// replaced only if the connector listing succeeds, no subscriber cancels, and no
		/// single-file edit changed changeToken meanwhile. For example, if FileCreate runs
		/// mid-download, the tokens differ and the new listing is discarded with false.
		/// </summary>
		public bool DownloadDirectoryAsync(ConnectorManager connectorManager, CacheInfo cacheInfo)
		{
			bool success = false;
			Log.Info(string.Format("Downloading directory (async) '{0}'", CacheInfo.FileSpec));

			string beginChangeToken = changeToken;

			/* For Asynchronous download, we don't do anything with the cache lock 
			 * This allows reads from the current 'Files' table and download to FilesAsync
			*/
			using (CacheDatabaseContext ctx = GetDatabaseContext())
			{
				CreateTable("FilesAsync", ctx.Connection);
				
				// Empties rows left in FilesAsync by an earlier run that did not reach the rename.
				ctx.Connection.ExecuteNonQuery("DELETE FROM FilesAsync;");
			}

			using (ConnectorContext theConnectorContext = new ConnectorContext(connectorManager))
			{
				Connector connector = theConnectorContext.Connector;

				var handler = new DirListWriteItem(OnDirectoryAddItem);
				// Items from the connector land in FilesAsync, not Files, through OnWriteItems.
				var streamWriter = GetStreamWriter("FilesAsync");
				connector.UserObject = streamWriter;
				connector.OnDirListWriteItem += handler;
				connector.RemoteFileInfo.FileSpec = cacheInfo.FileSpec;
				connector.RemoteFileInfo.ServerFileId = cacheInfo.FileInfo.ServerFileId;
				connector.RemoteFileInfo.ServerParentFileId = cacheInfo.FileInfo.ServerParentFileId;
				connector.RemoteFileInfo.Flags = cacheInfo.FileInfo.Flags;
				// Items reach OnDirectoryAddItem, which reads the writer from the event's
				// UserObject.
				cacheInfo.SetupConnector(connector);

				try
				{					
					// Add items we get from the connector
					if (connector.DirectoryList())
					{
						// Tell our writer to write any remaining entries ( not necessary full item count )
						streamWriter.FlushItems();

						// Validate mode is at the shallowest level -- could be a metadata change.  Did the mod
						// time change? 
						if (connector.siteParams.CacheParams.Directory.ValidateMode == ValidationMode.Compare &&
							!connector.siteParams.CacheParams.ServerChangeListEnable && !CacheInfo.FileInfo.IsSharedWithMe)
						{
							cacheInfo.SetupConnector(connector);
							if (connector.FileGetInfo())
							{
								CacheInfo.ServerModTimeWhenCached = connector.RemoteFileInfo.LastModifiedTime;
							}
						}

						// Allow client to add items and conditionally cancel too		
						if (!AddCacheFilesToListing(streamWriter))
						{
							return false;
						}

						// Take the write lock to rename listings
						cacheLock.EnterWriteLock();
						try
						{
							if (beginChangeToken != changeToken)
							{
								// May want to consider a rename or some sort here -- we detect changes but simply retry. 
								Log.Info($"Directory '{CacheInfo.FileSpec}' was modified during download, discarding listing");
								return false;
							}

							using (CacheDatabaseContext ctx = GetDatabaseContext())
							{						
								using (SqliteTransaction transaction = ctx.Connection.BeginTransaction())
								{
									ctx.Transaction = transaction;

									// Drop existing Files table
									ctx.Connection.ExecuteNonQuery("DROP TABLE IF EXISTS Files;DROP INDEX IF EXISTS IdxFileName;");

									// Rename our async download to Files
									ctx.Connection.ExecuteNonQuery($"ALTER TABLE FilesAsync RENAME TO Files;");

									// Recreate index
									string sql = $"CREATE INDEX IF NOT EXISTS IdxFileName ON Files(FileNameUpperCase);";
									ctx.Connection.ExecuteNonQuery(sql);							

									// Drop, rename and index rebuild commit together. If any step
									// throws, the transaction is disposed uncommitted and the old
									// Files table remains.
									transaction.Commit();

									Log.Info($"Renamed async directory table to Files table for {CacheInfo.FileSpec}");
								}
							}

							// Indicate cache is valid
							CacheInfo.DownloadedTime = Utility.GetCurrentTime();
							CacheInfo.ClearStateFlags(CacheInfo.ContentState.Stale);
						}
						finally
						{
							cacheLock.ExitWriteLock();
						}

						success = true;
					}
				}
				finally
				{
					// Unhooks the handler and clears the writer reference on every exit, so the
					// pooled connector does not keep writing into this directory.
					connector.OnDirListWriteItem -= handler;
					connector.UserObject = null;
					connector.UserParam = null;

					Log.Info($"Background directory listing complete for '{CacheInfo.FileSpec}' Files in Folder: {streamWriter.ItemWriteCount} return({success})");
				}
			}
			return success;
		}

		/// <summary>
		/// Runs for each item the connector lists. Returning false once the current token is
		/// cancelled is the download's only cancellation check. Names are trimmed before the ".dav"
		/// comparison, so " .dav " is skipped too.
		/// </summary>
		private bool OnDirectoryAddItem(object sender, DirListEventArgs e)
		{
			CacheDirectoryStreamWriter streamWriter = (CacheDirectoryStreamWriter)e.UserObject;

			if (_tokenDownload != null && _tokenDownload.IsCancellationRequested)
			{
				return false;
			}

			e.FileInfo.FileSpec = e.FileInfo.FileSpec.Trim();
			if (e.FileInfo.FileSpec.Equals(".dav", StringComparison.InvariantCultureIgnoreCase))
			{
				// Ignoring these files
				return true;
			}

			// The writer buffers items and hands them in batches to OnWriteItems; FlushItems
			// writes the remainder.
			streamWriter.WriteItem(e.FileInfo);

			return true;
		}

		/// <summary>
		/// Fills Files in place while holding the read side of cacheLock. Readers of the lock can
		/// query the partial table, but writers wait. Overwrite runs before eventDownloadStarted is
		/// set, so EnsureFileIsValid's caller never sees the old rows mixed with new ones.
		/// </summary>
		public bool DownloadDirectory(ConnectorManager connectorManager, CacheInfo cacheInfo)
		{
			bool success = false;
			int itemCount = 0;
			/* Download Directory must obtain the database lock... or there can be consistency issues while download is taking place
			* We are ready to download, but, there have been directory changes (i.e. add/delete) -- so we clear the cache and download a
			* clean listing which should resolve the consistency issues.  
			* */

			cacheLock.EnterReadLock();
			try
			{
				Log.Info($"Downloading directory listing for '{cacheInfo.FileSpec}'");

				// clear local cache
				Overwrite();

				// Must set this after we overwrite the local cache since other threads wait on it
				eventDownloadStarted.Set();

				using (ConnectorContext theConnectorContext = new ConnectorContext(connectorManager))
				{
					Connector connector = theConnectorContext.Connector;

					var handler = new DirListWriteItem(OnDirectoryAddItem);
					var streamWriter = GetStreamWriter("Files");
					connector.UserObject = streamWriter;
					connector.OnDirListWriteItem += handler;
					connector.RemoteFileInfo.FileSpec = cacheInfo.FileSpec;
					connector.RemoteFileInfo.ServerFileId = cacheInfo.FileInfo.ServerFileId;
					connector.RemoteFileInfo.ServerParentFileId = cacheInfo.FileInfo.ServerParentFileId;
					connector.RemoteFileInfo.Flags = cacheInfo.FileInfo.Flags;
					cacheInfo.SetupConnector(connector);

					try
					{
						// Add items we get from the connector
						if (connector.DirectoryList())
						{
							// Success is set before the subscriber hook runs, so if a subscriber
							// cancels, it is reset before the method returns false.
							success = true;

							// Tell our writer to write any remaining entries ( not necessary full item count )
							streamWriter.FlushItems();

							// Allow client to add items and conditionally cancel too		
							if (!AddCacheFilesToListing(streamWriter))
							{
								success = false;
								return false;
							}

							// Validate mode is at the shallowest level -- could be a metadata change.  Did the mod
							// time change? 
							if (connector.siteParams.CacheParams.Directory.ValidateMode == ValidationMode.Compare &&
								!connector.siteParams.CacheParams.ServerChangeListEnable && !CacheInfo.FileInfo.IsSharedWithMe)
							{
								cacheInfo.SetupConnector(connector);
								if (connector.FileGetInfo())
								{
									CacheInfo.ServerModTimeWhenCached = connector.RemoteFileInfo.LastModifiedTime;
								}
							}

							// Indicate cache is valid
							CacheInfo.DownloadedTime = Utility.GetCurrentTime();
						}
						else
						{
							// Allow client to add items and conditionally cancel too		
							if (!AddCacheFilesToListing(streamWriter))
							{
								return false;
							}
						}
					}
					finally
					{
						connector.OnDirListWriteItem -= handler;
						connector.UserObject = null;
						connector.UserParam = null;
						// Taken here because the writer is scoped to this block, while the count
						// is logged in the outer finally.
						itemCount = streamWriter.ItemWriteCount;
					}
				}
			}
			finally
			{
				Log.Info($"Listing complete for '{CacheInfo.FileSpec}' Files in Folder: {itemCount} return({success})");

				// This always runs, on cancellation and failure too, so that anything waiting on
				// eventDownloadStarted or EventDownloadComplete is released.
				eventDownloadStarted.Set();
				DirectoryDownloadComplete(success);

				cacheLock.ExitReadLock();
			}

			return success;
		}

		/// <summary>
		/// Rows do not store the parent, so the parent id is always taken from this directory's own
		/// server id.
		/// </summary>
		public void ReaderToWebDriveFileInfo(DbDataReader reader, ref WebDriveFileInfo info)
		{
			info.FromReader(reader);
			info.ServerParentFileId = CacheInfo.FileInfo.ServerFileId;
		}

		/// <summary>
		/// Pages through Files by ROWID, which the Id INTEGER PRIMARY KEY column aliases. With
		/// lastRowId 0 and maxItemsToCache 1000, the first call returns rows 1..1000 and advances
		/// lastRowId to the last item's RowId. The next call continues after that row. An empty
		/// page leaves items empty and still returns true.
		/// </summary>
		public bool OnListItems(List<WebDriveFileInfo> items, ref long lastRowId, int maxItemsToCache, string querySpec)
		{
			items.Clear();

			// Get records after our last rowId
			using (CacheDatabaseContext ctx = GetDatabaseContext())
			{
				// lastRowId and maxItemsToCache are numbers, so this interpolation adds only
				// digits to the SQL.
				string query = $"SELECT * FROM Files WHERE ROWID > {lastRowId} ORDER BY ROWID LIMIT {maxItemsToCache};";
				using (DbDataReader reader = ctx.Connection.ExecuteReader(query))
				{
					if (reader == null)
						return false;

					if (reader.Read())
					{
						do
						{
							// Use Reader and zero allocation ReadSpan
							WebDriveFileInfo item = new WebDriveFileInfo();
							ReaderToWebDriveFileInfo(reader, ref item);
							item.ServerParentFileId = CacheInfo.FileInfo.ServerFileId;

							items.Add(item);
							lastRowId = item.RowId;
						}
						while (reader.Read());
					}
					reader.Close();
				}
			}

			return true;
		}

		/// <summary>
		/// Wires a reader to this directory. readItems pages through OnListItems, and ItemWritten
		/// wakes the reader when a new batch commits.
		/// </summary>
		public CacheDirectoryStreamReader GetStreamListFiles(string querySpec)
		{
			CacheDirectoryStreamReader streamReader = new CacheDirectoryStreamReader(this);
			ItemWritten += new OnDirItemWritten(streamReader.OnItemWritten);
			streamReader.QuerySpec = querySpec;
			streamReader.readItems += OnListItems;
			return streamReader;
		}

		/// <summary>
		/// The writer's table name decides whether batches go to Files or FilesAsync.
		/// </summary>
		public CacheDirectoryStreamWriter GetStreamWriter(string tableName)
		{
			CacheDirectoryStreamWriter streamWriter = new CacheDirectoryStreamWriter(tableName);
			streamWriter.writeItems += OnWriteItems;
			return streamWriter;
		}

		/// <summary>
		/// Inserts one batch in a single transaction, so a batch commits wholly or not at all. It
		/// notifies stream readers only after the commit, so their next query can see the new rows.
		/// </summary>
		public bool OnWriteItems(string TableName, List<WebDriveFileInfo> items, ref long lastRowId)
		{
			using (CacheDatabaseContext ctx = GetDatabaseContext())
			{
				using (SqliteTransaction transaction = ctx.Connection.BeginTransaction())
				{
					foreach (var item in items)
					{
						FileAddNoLock(item, ctx.Connection, transaction, TableName, FileAddMode.Insert);
					}

					transaction.Commit();
					ItemWritten?.Invoke(0);
				}
			}
			return true;
		}

		private void CreateTable(string table, SqliteConnection connection, SqliteTransaction transaction = null)
		{
			// FileName and FileNameUpperCase are both UNIQUE, so adding an existing name
			// (case-insensitively, via the upper-case column) fails with a constraint error.
			// FileAddNoLock treats that error as success.
			SqliteCommand createCommand = new SqliteCommand($"CREATE TABLE IF NOT EXISTS {table} (Id INTEGER PRIMARY KEY, FileName TEXT UNIQUE, FileNameUpperCase TEXT UNIQUE, CreationDate INTEGER, ModifiedDate INTEGER, LastAccessDate INTEGER, FileAttributes INTEGER, FileLength INTEGER, ServerFileId TEXT, Metadata TEXT, Flags INTEGER );", connection, transaction);

			_ = createCommand.ExecuteNonQuery();
			createCommand.Dispose();
		}

		/// <summary>
		/// Deletes rows but keeps the table and index, so readers and the writer can keep using
		/// Files.
		/// </summary>
		public void Overwrite()
		{
			using (CacheDatabaseContext ctx = GetDatabaseContext())
			{
				ctx.Connection.ExecuteNonQuery("DELETE FROM Files;");
			}
		}
		public SqliteConnection ConnectionFactory()
		{
			return new SqliteConnection(_dbFileSpec);
		}



		/// <summary>
		/// Matches case-insensitively through the upper-cased name. It returns true only when
		/// exactly one row was removed, so a missing name gives false. The change token is
		/// refreshed even if the delete throws.
		/// </summary>
		public bool FileDelete(string fileName)
		{
			bool success = false;

			cacheLock.EnterWriteLock();
			try
			{
				using (CacheDatabaseContext ctx = GetDatabaseContext())
				{
					using (SqliteCommand queryCommand = ctx.Connection.CreateCommand())
					{
						queryCommand.CommandText = $"DELETE FROM Files WHERE FileNameUpperCase=$FileNameUpperCase;";
						queryCommand.Parameters.AddWithValue("$FileNameUpperCase", Utility.UpperCaseFileSpec(fileName));
						success = (queryCommand.ExecuteNonQuery() == 1);
					}
				}
			}
			finally
			{
				SetChangeToken();
				cacheLock.ExitWriteLock();
			}
			return success;
		}

		/// <summary>
		/// Takes the write lock, so it waits while DownloadDirectory holds the read side. A pending
		/// async download will discard its listing because the change token changes.
		/// </summary>
		public bool FileCreate(WebDriveFileInfo info, FileAddMode fileAddMode = FileAddMode.Insert)
		{
			bool success = false;

			cacheLock.EnterWriteLock();
			try
			{
				using (CacheDatabaseContext ctx = GetDatabaseContext())
				{
					success = FileAddNoLock(info, ctx.Connection, null, "Files", fileAddMode);
				}
			}
			finally
			{
				SetChangeToken();
				cacheLock.ExitWriteLock();
			}
			return success;
		}

		/// <summary>
		/// FileName can be null -- will update existing entry 
		/// </summary>
		/// <param name="info"></param>
		/// <param name="oldFileName"></param>
		/// <returns></returns>
		public bool FileUpdate(WebDriveFileInfo info, string oldFileName = null)
		{
			bool success = false;

			// With oldFileName set, the row found under the old name is renamed. For example,
			// info.FileName "b.txt" with oldFileName "a.txt" updates the row keyed by the
			// upper-cased "a.txt" to carry "b.txt".
			string updateFileName = oldFileName ?? info.FileName;

			cacheLock.EnterWriteLock();
			try
			{
				using (CacheDatabaseContext ctx = GetDatabaseContext())
				{
					using (SqliteCommand queryCommand = ctx.Connection.CreateCommand())
					{
						queryCommand.CommandText = "UPDATE Files " +
							"SET FileName=$FileName," +
							"FileNameUpperCase=$FileNameUpperCase," +
							"ServerFileId=$ServerFileId," +
							"CreationDate=$CreationDate," +
							"ModifiedDate=$ModifiedDate," +
							"LastAccessDate=$LastAccessDate," +
							"FileAttributes=$FileAttributes," +
							"FileLength=$FileLength," +
							"Flags=$Flags," +
							"Metadata=$Metadata " +
							"WHERE FileNameUpperCase=$OldFileNameUpperCase;";

						queryCommand.Parameters.AddWithValue("$OldFileNameUpperCase", Utility.UpperCaseFileSpec(updateFileName));
						queryCommand.Parameters.AddWithValue("$FileName", info.FileName);
						queryCommand.Parameters.AddWithValue("$FileNameUpperCase", Utility.UpperCaseFileSpec(info.FileName));
						queryCommand.Parameters.AddWithValue("$ServerFileId", info.ServerFileId == null ? DBNull.Value : info.ServerFileId);
						// Times are stored as DateTime.ToBinary longs, which keep the
						// DateTimeKind, and FromReader must decode them the same way.
						queryCommand.Parameters.AddWithValue("$CreationDate", info.CreationTime.ToBinary());
						queryCommand.Parameters.AddWithValue("$ModifiedDate", info.LastModifiedTime.ToBinary());
						queryCommand.Parameters.AddWithValue("$LastAccessDate", info.LastAccessTime.ToBinary());
						queryCommand.Parameters.AddWithValue("$FileAttributes", (Int32)info.FileAttributes);
						queryCommand.Parameters.AddWithValue("$FileLength", info.FileLength);
						queryCommand.Parameters.AddWithValue("$Flags", info.Flags);

						if (info.Metadata != null)
						{
							string metaData = JsonConvert.SerializeObject(info.Metadata);
							queryCommand.Parameters.AddWithValue("$Metadata", metaData);
						}
						else
						{
							queryCommand.Parameters.AddWithValue("$Metadata", DBNull.Value);
						}

						// False when no row matches the old name. A rename onto an existing name
						// violates UNIQUE and throws, because this method has no catch.
						success = (queryCommand.ExecuteNonQuery() == 1);
					}
				}
			}
			finally
			{
				SetChangeToken();
				cacheLock.ExitWriteLock();
			}

			return success;
		}

		/// <summary>
		/// Writes one row on the given connection without touching cacheLock; callers hold whatever
		/// lock they need. Insert fails on a duplicate name, Upsert overwrites the row with the
		/// same FileName, and Update rewrites the row matching the upper-cased name. Names that
		/// Utility.FileIsDots accepts are skipped and reported as success.
		/// </summary>
		public bool FileAddNoLock(WebDriveFileInfo info, SqliteConnection connection, SqliteTransaction transaction = null, string tableName = "Files", FileAddMode fileAddMode = FileAddMode.Insert)
		{
			bool success = false;

			// Ignore dots...
			if (Utility.FileIsDots(info.FileName))
			{
				return true;
			}

			using (SqliteCommand queryCommand = connection.CreateCommand())
			{
				if (fileAddMode == FileAddMode.Update)
				{
					queryCommand.CommandText = "UPDATE " + tableName +
					" SET FileName=$FileName," +
					"FileNameUpperCase=$FileNameUpperCase," +
					"ServerFileId=$ServerFileId," +
					"CreationDate=$CreationDate," +
					"ModifiedDate=$ModifiedDate," +
					"LastAccessDate=$LastAccessDate," +
					"FileAttributes=$FileAttributes," +
					"FileLength=$FileLength," +
					"Flags=$Flags," +
					"Metadata=$Metadata " +
					"WHERE FileNameUpperCase=$FileNameUpperCase;";
				}
				else if (fileAddMode == FileAddMode.Upsert)
				{
					queryCommand.CommandText = "INSERT INTO " + tableName + " " +
					"(FileName," +
					"FileNameUpperCase," +
					"ServerFileId," +
					"CreationDate," +
					"ModifiedDate," +
					"LastAccessDate," +
					"FileAttributes," +
					"FileLength," +
					"Flags," +
					"Metadata" +
					") " +
					"VALUES" +
					"($FileName," +
					"$FileNameUpperCase," +
					"$ServerFileId," +
					"$CreationDate," +
					"$ModifiedDate," +
					"$LastAccessDate," +
					"$FileAttributes," +
					"$FileLength," +
					"$Flags," +
					"$Metadata) " +
					"ON CONFLICT(FileName) DO UPDATE " +
					"SET FileName=$FileName," +
					"FileNameUpperCase=$FileNameUpperCase," +
					"ServerFileId=$ServerFileId," +
					"CreationDate=$CreationDate," +
					"ModifiedDate=$ModifiedDate," +
					"LastAccessDate=$LastAccessDate," +
					"FileAttributes=$FileAttributes," +
					"FileLength=$FileLength," +
					"Flags=$Flags," +
					"Metadata=$Metadata";
				}
				else
				{
					queryCommand.CommandText = "INSERT INTO " + tableName + " " +
					"(FileName," +
					"FileNameUpperCase," +
					"ServerFileId," +
					"CreationDate," +
					"ModifiedDate," +
					"LastAccessDate," +
					"FileAttributes," +
					"FileLength," +
					"Flags," +
					"Metadata" +
					") " +
					"VALUES" +
					"($FileName," +
					"$FileNameUpperCase," +
					"$ServerFileId," +
					"$CreationDate," +
					"$ModifiedDate," +
					"$LastAccessDate," +
					"$FileAttributes," +
					"$FileLength," +
					"$Flags," +
					"$Metadata);";
				}

				// Use shared transaction if needed
				if (transaction != null)
				{
					// Needed when the connection has an open transaction, as in OnWriteItems,
					// because the command must join that transaction to run.
					queryCommand.Transaction = transaction;
				}

				queryCommand.Parameters.AddWithValue("$FileName", info.FileName);
				queryCommand.Parameters.AddWithValue("$FileNameUpperCase", Utility.UpperCaseFileSpec(info.FileName));
				queryCommand.Parameters.AddWithValue("$ServerFileId", info.ServerFileId == null ? DBNull.Value : info.ServerFileId);
				queryCommand.Parameters.AddWithValue("$CreationDate", info.CreationTime.ToBinary());
				queryCommand.Parameters.AddWithValue("$ModifiedDate", info.LastModifiedTime.ToBinary());
				queryCommand.Parameters.AddWithValue("$LastAccessDate", info.LastAccessTime.ToBinary());
				queryCommand.Parameters.AddWithValue("$FileAttributes", (Int32)info.FileAttributes);
				queryCommand.Parameters.AddWithValue("$FileLength", info.FileLength);
				queryCommand.Parameters.AddWithValue("$Flags", info.Flags);

				if (info.Metadata != null)
				{
					string metaData = JsonConvert.SerializeObject(info.Metadata);
					queryCommand.Parameters.AddWithValue("$Metadata", metaData);
				}
				else
				{
					queryCommand.Parameters.AddWithValue("$Metadata", DBNull.Value);
				}

				try
				{
					success = (queryCommand.ExecuteNonQuery() == 1);

					// Much better way of doing this...
					if (success)
					{
						// Reads back the new row's id so that info.RowId matches the ROWID paging
						// used by OnListItems.
						queryCommand.CommandText = "select last_insert_rowid()";
						var id = (Int64)queryCommand.ExecuteScalar();
						info.RowId = id;
					}
				}
				catch (SqliteException error)
				{
					// This results from a re-used file.  We only cache off the info, and it's entirely possible the underlying directory
					// has been pre-seeded ahead of of cached directory entry.  Add conflict results in an exception, Update insert results
					// in nothing.  We don't do updates for Add in the main files since the directory has higher priority than metadata (per
					// meta data rules), etc. 
					if (error.SqliteErrorCode == 19)
						success = true;
					else
						Log.Error("Exception adding file to directory listing.", error);
				}

				return success;
			}
		}

		/// <summary>
		/// Same as the overload above, but on a pooled connection of its own, with no transaction.
		/// </summary>
		public bool FileAddNoLock(WebDriveFileInfo info, string tableName = "Files", FileAddMode fileAddMode = FileAddMode.Insert)
		{
			bool success = false;

			using (CacheDatabaseContext ctx = GetDatabaseContext())
			{
				success = FileAddNoLock(info, ctx.Connection, null, tableName, fileAddMode);
			}

			return success;
		}

		/// <summary>
		/// Holds the read lock and then waits for any running download to finish. A lookup during a
		/// download therefore answers from the complete listing, not from a partly filled table. A
		/// missing name returns false with fileInfo null.
		/// </summary>
		public bool FileFind(string fileName, out WebDriveFileInfo fileInfo)
		{
			bool success = false;

			fileInfo = null;

			cacheLock.EnterReadLock();
			try
			{
				WaitForDownloadToComplete();

				using (CacheDatabaseContext ctx = GetDatabaseContext())
				{
					using (SqliteCommand queryCommand = ctx.Connection.CreateCommand())
					{
						queryCommand.CommandText = $"SELECT * FROM Files WHERE FileNameUpperCase=$FileNameUpperCase;";
						queryCommand.Parameters.AddWithValue("$FileNameUpperCase", Utility.UpperCaseFileSpec(fileName));
						using (SqliteDataReader reader = queryCommand.ExecuteReader())
						{
							if (reader == null)
								return false;

							if (reader.Read())
							{
								fileInfo = new WebDriveFileInfo();
								ReaderToWebDriveFileInfo(reader, ref fileInfo);

								success = true;
							}
						}
					}
				}
			}
			finally
			{
				cacheLock.ExitReadLock();
			}

			return success;
		}

		/// <summary>
		/// Reuses one info object for every row, since each one is only logged and then
		/// overwritten.
		/// </summary>
		private void DumpAllFilesToLog()
		{
			Log.Info("===> DUMP OF FILES FOR " + CacheInfo.FileSpec);

			using (CacheDatabaseContext ctx = GetDatabaseContext())
			{
				using (SqliteCommand queryCommand = ctx.Connection.CreateCommand())
				{
					queryCommand.CommandText = $"SELECT * FROM Files;";

					using (SqliteDataReader reader = queryCommand.ExecuteReader())
					{
						WebDriveFileInfo fileInfo = new WebDriveFileInfo();
						while (reader.Read())
						{
							ReaderToWebDriveFileInfo(reader, ref fileInfo);

							Log.Info("File: " + fileInfo.FileName);
						}
					}
				}
			}

			Log.Info("<=== DUMP OF FILES FOR " + CacheInfo.FileSpec);
		}
		/// <summary>
		/// A valid or stale listing is read straight from the database. Otherwise the context
		/// streams the listing while it downloads. It always returns true.
		/// </summary>
		public bool EnumerationOpen(string querySpec, out ICacheEnumerationContext context)
		{
			if (CacheInfo.IsValid || CacheInfo.IsStale)
			{
				context = new CacheEnumerationContextSelect(GetDatabaseContext());				
			}
			else
			{
				context = new CacheEnumerationContext(this, querySpec);
			}
			return true;
		}
	}
}
