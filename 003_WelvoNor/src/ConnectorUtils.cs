/*
 * Turns a site's connector name into the matching Connector subclass, which is the one place where
 * names are bound to implementations. Two helpers sit beside it: one takes the site id out of a
 * drive id string, and one copies metadata from a WebDriveFileInfo into a ConnectorFileInfo.
 */
using System;

namespace WelvoNor
{
    namespace Connectors
    {
        using WelvoNor.Connectors;

        public static class ConnectorUtils
        {
            /// <summary>
            /// Names are compared exactly and case-sensitively, and three names (OneDrive,
            /// OneDriveBusiness, SharePointOnline) share one class. Any other name, null included,
            /// throws ArgumentException for ConnectorName, so the method never returns null. The
            /// logger defaults to null and the id to an empty string.
            /// </summary>
            public static Connector AllocateConnector(SiteParams siteParams,
                                                      UserParams userParams,
                                                      Logger logger = null,
                                                      string connectorId = "")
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
                else if ((siteParams.ConnectorName == "OneDrive") ||
                         (siteParams.ConnectorName == "OneDriveBusiness") ||                         
                         (siteParams.ConnectorName == "SharePointOnline"))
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
                }
                else if (siteParams.ConnectorName == "GoogleStorage")
                {
                  connector = new ConnectorGoogleStorage(siteParams, userParams, logger, connectorId);
                }
                else if (siteParams.ConnectorName == "IBMStorage")
                {
                  connector = new ConnectorIBMStorage(siteParams, userParams, logger, connectorId);
                }                
                else if (siteParams.ConnectorName == "AzureBlob")
                {
                    connector = new ConnectorAzureBlob(siteParams, userParams, logger, connectorId);
                }
                else
                {
                    throw new ArgumentException(string.Format("Invalid connector type {0}", siteParams.ConnectorName), "ConnectorName");
                }

                return connector;
            }

            /// <summary>
            /// Return the site id part of a drive id string: the text after
            /// the first comma, or the whole string if there is no comma.
            /// </summary>
            /// <param name="id"></param>
            /// <returns></returns>
            public static string GetOneDriveSiteId(string id)
            {
                string siteId = id;
                // Only the first comma splits the string, e.g. "a,b,c" gives "b,c" and "abc" is
                // returned unchanged.
                int commaOffset = id.IndexOf(',');
                if (commaOffset != -1)
                {
                    siteId = id.Substring(commaOffset + 1);
                }

                return siteId;
            }

            /// <summary>
            /// Copy WebDriveFileInfo to ConnectorFileInfo 
            /// </summary>
            /// <param name="fileSpec"></param>
            /// <param name="fileInfo"></param>
            /// <param name="remoteFileInfo"></param>
            public static void FileInfoToConnectorInfo(string fileSpec, WebDriveFileInfo fileInfo, ref ConnectorFileInfo remoteFileInfo)
            {
                // Only the fields listed here are written; any other fields of remoteFileInfo keep
                // their earlier values. fileSpec is passed separately and is not read from
                // fileInfo.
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
}
