/*
 * Serves cache items one by one from a buffered batch, refilling it through the readItems delegate
 * when the buffer is used up. The row-id and used-time cursors go by reference so the callback can
 * keep its position between batches; readItems must be assigned before the first ReadItem call.
 */
using System;
using System.Collections.Generic;

namespace WelvoNor.CacheSystem
{
    public class CacheDatabaseStreamReader
    {
        public int MaxItemsToCache { set; get; } = 250;

        List<CacheInfo> itemList = new List<CacheInfo>();

        int _listIndex = 0;
        long _lastRowId = 0;
        long _lastUsedTime = 0;

        public OnReadItems readItems;

        public string QuerySpec { get; set; }

        CacheDatabase.DatabaseEnumerationOptions _enumOptions;

        public CacheDatabaseStreamReader(CacheDatabase.DatabaseEnumerationOptions enumOptions)
        { 
                         
            _enumOptions = enumOptions;
        }


        public CacheInfo ReadItem()
        {
            CacheInfo item = null;

            if (_listIndex >= itemList.Count)
            {
                _listIndex = 0;
                readItems(itemList, ref _lastRowId, ref _lastUsedTime, MaxItemsToCache, _enumOptions);
            }

            // Null here means the refill produced no items; the delegate's bool result is not
            // checked.
            if (_listIndex < itemList.Count)
            {
                item = itemList[_listIndex++];

            }

            return item;
        }





        public delegate bool OnReadItems(List<CacheInfo> items, ref long lastRowId, ref long lastUsedTime, int maxItemsToCache, CacheDatabase.DatabaseEnumerationOptions enumOptions);
    }
}
