/*
 * Builds a Blob connector from the credentials held on this object, asks it for storage accounts
 * or for one account's containers, and returns the result as JSON. Each call copies the properties
 * into a fresh SiteParams, loads the user settings and creates a new ConnectorAzureBlob, so no
 * connector state carries over between calls. Each returned item keeps only its Name and Region
 * and goes into the result's bucket list. Failures and exceptions become an error code and message
 * in that same result, and every path ends by assigning Response from GetJson.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using Azure;
using Azure.Core;
using Azure.Storage.Blobs;
using Azure.Storage.Blobs.Models;
using Azure.Storage;
using Newtonsoft.Json;
using WelvoNor.Connectors;

namespace WelvoNor
{
    //  Public Classes
    public class StorageAccountListResponse
    {
        /// <summary>
        /// Holds the connector's list before it is copied into the bucket list; GetContainerList
        /// also stores containers here.
        /// </summary>
        public List<BucketInfo> StorageAccounts { get; set; }
    } // end StorageAccountListResponse class

    public class AzureBlobCommands
    {

        /// <summary>
        /// In AccessKey mode GetStorageAccountList refuses to run, while GetContainerList makes no
        /// such check and passes the mode on.
        /// </summary>
        public StorageLoginMode StorageAuthMode { get; set; }
        public string AccessKey { get; set; }
        public string AccessToken { get; set; }
        public string RefreshToken { get; set; }
        public string AzureAdTenantId { get; set; }
        public string AzureOAuthClientId { get; set; }
        /// <summary>
        /// Copied unchanged into SiteParams on every call; defaults to false.
        /// </summary>
        public bool AzureBlobGovCloud { get; set; } = false;
        public string StorageAccountName { get; set; }

        /// <summary>
        /// Lists the Azure storage accounts available with the current OAuth credentials.
        /// </summary>
        /// <param name="Response">JSON result of the call.</param>
        public void GetStorageAccountList(out string Response)
        {
            WDAPIResult theResult = new WDAPIResult(); // The API call return data
            StorageAccountListResponse storageAccountListResponse = new StorageAccountListResponse();
            Response = null;
            // Account listing needs OAuth credentials, so key mode returns an error JSON before
            // any connector is built.
            if (StorageAuthMode == StorageLoginMode.AccessKey)
            {
                theResult.SetError(WDErrorCode.InvalidCommand, "Storage account listing is only available for Azure Blob OAuth authentication.");
                Response = theResult.GetJson();
                return;
            }
            try
            {
                // Built anew from the current properties on each call, so a changed token or
                // tenant takes effect on the next call.
                SiteParams theSite = new SiteParams();
                theSite.StorageAuthMode = StorageAuthMode;
                theSite.AccessKey = AccessKey;
                theSite.AccessToken = AccessToken;
                theSite.RefreshToken = RefreshToken;
                theSite.AzureAdTenantId = AzureAdTenantId;
                theSite.AzureOAuthClientId = AzureOAuthClientId;
                theSite.AzureBlobGovCloud = AzureBlobGovCloud;
                theSite.ConnectorName = "AzureBlob";
                UserParams userParams = Utility.LoadUserParams();
                ConnectorAzureBlob connectorAzureBlob = new ConnectorAzureBlob(theSite, userParams, null, string.Empty);
                // StorageAccounts is read only after Connect succeeds; on failure the connector's
                // ErrorMessage goes into the result instead.
                if (connectorAzureBlob.Connect())
                {
                    // A null list becomes an empty one, so the JSON carries an empty bucket list
                    // rather than null.
                    storageAccountListResponse.StorageAccounts = connectorAzureBlob.StorageAccounts ?? new List<BucketInfo>();
                    // Creates new BucketInfo objects carrying only Name and Region, with names
                    // left as given rather than URL-encoded.
                    BucketListResponse bucketListResponse1 = new BucketListResponse
                    {
                        Buckets = storageAccountListResponse.StorageAccounts?.Select(x => new BucketInfo
                        {
                            Name = x.Name, // Don't encode with HttpUtility.UrlEncode(
                            Region = x.Region,
                        }).ToList()
                    };
                    theResult.BucketList = bucketListResponse1;

                } // end if connected successfully
                else
                {
                    theResult.SetError(WDErrorCode.InvalidCommand, $"Storage Account list failed: {connectorAzureBlob.ErrorMessage}");
                } // end if connection failed
            } // end try
            catch (Exception ex)
            {
                // Any exception is caught and turned into an error result, so the caller gets JSON
                // instead of an exception.
                theResult.SetError(WDErrorCode.InvalidCommand, $"Exception listing storage accounts: {ex.Message}");
            } // end catch
            Response = theResult.GetJson();

        } // end GetStorageAccountList

        /// <summary>
        /// Lists the containers within the specified Azure storage account.
        /// </summary>
        /// <param name="storageAccountName">Name of the Azure storage account.</param>
        /// <param name="Response">JSON result of the call.</param>
        public void GetContainerList(string storageAccountName, out string Response)
        {
            WDAPIResult theResult = new WDAPIResult(); // The API call return data
            StorageAccountListResponse storageAccountListResponse = new StorageAccountListResponse();
            Response = null;
            try
            {
                SiteParams theSite = new SiteParams();
                theSite.StorageAuthMode = StorageAuthMode;
                theSite.AccessKey = AccessKey;
                theSite.AccessToken = AccessToken;
                theSite.RefreshToken = RefreshToken;
                theSite.AzureAdTenantId = AzureAdTenantId;
                theSite.AzureOAuthClientId = AzureOAuthClientId;
                theSite.AzureBlobGovCloud = AzureBlobGovCloud;
                // Narrows the connector settings to the one account whose containers are wanted.
                theSite.AzureStorageAccountName = storageAccountName; // Override to just select one storage account
                theSite.ConnectorName = "AzureBlob";
                UserParams userParams = Utility.LoadUserParams();
                ConnectorAzureBlob connectorAzureBlob = new ConnectorAzureBlob(theSite, userParams, null, string.Empty);
                // This path makes no Connect call; GetContainersForAccount alone decides success
                // and fills Containers.
                if (connectorAzureBlob.GetContainersForAccount(storageAccountName))
                {
                    // Containers are held in the StorageAccounts property and use the same Name
                    // and Region shape in the output.
                    storageAccountListResponse.StorageAccounts = connectorAzureBlob.Containers ?? new List<BucketInfo>();
                    BucketListResponse bucketListResponse1 = new BucketListResponse
                    {
                        Buckets =  storageAccountListResponse.StorageAccounts?.Select(x => new BucketInfo
                        {
                            Name = x.Name, // Don't encode with HttpUtility.UrlEncode(
                            Region = x.Region,
                        }).ToList()
                    };
                    theResult.BucketList = bucketListResponse1;
                } // end if connected successfully
                else
                {
                    theResult.SetError(WDErrorCode.InvalidCommand, $"Container list failed: {connectorAzureBlob.ErrorMessage}");
                } // end if connection failed
            } // end try
            catch (Exception ex)
            {
                theResult.SetError(WDErrorCode.InvalidCommand, $"Exception listing containers: {ex.Message}");
            } // end catch
            Response = theResult.GetJson();

        } // end GetContainerList
    } // end AzureBlobCommands
} // end namespace WelvoNor
