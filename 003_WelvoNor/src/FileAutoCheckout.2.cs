using System;
using System.Threading;
using System.IO;
using WelvoNor;
using WelvoNor.CacheSystem;
using WelvoNor.Connectors;

namespace WelvoNor
{
    /// <summary>
    /// Keeps one cache entry per checked-out file; removing an entry checks the file in and a
    /// near-timeout entry triggers a lock refresh, so the cache contents mirror the server locks
    /// held by this client.
    /// </summary>
    public class FileAutoCheckout
    {
        private LoggerInstance Log;
        private readonly object myLock = new object();


        const uint FILE_WRITE_DATA   = 0x00000002;
        const uint FILE_SHARE_WRITE  = 0x00000002;



        private ObjectCache<CacheInfo> cache;
        private ConnectorManager connectorManager;
        private SiteParams siteParams;
        
        private string[]  extensionsToLock;

        public event OnCheckInHandler OnCheckIn;
        public event OnCheckOutHandler OnCheckOut;

        public FileAutoCheckout(Logger logger, ConnectorManager theConnectorManager, SiteParams theSiteParams, CancellationToken token)
        {
            siteParams = theSiteParams;
            connectorManager = theConnectorManager;


            Log = new LoggerInstance(logger, Logger.SubSystem.CacheManager);
            cache = new ObjectCache<CacheInfo>(token, Log);
        
            // Check every 15 seconds for timed out files if file is within 30 seconds of timeout value then call refresher
            cache.CloseToPurgeInterval = 15;
            cache.OnObjectRemoved += new ObjectCache<CacheInfo>.ObjectRemovedEvent(OnObjectRemoved);
            cache.OnObjectRefresh += new ObjectCache<CacheInfo>.ObjectRefreshEvent(OnObjectRefresh);
            // Entries are compared verbatim with Path.GetExtension output, which includes the
            // leading dot, so the configured list needs dots and no spaces around commas.
            extensionsToLock = siteParams.AutoCheckoutFileTypes.Split(',');
        }
        public  int  OpenFileFilter(CacheFile cacheFile, CacheInfo cacheInfo, uint DesiredAcccess, uint FileAttributes, uint ShareMode)
        {
            const int STATUS_SHARING_VIOLATION = 0x0020;

            int result = 0;

            // All three conditions must hold: a listed extension, write-data access, and no write
            // sharing. A shared-write open never triggers a checkout.
            if ( (Array.IndexOf(extensionsToLock, Path.GetExtension(cacheInfo.FileSpec) ) >= 0) && ((DesiredAcccess & FILE_WRITE_DATA) != 0) &&  (ShareMode & FILE_SHARE_WRITE) == 0)
            {
                // Opening file with write access, also they didn't ask to share write access
                // Now attempt to check out the file

                if (!CheckOutFile(cacheFile, cacheInfo))
                {
                    // A failed checkout is reported as a sharing violation so the opener sees the
                    // file as in use rather than getting a generic error.
                    return STATUS_SHARING_VIOLATION;
                }

            }
           
            return result;
        }
        /// <summary>
        /// Passing true to Remove is what triggers OnObjectRemoved and so the server check-in; a
        /// file that was never checked out has no entry and nothing happens.
        /// </summary>
        public void CloseFileFilter(CacheInfo cacheInfo)
        {
            // We remove the file here. Will cause the check in to occur
            cache.Remove(cacheInfo.FileSpec, true);
        }

        public void UpdateFileFilter(string fileSpec, ref FileCheckoutInfo checkoutInfo)
        {
            if (cache.Lookup(fileSpec, out CacheInfo cacheInfo, true))
            {
                // File is in our cache, test its checkout status
                Log.Info($"File '{fileSpec}' is currently checked out with token '{cacheInfo.CheckoutInfo.Token}'");

                // A copy is returned so the caller cannot change the cached lock state through its
                // reference.
                checkoutInfo = cacheInfo.CheckoutInfo.Clone();
            }
           
        }
        public void ErrorFileFilter(string fileSpec, ref FileCheckoutInfo checkoutInfo, Connector connector, int httpError)
        {            
            // A 412 on WebDAV with a token means the server no longer accepts that lock token, so
            // it is cleared and a fresh lock is taken.
            if (siteParams.IsConnectorWebDAV && httpError == 412 && !string.IsNullOrEmpty(checkoutInfo.Token))
            {
                if (cache.Lookup(fileSpec, out CacheInfo cacheInfo,true))
                {
                    Log.Info($"File '{fileSpec}' returned 412 locking file again");
                    
                    connector.CheckoutInfo.Token = string.Empty;

                    if (connector.FileCheckOut())
                    {
                        cacheInfo.CheckoutInfo = connector.CheckoutInfo.Clone();

                        Log.Info($"New lock token for '{fileSpec}' is '{cacheInfo.CheckoutInfo.Token}'");

                        // Re-adding under the same key stores the new token in the cache.
                        cache.Add(fileSpec, cacheInfo.Clone());
                    }

                   
                }
                else
                {
                    Log.Info($"412 error for file '{fileSpec}' returned however this file is not locked by us");
                    // We do nothing further 
                    return;
                }                
            }

        }

        public void OnRemoteFileAction(ConnectorAction action)
        {
            // Any removal of the remote file in this fashion is interpreted as checking in and removal of the local file
            // The logic is that a renamed file becomes a new file.
            if (action.Type == ConnectorActionType.ChangeRenamed || action.Type == ConnectorActionType.FileDeleted)
            {
                Log.Info($"Remote file action {action.Type} occured for '{action.RemoteFileInfo.FileSpec}' check in file");
                // Remove is called with false here, unlike on close.
                cache.Remove(action.RemoteFileInfo.FileSpec, false);
            }
        }

        public void PurgeCheckedOutFiles()
        {
            Log.Info("Checking in any locked files");
            // Flushing the cache removes every entry, checking in all files still locked at
            // shutdown.
            cache.FlushCache();
        }

        public bool CheckOutFile(CacheFile cacheFile, CacheInfo cacheInfo, bool lookupOnly = false)
        {
            // Serialises checkout against check-in and refresh so one file cannot be locked and
            // released concurrently.
            lock(myLock)
            { 
            if (cache.Lookup(cacheInfo.FileSpec, out CacheInfo existingCache, true))            
            {
                Log.Debug($"CheckOutFile File '{cacheInfo.FileSpec}' is already locked, token {existingCache.CheckoutInfo.Token}");
                // We simply copy this info in
                cacheInfo.CheckoutInfo = existingCache.CheckoutInfo.Clone();
                // Already locked by this client, so no second server call is made; the caller only
                // receives a copy of the existing lock.
                return true;
            }

            // If using fileIds its possible that file exists on the server but we don't yet have a file ID
            if (siteParams.ConnectorUsesFileId && string.IsNullOrEmpty(cacheInfo.FileInfo.ServerFileId))
            {
                // We can't check out a file that doesn't have a file ID yet so ignore for now
                // CloseFile will cause check out to occur after the file has been uploaded
                Log.Info($"Ignoring checkout for not yet uploaded file {cacheInfo.FileSpec}");
                // Success is returned so the open goes ahead even though no lock is held yet.
                return true;
            }

            // Holds the file's write lock while the server is queried and locked; it is released
            // in finally on every return path.
            cacheFile.EnterWriteLock();

            try
            {
                // Before adding to the cache, flag in remote server
                using(ConnectorContext context = new ConnectorContext(connectorManager))
                {
                    
                    Connector connector = context.Connector;

                    cacheInfo.SetupConnector(connector);
                    // Only WebDAV can query existing lock state; other connectors go straight to a
                    // checkout attempt.
                    if (siteParams.IsConnectorWebDAV && connector.FileCheckOutInfo())
                    {
                        // Return file information, its already checked out
                        // Now update just informational items

                        
                        if (connector.CheckoutInfo.LockedByMe)
                        {
                            cacheInfo.CheckoutInfo = connector.CheckoutInfo.Clone();
                            cacheInfo.CheckoutInfo.ServerFileId = connector.RemoteFileInfo.ServerFileId;
                            cache.Add(cacheInfo.FileSpec, cacheInfo.Clone());
                            return true;
                        }
                        else if (connector.CheckoutInfo.LockedByAnotherUser)
                        {
                            // Locked by someone else, so the open is refused.
                            return false;
                        }
                    }
                    // Lookup-only callers never create a lock; with no conflicting lock found they
                    // are told success.
                    if (lookupOnly)
                    {
                        // This file is not found in the cache, we haven't been able to look it up on the server so assume its not checked out
                        // to anyone. Either way we return success
                        return true;
                    }
                    
                    cacheInfo.CheckoutInfo.Owner = siteParams.GetLockOwner();
                    // The token is cleared so the connector requests a new lock instead of
                    // refreshing an old one.
                    cacheInfo.CheckoutInfo.Token = string.Empty;
                    cacheInfo.SetupConnector(connector);
                    if ( connector.FileCheckOut())
                    {
                        cacheInfo.CheckoutInfo = connector.CheckoutInfo.Clone();
                        cacheInfo.CheckoutInfo.ServerFileId = connector.RemoteFileInfo.ServerFileId;
                        // A copy is cached so later changes to the caller's cacheInfo do not alter
                        // the stored lock.
                        cache.Add(cacheInfo.FileSpec, cacheInfo.Clone());

                            if ( OnCheckOut != null) 
                            {
                                CheckInEventArgs checkOutArgs = new CheckInEventArgs();
                                checkOutArgs.FileSpec = cacheInfo.FileSpec;
                                checkOutArgs.ServerFileId = cacheInfo.FileInfo.ServerFileId;
                                checkOutArgs.LockToken = cacheInfo.CheckoutInfo.Token;
                                checkOutArgs.TimeOfCheckIn = Utility.GetCurrentTime();


                                OnCheckOut(checkOutArgs);
                            }

                        return true;
                    }
                }
            }
            finally
            {
                cacheFile.ExitWriteLock();
              }
            }

            // Reached only when FileCheckOut fails.
            return false;
        }

        /// <summary>
        /// Always returns true whatever the check-in result; OnCheckIn fires only when FileCheckIn
        /// succeeded.
        /// </summary>
        public  bool OnObjectRemoved(CacheInfo info)
        {            
            bool result = false;
            lock(myLock)
            {
                using (ConnectorContext context = new ConnectorContext(connectorManager))
                {
                    Connector connector = context.Connector;

                    info.SetupConnector(connector);
                    result = connector.FileCheckIn();
                }
            
                if (OnCheckIn != null & result)
                {
                    CheckInEventArgs checkInArgs = new CheckInEventArgs();
                    checkInArgs.FileSpec = info.FileSpec;
                    checkInArgs.ServerFileId = info.FileInfo.ServerFileId;
                    checkInArgs.LockToken = info.CheckoutInfo.Token;
                    checkInArgs.TimeOfCheckIn = Utility.GetCurrentTime();

                    // Signal to handler that checkin occured
                    OnCheckIn(checkInArgs);
                }
            }
            return true;
        }

        /// <summary>
        /// Called by the cache when an entry is within its refresh window; FileCheckOut with the
        /// existing token extends the lock. A failed refresh leaves the old info in place.
        /// </summary>
        public bool OnObjectRefresh(CacheInfo info)
        {
            // Only applies to WebDAV
            if (!siteParams.IsConnectorWebDAV)
            {
                return true;
            }

            lock (myLock)
            {
                // Logs the current owner and token before the refresh attempt.
                Log.Info($"Refreshing lock token for '{info.FileSpec}' Owner: '{info.CheckoutInfo.Owner}' Token: '{info.CheckoutInfo.Token}'");
                
                using (ConnectorContext context = new ConnectorContext(connectorManager))
                {
                
                    Connector connector = context.Connector;

                    info.SetupConnector(connector);

                    if (connector.FileCheckOut())
                    {
                        Log.Info($"Refreshed lock for '{info.FileSpec}' from '{info.CheckoutInfo.Owner}' to '{connector.CheckoutInfo.Token}'");
                        // The entry is updated in place, so the cache keeps the refreshed token.
                        info.CheckoutInfo = connector.CheckoutInfo.Clone();
                    }
                }
            }
            return true;
        }

        
    }
}
