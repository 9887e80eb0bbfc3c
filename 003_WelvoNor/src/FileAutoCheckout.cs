using System;
using System.IO;
using System.Threading;
using WelvoNor.CacheSystem;
using WelvoNor.Connectors;

namespace WelvoNor
{
    /// <summary>
    /// While a file is checked out, its CacheInfo stays in the private cache. Removing that entry,
    /// whether on close, a remote rename or delete, or a flush, triggers OnObjectRemoved, and that
    /// handler does the server check-in.
    /// </summary>
    public class FileAutoCheckout
    {
        public event OnCheckInHandler OnCheckIn;
        public event OnCheckOutHandler OnCheckOut;
        object myLock = new object();
        private LoggerInstance Log;

        /// <summary>
        /// Both masks are 0x2 but are tested against different fields: this one against
        /// DesiredAccess, FILE_SHARE_WRITE against ShareMode.
        /// </summary>
        const uint FILE_WRITE_DATA = 0x00000002;
        const uint FILE_SHARE_WRITE = 0x00000002;
        ObjectCache<CacheInfo> cache;
        ConnectorManager connectorManager;
        SiteParams siteParams;
        string[] extensionsToLock;

        /*
         * The FileAutoCheckout class is a way to support auto checkout of a file. when writing to a file we perform a checkout action. 
         * if we are already checked out, the file is a cache miss from the FileSystem. The object will be removed from the cache
         * and the OnObjectRemove will be called. At this point we check the file in.
         * While the file is checked out we store information about the file in our cache. this is automatically purged in timed_out
         */
        public FileAutoCheckout(Logger logger,ConnectorManager theConnectorManager, SiteParams theSiteParams, CancellationToken token)
        {
            siteParams = theSiteParams;
            connectorManager = theConnectorManager;
            Log = new LoggerInstance(logger,Logger.SubSystem.CacheManager);
            cache = new ObjectCache<CacheInfo>( token, Log );
            cache.CloseToPurgeInterval = 15; // time checking out file to upload
            cache.OnObjectRemoved += OnObjectRemoved;
            cache.OnObjectRefresh += OnObjectRefresh;

            // Entries are compared exactly to Path.GetExtension, which keeps the leading dot.
            // Values must look like ".docx" with no spaces around commas, and matching is
            // case-sensitive.
            extensionsToLock = siteParams.AutoCheckoutFileTypes.Split(',');
        }
        //
        // check if the file is locked by another user
        //
        public int OpenFileFilter(CacheFile cacheFile, CacheInfo cacheInfo, uint DesiredAcccess, uint FileAttributes, uint ShareMode)
        {
            int returnCode = 0;
            // do not checkout for types not in our list
            if (Array.IndexOf(extensionsToLock, Path.GetExtension(cacheInfo.FileSpec)) < 0)
                return returnCode;
            // if writing then somebody is trying to write to the file, do an initial checkout
            bool fileWrite = (DesiredAcccess & FILE_WRITE_DATA) != 0;
            // A lock is taken only when the open writes data and also refuses to share writing.
            // Opens that allow shared writing never check out.
            bool deny = ((ShareMode & FILE_SHARE_WRITE) == 0);
            if ( fileWrite && deny)
            {
                if(!CheckOutFile(cacheFile,cacheInfo))
                {
                    // A nonzero code rejects the open. This happens when the file is locked by
                    // another user or the checkout request fails.
                    return 32;
                }
            }
            return returnCode;
        }
        public void CloseFileFilter(CacheInfo cacheInfo)
        {
            
            // Check-in is not done here. It happens in OnObjectRemoved when the entry leaves the
            // cache.
            cache.Remove(cacheInfo.FileSpec, true);
        }
        //
        // called when we need to check lock status for a file.
        //
        public void UpdateFileFilter(string fileSpec,ref FileCheckoutInfo checkoutInfo)
        {
            CacheInfo cacheInfo;
            if (cache.Lookup(fileSpec, out cacheInfo, true))
            {
                Log.Info($"File '{fileSpec}' is currently checked out with token '{cacheInfo.CheckoutInfo.Token}'");
                // Hand out a copy, so the caller cannot change the cached token.
                checkoutInfo = cacheInfo.CheckoutInfo.Clone();
            }
        }
        public void ErrorFileFilter(string fileSpec, ref FileCheckoutInfo checkoutInfo, Connector connector, int httpError)
        {
            if (siteParams.IsConnectorWebDAV && httpError == 412 && string.IsNullOrEmpty(checkoutInfo.Token) == false)  /* precondition failed, locked file */
            {
                CacheInfo cacheInfo;

                if (cache.Lookup(fileSpec, out cacheInfo, true) == false)
                    Log.Info($"412 error for file '{fileSpec}' returned however this file is not locked by us");
                else
                {
                    Log.Info($"File '{fileSpec}' returned 412 locking file again");
                    // Clearing the token makes FileCheckOut ask for a fresh lock, as CheckOutFile
                    // does for a first checkout, instead of reusing the rejected token.
                    connector.CheckoutInfo.Token = string.Empty;
                    if (connector.FileCheckOut())
                    {
                        cacheInfo.CheckoutInfo = connector.CheckoutInfo.Clone();
                        Log.Info($"New lock token for '{fileSpec}' is '{cacheInfo.CheckoutInfo.Token}'");
                        cache.Add(fileSpec, cacheInfo.Clone());
                    }
                }

            }
        }
        //
        // called when a remote file is renamed, moved or deleted, the file is checked in and dropped from the cache
        public void OnRemoteFileAction(ConnectorAction action)
        {
            if (action.Type == ConnectorActionType.FileRenamed || action.Type == ConnectorActionType.FileDeleted)
            {
                Log.Info($"Remote file action {action.Type} occured for '{action.RemoteFileInfo.FileSpec}' check in file");
                cache.Remove(action.RemoteFileInfo.FileSpec, false);
            }
        }
        public void PurgeCheckedOutFiles()
        {
            Log.Info("Checking in any locked files");
            // Flushing removes every entry, so each locked file goes through OnObjectRemoved and
            // is checked in.
            cache.FlushCache();
        }
        // Called when someone wants to write to the file. We do auto checkout here and
        // auto checkin when the file handle closes
        public bool CheckOutFile(CacheFile cacheFile, CacheInfo cacheInfo, bool lookupOnly = false)
        {
            // Serializes with check-in and refresh, which take the same lock, so one file is never
            // checked out and in at the same time.
            lock (myLock)
            {
                CacheInfo cachedInfo;
                // A cached entry means this process already holds the lock. Reuse its token
                // without calling the server.
                if (cache.Lookup(cacheInfo.FileSpec, out cachedInfo, true))
                {
                    Log.Debug("CheckOutFile File '" + cacheInfo.FileSpec + "' is already locked, token " + cachedInfo.CheckoutInfo.Token);
                    cacheInfo.CheckoutInfo = cachedInfo.CheckoutInfo.Clone();
                    return true;
                }
                if (siteParams.ConnectorUsesFileId)
                {
                    // With file-id connectors, an empty ServerFileId means the file is not on the
                    // server yet. The open goes ahead without a lock.
                    if (string.IsNullOrEmpty(cacheInfo.FileInfo.ServerFileId))
                    {
                        Log.Info($"Ignoring checkout for not yet uploaded file {cacheInfo.FileSpec}");
                        return true;
                    }
                }

                // The file's write lock covers the server calls. The finally block releases it on
                // every return path.
                cacheFile.EnterWriteLock();
                try
                {
                    using (ConnectorContext context = new ConnectorContext(connectorManager))
                    {
                        Connector connector = context.Connector;

                        // if file is WebDAV then use check lock to see if the same user has already checked in
                        cacheInfo.SetupConnector(connector);
                        // WebDAV only: query the current lock first. If we already hold it, adopt
                        // that token. If another user holds it, refuse. If the query fails, fall
                        // through to a normal checkout.
                        if (siteParams.IsConnectorWebDAV && connector.FileCheckOutInfo() == true)
                        {
                            if (connector.CheckoutInfo.LockedByMe == true)
                            {
                                cacheInfo.CheckoutInfo = connector.CheckoutInfo.Clone();
                                cacheInfo.CheckoutInfo.ServerFileId = connector.RemoteFileInfo.ServerFileId;
                                cache.Add(cacheInfo.FileSpec, cacheInfo.Clone());
                                return true;
                            }
                            if (connector.CheckoutInfo.LockedByAnotherUser)
                            {
                                return false;
                            }
                        }
                        // A lookup never takes a lock. true here only means no other user was seen
                        // holding it.
                        if (lookupOnly)
                        {
                            return true;
                        }
                        cacheInfo.CheckoutInfo.Owner = siteParams.GetLockOwner();
                        cacheInfo.CheckoutInfo.Token = string.Empty;
                        // Set up the connector again so it picks up the new Owner and the cleared
                        // token.
                        cacheInfo.SetupConnector(connector);
                        if (connector.FileCheckOut())
                        {
                            cacheInfo.CheckoutInfo = connector.CheckoutInfo.Clone();
                            cacheInfo.CheckoutInfo.ServerFileId = connector.RemoteFileInfo.ServerFileId;
                            cache.Add(cacheInfo.FileSpec, cacheInfo.Clone());

                            // we need to notify we have a token
                            if (OnCheckOut != null)
                            {
                                // The checkout event reuses the check-in argument type.
                                // TimeOfCheckIn holds the checkout time.
                                CheckInEventArgs args = new CheckInEventArgs();
                                args.FileSpec = cacheInfo.FileSpec;
                                args.ServerFileId = cacheInfo.FileInfo.ServerFileId;
                                args.LockToken = cacheInfo.CheckoutInfo.Token;
                                args.TimeOfCheckIn = Utility.GetCurrentTime();
                                OnCheckOut(args);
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
            // Reached only when FileCheckOut reports failure.
            return false;
        }

        /// <summary>
        /// Always returns true, even if the server check-in fails. OnCheckIn fires only after a
        /// successful check-in.
        /// </summary>
        public bool OnObjectRemoved(CacheInfo info)        /* called when file times out and needs to checkin */
        {
            bool success = false;
            lock (myLock)
            {
                using (ConnectorContext context = new ConnectorContext(connectorManager))
                {
                    Connector connector = context.Connector;
                    info.SetupConnector(connector);
                    success = connector.FileCheckIn();
                }
                if (OnCheckIn != null & success)
                {
                    // we need to notify we have a token
                    CheckInEventArgs args = new CheckInEventArgs();
                    args.FileSpec = info.FileSpec;
                    args.ServerFileId = info.FileInfo.ServerFileId;
                    args.LockToken = info.CheckoutInfo.Token;
                    args.TimeOfCheckIn = Utility.GetCurrentTime();
                    OnCheckIn(args);
                }
            }
            return true;
        }
        // just for WebDav, refresh the lock
        public bool OnObjectRefresh(CacheInfo info)
        {
            // Only WebDAV locks need refreshing. For other connectors this is a no-op.
            if(siteParams.IsConnectorWebDAV == false)
            {
                return true;
            }
            lock (myLock)
            {
                
                Log.Info($"Refreshing lock token for '{info.FileSpec}' Owner: '{info.CheckoutInfo.Owner}' Token: '{info.CheckoutInfo.Token}'");
                using ( ConnectorContext context = new ConnectorContext(connectorManager) )
                {
                    Connector connector = context.Connector;

                    info.SetupConnector(connector);
                    // The connector is set up with the cached token, so this renews the existing
                    // lock. On failure, the old CheckoutInfo is kept unchanged.
                    if ( connector.FileCheckOut())
                    {
                        Log.Info($"Refreshed lock for '{info.FileSpec}' from '{info.CheckoutInfo.Owner}' to '{connector.CheckoutInfo.Token}'");
                        info.CheckoutInfo = connector.CheckoutInfo.Clone();
                    }
                }
            }
            return true;
        }
    }
}
