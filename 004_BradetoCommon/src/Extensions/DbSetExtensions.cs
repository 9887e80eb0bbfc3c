/*
 * Keeps a JSON copy of a whole entity table in a DbCache folder under the user's Documents folder,
 * with one file per entity type named by its full CLR type name. NxFromCache reads that file when
 * it exists; otherwise it queries the full set and writes the file. NxToCache writes a list the
 * caller already holds. Both methods print exceptions to the console instead of throwing.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using System.Collections.Concurrent;

using static System.Net.Mime.MediaTypeNames;

namespace Bradeto.Common.Extensions
{
    public static class DbSetExtensions
    {
        public static List<T> NxFromCache<T>(this DbSet<T> dbSet, bool overwrite = false) where T : class, new()
        {
            List<T> rList = new List<T>();
            try
            {
                var cacheFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "DbCache");
                var cacheFile = Path.Combine(cacheFolder, dbSet.EntityType.ClrType.FullName + ".json");
                // With overwrite true the file is ignored and the table is read again, which
                // refreshes the cache.
                if (!overwrite && File.Exists(cacheFile))
                {
                    rList = JsonConvert.DeserializeObject<List<T>>(File.ReadAllText(cacheFile));
                }
                else
                {
                    rList = dbSet.ToList();
                    if (!File.Exists(cacheFolder))
                    {
                        Directory.CreateDirectory(cacheFolder);
                    }
                    File.WriteAllText(cacheFile, JsonConvert.SerializeObject(rList));
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"NxFromCache() trap: {ex.Message}");
            }
            // After a failure this holds whatever was assigned before it: an empty list if reading
            // failed, or the queried rows if only the write failed.
            return rList;
        }
        public static List<T> NxToCache<T>(this DbSet<T> dbSet, List<T> dbList) where T : class, new()
        {
            try
            {
                var cacheFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "DbCache");
                var cacheFile = Path.Combine(cacheFolder, dbSet.EntityType.ClrType.FullName + ".json");
                if (!File.Exists(cacheFolder))
                {
                    Directory.CreateDirectory(cacheFolder);
                }
                File.WriteAllText(cacheFile, JsonConvert.SerializeObject(dbList));
            }
            catch (Exception ex)
            {
                Console.WriteLine($"NxToCache() trap: {ex.Message}");
            }
            // Returns the list it was given, whether or not the write succeeded.
            return dbList;
        }
    }
}
