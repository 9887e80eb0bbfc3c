/*
 * Lists the storage buckets that a set of credentials can see and returns the outcome as JSON.
 * GetBucketList copies the public credential properties into a SiteParams. It then picks a Google
 * Storage, IBM Storage or Amazon S3 connector from ConnectorType and connects. On success it
 * copies the connector's bucket list into a WDAPIResult; on a failed connect it records the
 * connector's error message instead. Either way the result is serialized through GetJson into the
 * out parameter.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using WelvoNor;
using WelvoNor.Connectors;

namespace WelvoNor
{
    public class AmazonS3Commands
    {
        public string AccessKey { get; set; }
        public string SecretKey { get; set; }
        public string ServerUrl { get; set; }
        public string RefreshToken { get; set; }
        /// <summary>
        /// Chooses the connector. Only the exact values "GoogleStorage" and "IBMStorage" are
        /// matched, using an ordinal, case-sensitive comparison; any other value falls through to
        /// Amazon S3. It must be set before GetBucketList runs, because Equals is called on it.
        /// </summary>
        public string ConnectorType { get; set; }
        public string ProjectId {  get; set; }

        public void GetBucketList(out string Response)
        {
            WDAPIResult wdApiResult = new WDAPIResult();
            BucketListResponse bucketList = new BucketListResponse();

            SiteParams siteParams = new SiteParams();
            // User-level settings are loaded fresh on every call and passed to whichever connector
            // is built.
            UserParams userParams = Utility.LoadUserParams();

            Response = null;
            siteParams.AccessKey = AccessKey;
            siteParams.SecretKey = SecretKey;
            siteParams.ServerUrl = ServerUrl;
            siteParams.RefreshToken = RefreshToken;
            siteParams.ProjectId = ProjectId;
            siteParams.ConnectorName = ConnectorType;
            if (ConnectorType.Equals("GoogleStorage"))
            {
                // A null or empty RefreshToken means key-based login, and any token switches
                // Google Storage to OAuth. The IBM and S3 branches leave StorageAuthMode as it is.
                siteParams.StorageAuthMode = String.IsNullOrEmpty(RefreshToken) ? StorageLoginMode.AccessKey : StorageLoginMode.OAuth;
                WelvoNor.Connectors.ConnectorGoogleStorage connector = new WelvoNor.Connectors.ConnectorGoogleStorage(siteParams,
                    userParams, null, string.Empty);
                if (connector.Connect())
                {
                    
                    // ListBuckets fills connector.Buckets, which is read right after; this is
                    // reached only when Connect returned true.
                    connector.ListBuckets();
                    bucketList.Buckets = connector.Buckets;
                    wdApiResult.BucketList = bucketList;
                }
                else
                {
                    // A failed connect leaves BucketList unset and reports InvalidCommand, with
                    // the connector's own message appended after "BucketList failed: ".
                    wdApiResult.SetError(WDErrorCode.InvalidCommand, "BucketList failed: " + connector.ErrorMessage);
                }

            }
            else if (ConnectorType.Equals("IBMStorage"))
            {
                WelvoNor.Connectors.ConnectorIBMStorage connector = new WelvoNor.Connectors.ConnectorIBMStorage(siteParams,
                    userParams, null, string.Empty);
                if (connector.Connect())
                {

                    connector.ListBuckets();
                    bucketList.Buckets = connector.Buckets;
                    wdApiResult.BucketList = bucketList;
                }
                else
                {
                    wdApiResult.SetError(WDErrorCode.InvalidCommand, "BucketList failed: " + connector.ErrorMessage);
                }
            }
            else
            {
                WelvoNor.Connectors.ConnectorAmazonS3 connector = new WelvoNor.Connectors.ConnectorAmazonS3(siteParams,
                    userParams, null, string.Empty);
                if (connector.Connect())
                {
                    connector.ListBuckets();
                    bucketList.Buckets = connector.Buckets;
                    wdApiResult.BucketList = bucketList;
                }
                else
                {
                    wdApiResult.SetError(WDErrorCode.InvalidCommand, "BucketList failed: " + connector.ErrorMessage);
                }
            }

            // send back the response
            Response = wdApiResult.GetJson();
        }
    }
}
