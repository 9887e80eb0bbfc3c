/*
 * Turns a site's connector name into a concrete connector object and offers two small helpers for
 * connector data: one takes the part of a comma-separated id after its first comma, the other
 * copies file metadata from a WebDriveFileInfo into a ConnectorFileInfo. The factory is the place
 * to extend when a new connector type is added.
 */
using System;

namespace WelvoNor.Connectors
{
    public static class ConnectorUtils
    {
        /// <summary>
        /// Picks the connector by exact, case-sensitive comparison of siteParams.ConnectorName.
        /// Three names ("OneDrive", "OneDriveBusiness", "SharePointOnline") share the OneDrive
        /// connector. Any other name throws, so a returned connector is never null. The connector
        /// is only constructed here; callers still need to run its initialization.
        /// </summary>
        public static Connector AllocateConnector(SiteParams siteParams, UserParams userParams, Logger logger = null, string connectorId = "")
        {
            Connector connector = null;

            if (siteParams.ConnectorName == "FileSystem")
            {
                connector = new ConnectorFileSystem(siteParams, userParams, logger, connectorId);
            }
            else if (siteParams.ConnectorName == "SFTP")
            {
                connector = new ConnectorSftp(siteParams, userParams, logger, connectorId);
            }
            else if (siteParams.ConnectorName == "GoogleDrive")
            {
                connector = new ConnectorGoogleDrive(siteParams, userParams, logger, connectorId);
            }
            else if (siteParams.ConnectorName == "WebDAV")
            {
                connector = new ConnectorWebDAV(siteParams, userParams, logger, connectorId);
            }
            else if (siteParams.ConnectorName == "OneDrive" || siteParams.ConnectorName == "OneDriveBusiness"
                     || siteParams.ConnectorName == "SharePointOnline")
            {
                connector = new ConnectorOneDrive(siteParams, userParams, logger, connectorId);
            }
            else if (siteParams.ConnectorName == "AmazonS3")
            {
                connector = new ConnectorAmazonS3(siteParams, userParams, logger, connectorId);
            }
            else if (siteParams.ConnectorName == "Dropbox")
            {
                connector = new ConnectorDropbox(siteParams, userParams, logger, connectorId);
            }
            else if (siteParams.ConnectorName == "FTP")
            {
                connector = new ConnectorFTP(siteParams, userParams, logger, connectorId);
            }
            else if (siteParams.ConnectorName == "Box")
            {
                connector = new ConnectorBox(siteParams, userParams, logger, connectorId);
            } else if (siteParams.ConnectorName == "GoogleStorage")
            {
                connector = new ConnectorGoogleStorage(siteParams, userParams, logger, connectorId);
            } else if (siteParams.ConnectorName == "IBMStorage")
            {
                connector = new ConnectorIBMStorage(siteParams, userParams, logger, connectorId);
            } else
            {
                // Because the argument name is built with nameof, the exception reports
                // "ConnectorName" as the parameter, not "siteParams".
                throw new ArgumentException(string.Format("Invalid connector type {0}", siteParams.ConnectorName), nameof(siteParams.ConnectorName));
            }

            return connector;
        }

        // Given an id reference to a onedrive item, this method returns the id for the
        // site. The id must be of the form DRIVE_ID,ITEM_ID. ITEM_ID was used to construct
        // the method that was called to retrieve the FileInfo, so the id here is the
        // second portion of the format.
        public static string GetOneDriveSiteId(string id)
        {
            string driveId = id;
            // Only the first comma counts: "d1,i2" gives "i2", and "a,b,c" gives "b,c". An id
            // without a comma comes back unchanged. A null id throws here.
            int crPos = id.IndexOf(',');
            if (crPos != -1)
            {
                driveId = id.Substring(crPos + 1);
            }
            return driveId;
        }

        /// <summary>
        /// Overwrites only the fields assigned below, and takes the path from fileSpec rather than
        /// from fileInfo. Every other member of remoteFileInfo keeps its previous value, so stale
        /// data can carry over.
        /// </summary>
        public static void FileInfoToConnectorInfo(String fileSpec, WebDriveFileInfo fileInfo, ref ConnectorFileInfo remoteFileInfo)
        {
            remoteFileInfo.FileSpec = fileSpec;
            remoteFileInfo.ServerFileId = fileInfo.ServerFileId;
            remoteFileInfo.ServerParentFileId = fileInfo.ServerParentFileId;
            remoteFileInfo.LastModifiedTime = fileInfo.LastModifiedTime;
            remoteFileInfo.CreationTime = fileInfo.CreationTime;
            remoteFileInfo.LastAccessTime = fileInfo.LastAccessTime;
            remoteFileInfo.FileAttributes = fileInfo.FileAttributes;
        }
    }
}
