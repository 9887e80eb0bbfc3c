/*
 * Decides whether a cached entry must be refetched, using the file cache parameters and, where the
 * connector supports it, a comparison with the server's modification time. IsStale is its only
 * operation, and the SiteParams and logger it keeps come from the constructor.
 */
using System;

namespace WelvoNor.CacheSystem
{
    public class CacheValidate
    {
        private SiteParams siteParams;
        private LoggerInstance Log;
        public CacheValidate(SiteParams theSiteParams, LoggerInstance logInstance)
        {
            siteParams = theSiteParams;
            Log = logInstance;
        }
        /// <summary>
        /// Returns true when the cached copy must not be used as is. Disabled caching is always
        /// stale, and shared-with-me entries expire on age alone. Expiration mode, or Compare mode
        /// where the connector cannot validate, checks age. Compare mode with a capable connector
        /// asks the server, and a failed server lookup counts as fresh.
        /// </summary>
        public bool IsStale(CacheInfo cacheInfo, WelvoNor.Connectors.Connector connector, CacheFileParams cacheFileParams)
        {
            if (!cacheFileParams.Enable)
            {
                return true;
            }
            if (cacheInfo.FileInfo.IsSharedWithMe)
            {
                // Shared files must be refetched when they expire
                TimeSpan ageTs = DateTime.UtcNow.Subtract(cacheInfo.DownloadedTime);
                // Shared entries get at least 120 seconds. An ExpireTimeInSeconds of 30 becomes
                // 120, so a copy downloaded 150 seconds ago is stale and one 100 seconds old is
                // not.
                int ShareWithMeExpireTimeInSeconds = cacheFileParams.ExpireTimeInSeconds;
                if (ShareWithMeExpireTimeInSeconds < 120)
                {
                    ShareWithMeExpireTimeInSeconds = 120;
                }
                if (ageTs.TotalSeconds > ShareWithMeExpireTimeInSeconds)
                {
                    Log.Info(String.Format("File '{0}' has expired after being in cache for {1} seconds", cacheInfo.FileSpec, ageTs.TotalSeconds));
                    return true;
                }
                return false;
            }
            // Falls back to pure expiry when the connector cannot validate this file, even in
            // validate-and-expire mode.
            if (cacheFileParams.ValidateMode == ValidationMode.Expiration || (cacheFileParams.ValidateMode == ValidationMode.Compare && connector.CanValidateFile(cacheInfo.FileSpec) == false))
            {
                TimeSpan ageTs = DateTime.UtcNow.Subtract(cacheInfo.DownloadedTime);
                if (ageTs.TotalSeconds > cacheFileParams.ExpireTimeInSeconds)
                {
                    Log.Info(String.Format("File '{0}' has expired after being in cache for {1} seconds", cacheInfo.FileSpec, ageTs.TotalSeconds));
                    return true;
                }
            }
            if (cacheFileParams.ValidateMode == ValidationMode.Compare && connector.CanValidateFile(cacheInfo.FileSpec))
            {
                // The connector is pointed at this entry before FileGetInfo, which fills the
                // RemoteFileInfo used below.
                cacheInfo.SetupConnector(connector);

                Log.Info($"Validating file '{cacheInfo.FileSpec}' id='{cacheInfo.FileInfo.ServerFileId}' against server copy.");
                if (connector.FileGetInfo())
                {
                    if (Utility.TimesAreEqual(connector.RemoteFileInfo.LastModifiedTime, cacheInfo.ServerModTimeWhenCached, 1) == false)
                    {
                        Log.Info($"Cached file '{cacheInfo.FileSpec}' Modified='{Utility.FormatDateTime(cacheInfo.ServerModTimeWhenCached.ToLocalTime())}' Size: {Utility.FormatBytes(cacheInfo.FileInfo.FileLength)} is out of date with server copy Modified='{Utility.FormatDateTime(connector.RemoteFileInfo.LastModifiedTime.ToLocalTime())}' Size: {Utility.FormatBytes(connector.RemoteFileInfo.FileLength)}");
                        // When stale files are refreshed in the foreground, the server's time and
                        // length are copied into the cache entry for files before reporting stale;
                        // directories are left unchanged.
                        if (cacheFileParams.UpdateStaleFilesInBackground == false && cacheInfo.IsFile)
                        {
                            cacheInfo.FileInfo.LastModifiedTime = connector.RemoteFileInfo.LastModifiedTime;
                            cacheInfo.FileInfo.FileLength = connector.RemoteFileInfo.FileLength;
                        }
                        return true;
                    }
                    else
                    {
                        Log.Info($"Cached file '{cacheInfo.FileSpec}' is up to date with server copy dated '{Utility.FormatDateTime(connector.RemoteFileInfo.LastModifiedTime)}'");
                    }

                }
            }
            return false;
        }
    }
}
