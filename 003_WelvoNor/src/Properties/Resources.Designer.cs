namespace WelvoNor.Properties {
    using System;
    
    
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("WelvoNor.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Overrides the current thread's CurrentUICulture property for all
        ///   resource lookups using this strongly typed resource class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Downloading file.
        /// </summary>
        public static string DownloadingFile {
            get {
                return ResourceManager.GetString("DownloadingFile", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The Webdrive driver could not be initialized..
        /// </summary>
        public static string DriverInitializationFailed {
            get {
                return ResourceManager.GetString("DriverInitializationFailed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to There were files opened at the time of the operation..
        /// </summary>
        public static string FilesAreOpen {
            get {
                return ResourceManager.GetString("FilesAreOpen", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Invalid parameter supplied..
        /// </summary>
        public static string InvalidParameter {
            get {
                return ResourceManager.GetString("InvalidParameter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Listing directory.
        /// </summary>
        public static string ListDirectory {
            get {
                return ResourceManager.GetString("ListDirectory", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Files cannot be moved across regions..
        /// </summary>
        public static string RenameAcrossRegionsNotAllowed {
            get {
                return ResourceManager.GetString("RenameAcrossRegionsNotAllowed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Renaming is not allowed for this class of site..
        /// </summary>
        public static string RenameNotAllowed {
            get {
                return ResourceManager.GetString("RenameNotAllowed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Failed to connect to server..
        /// </summary>
        public static string ServerConnectFailed {
            get {
                return ResourceManager.GetString("ServerConnectFailed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Shared Drives.
        /// </summary>
        public static string SharedDrives {
            get {
                return ResourceManager.GetString("SharedDrives", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Shared with Me.
        /// </summary>
        public static string SharedWithMe {
            get {
                return ResourceManager.GetString("SharedWithMe", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to SharePoint Authentication Sequence Failed..
        /// </summary>
        public static string SharePointAuthenticateFailed {
            get {
                return ResourceManager.GetString("SharePointAuthenticateFailed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to SharePoint is throttling requests from {0}; retrying in {1} seconds..
        /// </summary>
        public static string SharePointThrottle {
            get {
                return ResourceManager.GetString("SharePointThrottle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to SharePoint request threshold was exceeded too many times for {0}; the request was abandoned..
        /// </summary>
        public static string SharePointTooManyRequests {
            get {
                return ResourceManager.GetString("SharePointTooManyRequests", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Uploading file.
        /// </summary>
        public static string UploadingFile {
            get {
                return ResourceManager.GetString("UploadingFile", resourceCulture);
            }
        }

        public static string Version {
            get {
                return ResourceManager.GetString("Version", resourceCulture);
            }
        }
    }
}
