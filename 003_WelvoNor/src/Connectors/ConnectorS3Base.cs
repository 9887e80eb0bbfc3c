using System;
using System.Collections.Generic;
using System.IO;

namespace WelvoNor.Connectors
{
    /// <summary>
    /// S3 base connector. Handles common S3 functionality shared between
    /// AmazonS3 connector and Google Storage connector.
    /// 
    /// Clients should inherit this class and implement all base abstract functions
    /// </summary>
    public abstract class ConnectorS3Base : Connector
    {
        #region base connector methods

        public ConnectorS3Base(SiteParams siteParameters, UserParams userParameters, Logger logger, string id)
            : base(siteParameters, userParameters, logger, id)
        {
        }

        #endregion

        #region extension methods

        // returns this region for bucket
        protected abstract string ClientGetBucketLocation();

        // abort the current operation
        protected abstract void ClientInterrupt();
        #endregion

        #region protected vars

        public enum BucketListMode { SingleBucket, AllBuckets, SpecificBucketList };
        protected BucketListMode bucketListMode = BucketListMode.AllBuckets;

        protected bool _enableListDirectoryEvent = true;

        // Bucket name and region being accessed
        protected virtual string ClientBucket { get; set; }
        protected virtual string ClientRegion { get; set; }
        #endregion

        protected string rootDir = "/";
        public List<BucketInfo> Buckets;

        // called from OnBrowse handler
        protected void OnPrefixList(object sender, string prefix)
        {
            // For S3, all files are returned, so we continue to ignore the mask and sort mode.
            // Only the file attributes and file length is handled.
            FileAttributes fileAttributes = FileAttributes.Directory;
            // The trailing slash is trimmed first so the last segment is the folder name rather
            // than an empty string; for "photos/2020/" this yields "2020".
            prefix = Utility.GetFileName(prefix.TrimEnd('/'));

            dirListEventArgs.FileInfo.FileSpec = prefix;

            dirListEventArgs.FileInfo.FileAttributes = fileAttributes;
            dirListEventArgs.FileInfo.LastModifiedTime = Utility.GetCurrentTime();
            dirListEventArgs.FileInfo.CreationTime = dirListEventArgs.FileInfo.LastModifiedTime;
            dirListEventArgs.FileInfo.LastAccessTime = dirListEventArgs.FileInfo.LastModifiedTime;
            // Prefixes inherit the region of the bucket currently being listed, so each folder
            // entry carries the same region as its bucket.
            dirListEventArgs.FileInfo.ServerFileId = ClientRegion;
            dirListEventArgs.FileInfo.FileLength = 0;

            // With the event disabled, the entry is copied into RemoteFileInfo instead of being
            // reported, which lets a caller probe a single prefix without emitting a listing.
            if (_enableListDirectoryEvent)
            {
                // caller will return TRUE if we should continue enumerating
                if (!OnDirListHandler(dirListEventArgs))
                {
                    // if caller returns FALSE, cancel the current operation
                    ClientInterrupt();
                }
            }
            else
            {
                // just update the current remote file info and return
                RemoteFileInfo.FileSpec = dirListEventArgs.FileInfo.FileSpec;
                RemoteFileInfo.FileAttributes = dirListEventArgs.FileInfo.FileAttributes;
                RemoteFileInfo.LastModifiedTime = dirListEventArgs.FileInfo.LastModifiedTime;
                RemoteFileInfo.CreationTime = dirListEventArgs.FileInfo.CreationTime;
                RemoteFileInfo.LastAccessTime = dirListEventArgs.FileInfo.LastAccessTime;
                RemoteFileInfo.FileLength = dirListEventArgs.FileInfo.FileLength;
            }
        }

        /// <summary>
        /// Reports one bucket as a directory entry. Returns false only when the listing handler
        /// asked to stop, after the running operation has been interrupted.
        /// </summary>
        protected bool HandleBucketDirListEvent(string bucketName, string region, string creationDate)
        {
            FileAttributes fileAttributes = FileAttributes.Directory;

            dirListEventArgs.FileInfo.FileSpec = bucketName;

            dirListEventArgs.FileInfo.FileAttributes = fileAttributes;

            // add date
            if (String.IsNullOrEmpty(creationDate))
            {
                // Without a creation date the bucket shows the current time, so its timestamps
                // change on every listing.
                dirListEventArgs.FileInfo.LastModifiedTime = Utility.GetCurrentTime();
            }
            else
            {
                dirListEventArgs.FileInfo.LastModifiedTime = Utility.ParseTimeISO8601(creationDate, false);
            }
            dirListEventArgs.FileInfo.CreationTime = dirListEventArgs.FileInfo.LastModifiedTime;
            dirListEventArgs.FileInfo.LastAccessTime = dirListEventArgs.FileInfo.LastModifiedTime;
            dirListEventArgs.FileInfo.FileLength = 0;

            // keep track of current bucket name
            ClientBucket = bucketName;

            // default to getting the region for bucket
            if (String.IsNullOrEmpty(region))
            {
                // The region is fetched from the server only when the listing did not supply one;
                // ClientRegion is left unchanged when a region is passed in.
                ClientRegion = ClientGetBucketLocation();
                region = ClientRegion;
            }
            dirListEventArgs.FileInfo.ServerFileId = region;

            if (_enableListDirectoryEvent)
            {
                // caller will return TRUE if we should continue enumerating
                if (!OnDirListHandler(dirListEventArgs))
                {
                    // if caller returns FALSE, cancel the current operation
                    ClientInterrupt();
                    return false;
                }
            }
            return true;
        }

        // format a path to a prefix by removing leading path separators and
        // appending a trailing path separator if needed
        protected string GetPrefixForPath(string fileSpec)
        {
            // An empty or root path maps to the empty prefix, which lists from the top of the
            // bucket.
            string prefix = string.Empty;

            if (String.IsNullOrEmpty(fileSpec) || Utility.IsRootFolder(fileSpec))
            {
                return prefix;
            }

            // Leading slashes are removed and one trailing slash is guaranteed, so "\docs\reports"
            // becomes "docs/reports/".
            prefix = NormalizePath(fileSpec).TrimStart('/');

            if (!prefix.EndsWith("/"))
            {
                prefix += "/";
            }
            return prefix;

        }

        // normalize a path to a S3 standard path
        protected string NormalizePath(string fileSpec)
        {
            return fileSpec.Replace('\\', '/');
        }

        #region helpers for common functions

        // parse out the bucket and region names from fileSpec.
        protected string GetRemoteFileSpec(bool isDirectory = false)
        {
            string bucketName;
            string bucketRegion;
            string fileSpec = ParseRemoteFileSpec(RemoteFileInfo.FileSpec, isDirectory,
                out bucketName, out bucketRegion);
            // In single-bucket mode the configured bucket and region are kept, because the path
            // carries no bucket segment.
            if (bucketListMode != BucketListMode.SingleBucket)
            {
                ClientBucket = bucketName;
                ClientRegion = bucketRegion;
            }

            Log.Info($"File: {RemoteFileInfo.FileSpec} Bucket: {ClientBucket} Region: {ClientRegion}");
            return fileSpec;
        }


        // standard method to format remote file path. This method will return a path start with
        // a path start with a single path separator. The remaining path is normalized to use
        // the unix path separator.
        protected string FormatRemoteFile(string fileSpec)
        {
            string cleanFilespec = fileSpec.Replace('\\', '/');
            // The result always starts with rootDir followed by the path with forward slashes.
            return Utility.Combine(rootDir, cleanFilespec, true);
        }


        // in S3, the top level is a bucket list (or single bucket in some cases). The bucket
        // must be the first segment of the fileSpec.
        protected string ParseRemoteFileSpec(string remoteFileSpec, bool isDirectory, out string bucket, out string region)
        {
            string s3FileSpec = FormatRemoteFile(remoteFileSpec);
            bucket = string.Empty;
            region = string.Empty;
            // When buckets are listed, the first path segment is the bucket name and the rest is
            // the object key.
            if (bucketListMode != BucketListMode.SingleBucket)
            {
                // get bucket name form filespec
                string root = Utility.GetRootFolder(s3FileSpec);
                bucket = root;

                // if bucket name is missing here
                BucketInfo b = Buckets.Find(item => item.Name == root);
                if (b != null)
                {
                    region = b.Region;
                }
                // remove the leading bucket name and the leading slash
                string bucketPrefix = "/" + bucket;
                if (s3FileSpec.StartsWith(bucketPrefix))
                {
                    // For "/mybucket/a/b.txt" this leaves "/a/b.txt", and the TrimStart below
                    // turns it into "a/b.txt".
                    s3FileSpec = s3FileSpec.Substring(bucketPrefix.Length);
                }
                s3FileSpec = s3FileSpec.TrimStart('/');
            }
            else
            {
                // just remove leading slash
                s3FileSpec = s3FileSpec.TrimStart('/');
            }

            // append a slash if this is a directory reference and one is needed
            if (isDirectory && !s3FileSpec.EndsWith("/"))
            {
                s3FileSpec += "/";
            }
            return s3FileSpec;
        }
        #endregion
    }

}
