using BRADETO.Shared;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.IO;
using System.Threading;

namespace WelvoNor.CacheSystem
{
	/// <summary>
	/// Pages through rows of Files in rowid order while a download may still be appending to it.
	/// ReadItem blocks until more rows arrive, and returns null once the download is complete and
	/// no rows remain.
	/// </summary>
	public class CacheDirectoryStreamReader
	{
		public delegate bool OnReadItems(List<WebDriveFileInfo> items, ref long lastRowId, int maxItemsToCache, string querySpec);
		public OnReadItems readItems;

		private int _listIndex = 0;
		private long _lastRowId = 0;
		public string QuerySpec { get; set; }
		public int MaxItemsToCache { get; set; } = 1000;

		private List<WebDriveFileInfo> itemList = new List<WebDriveFileInfo>();
		private AutoResetEvent eventItemsWritten = new AutoResetEvent(false);
		private CacheDirectory _directory;

		public CacheDirectoryStreamReader(CacheDirectory theDirectory)
		{
			_directory = theDirectory;
		}

		public void OnItemWritten(long rowId)
		{
			// Lets us time out on query if needed
			eventItemsWritten.Set();
		}

		public WebDriveFileInfo ReadItem()
		{
			WebDriveFileInfo item = null;

			// Index 0 is the download-complete event. WaitAny returns the lowest signalled index,
			// so completion is noticed even when a write was also signalled.
			WaitHandle[] waitHandles = { _directory.EventDownloadComplete, eventItemsWritten };

			// Read the next set of items if we aren't in the buffer
			if (_listIndex >= itemList.Count)
			{
				_listIndex = 0;
				while (true)
				{
					// Each call replaces the buffer's contents, so _listIndex starts again from 0
					// for each new page.
					readItems(itemList, ref _lastRowId, MaxItemsToCache, QuerySpec);

					if (itemList.Count <= 0)
					{
						// We didn't get any items, but the directory isn't complete
						// yet -- so the queryspec may not have returned any results now or
						// perhaps haven't arrived yet.  Wait for the directory to complete or 
						// the directory to write a new entry

						if (WaitHandle.WaitAny(waitHandles) != 0)
						{
							continue;
						}

						// Directory is completed -- pick up any rows written before completion.
						readItems(itemList, ref _lastRowId, MaxItemsToCache, QuerySpec);
						if (itemList.Count > 0)
						{
							break;
						}

						// No more items returned... we are done.
						return null;
					}
					break;
				}
			}

			if (_listIndex < itemList.Count)
			{
				item = itemList[_listIndex++];
			}

			return item;
		}
	}
}
