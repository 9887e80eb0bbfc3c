/*
 * Hands out cached item info one at a time from a stream reader that fetches batches from the
 * given database.
 */
namespace WelvoNor.CacheSystem
{
    public class CacheDatabaseEnumeration:WDResult       
    {
        LoggerInstance Log;

        CacheDatabaseStreamReader reader;



        public CacheDatabaseEnumeration(CacheDatabase theDb, LoggerInstance theLogger,
                                        CacheDatabase.DatabaseEnumerationOptions enumOptions)
        {

            Log = theLogger;
            reader = new CacheDatabaseStreamReader(enumOptions);
            // The reader calls the database's list method each time its buffered batch is used up.
            reader.readItems += new CacheDatabaseStreamReader.OnReadItems(theDb.OnListCacheItems);
        }

        public CacheInfo ReadItem()
        {
            return reader.ReadItem();
        }
    }
}
