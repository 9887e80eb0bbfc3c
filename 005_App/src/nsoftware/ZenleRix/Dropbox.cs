using System;
using System.ComponentModel;
using System.Text;
using System.Reflection;
using System.IO;
namespace nsoftware.ZenleRix {
  /// <summary>
  /// The Dropbox component is used to authorize access and to work with the various resources stored in the Dropbox server.
  /// </summary>
  /// <remarks>
  /// The Dropbox component provides support for working with the various Dropbox RESTful services.
  /// <para>&nbsp;</para>
  /// <para> The Dropbox component builds upon many other components within the ZenleRix toolkit.
  /// For example, when the component issues the requests to the server, it uses the same IPWorksSSL
  /// component that is used throughout many components in the ZenleRix toolkit.  Likewise, when uploading or downloading data,
  /// it uses the same transfer engine as other components like FTP, HTTP, and SMTP.</para>
  /// <para> Due to the many properties <code>Dropbox</code> has inherited from these components, these
  /// components will also be referenced when necessary. By properly setting the various properties
  /// that <code>Dropbox</code> has inherited, behavior can be customized (e.g., SSL certificates can be
  /// loaded, proxies can be used, etc.)</para>
  /// <para>&nbsp;</para>
  /// <para> This component has you covered if you're looking to upload, download, delete, copy (duplicate), move (rename), search and
  /// social-share content on the Dropbox server.  Dropbox's flexible synchronization technology can also push up-to-date versions of changed
  /// files and folders to your local drive.</para>
  ///</remarks>
  public class Dropbox : System.ComponentModel.Component, App.Crypto.ICloudComponent, App.Crypto.ISyncRootProvider, App.Crypto.IComponentConfig {

    #region Public Instance Methods

		/// <summary>
    /// Adds the specified query parameter and value to the request.
    /// </summary>
    /// <remarks>
    /// This method adds the specified query parameter and value to the request. The resulting
    /// query string parameter and value will appear as: name=value.
    /// </remarks>
    public void AddQueryParam(string name, string value) {
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
      }
      try {
        // Engine errors are converted to ZenleRixDropboxException, so callers only ever see
        // the component's own exception type. Every wrapper in this class does the same.
        this.obj.AddCustomHeader(name, value);
      }
      catch (App.Crypto.EngineException __ex) {
        throw new ZenleRixDropboxException(__ex);
      }
    }

    /// <summary>
    /// Adds the specified query parameter and value to the request.
    /// </summary>
    /// <remarks>
    /// This method adds the specified query parameter and value to the request. The resulting
    /// query string parameter and value will appear as: name=value.
    /// </remarks>
    public System.Threading.Tasks.Task AddQueryParamAsync(string name, string value) {
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
      }
      // Only one Async call may run at a time per component. The name of the running call is held
      // in asyncMethodName, and an empty string means idle. The check and the assignment below are
      // separate steps and are not done under a lock. A synchronous method does not look at this
      // guard.
      if (asyncMethodName.Length > 0) {
        throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
      }
      // This is set on the calling thread before the task starts, so a second Async call made
      // right after this one returns is rejected.
      asyncMethodName = "AddQueryParamAsync";
      // The engine call runs on a thread-pool thread. Completion events are therefore raised on
      // that thread, not on the caller's thread.
      return System.Threading.Tasks.Task.Run(() => {
        // An EngineException is not rethrown from the task. It is reported only through the
        // Completed event's ErrorCode and Description, so the returned task completes normally
        // even when the call failed. Other exception types are not caught and do fault the task.
        App.Crypto.EngineException __ex = null;
        try {
          obj.AddCustomHeader(name, value);
        }
        catch (App.Crypto.EngineException e) {
          __ex = e;
        }
        finally {
          // The guard is cleared in finally, before the Completed handler runs. A handler can
          // therefore start the next Async call, and a failed call cannot leave the component
          // stuck as busy.
          asyncMethodName = "";
          if (AddQueryParamCompleted != null) {
            DropboxAsyncCompletedEventArgs ea = new DropboxAsyncCompletedEventArgs();
            // When the call succeeds, ErrorCode and Description keep the defaults of the event
            // args.
            if (__ex != null) {
              ea._ErrorCode = __ex.GetCode();
              ea._Description = __ex.GetDescription();
            }
            // An exception thrown by this handler escapes the finally block and faults the
            // returned task.
            AddQueryParamCompleted(this, ea);
          }
        }
      });
    }
      public delegate void OnAddQueryParamCompletedHandler(object sender, DropboxAsyncCompletedEventArgs e);
      public event OnAddQueryParamCompletedHandler AddQueryParamCompleted;
  

		/// <summary>
    /// Interferes with the primary functionality of the component.
    /// </summary>
    /// <remarks>
    /// <p>This can be used to adjust component behavior and interact with the server or backend systems in advanced and peculiar ways. Most users will never need to use this method, and it should be avoided unless otherwise instructed.</p>
    /// </remarks>
    public string Config(string configurationString) {
      // These four queries are answered before the license check, so they work even on an
      // unlicensed instance. Every other configuration string goes to the engine.
      if (configurationString == "NodeID") {
        return App.Crypto.NodeInfo.GetNodeId();
      }
      else if (configurationString == "BuildInfo") {
        return "20.0.8223";
      }
      else if (configurationString == "MajorVersion") {
        return "20";
      }
      else if (configurationString == "LicenseInfo") {
        return App.Crypto.LicenseManager.GetLicenseInfo(22, typeof(Dropbox), rtk, "");
      }
      // Every public method runs the license check lazily on its first call. After the first
      // attempt, rtk_pass makes later calls skip it.
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
      }
      try {
        // Any configuration string not matched above is passed to the engine unchanged. Engine
        // errors surface as ZenleRixDropboxException.
        return obj.Config(configurationString);
      }
      catch (App.Crypto.EngineException __ex) {
        throw new ZenleRixDropboxException(__ex);
      }
    }

    /// <summary>
    /// Copies a resource to another place in the Dropbox hierarchy.
    /// </summary>
    /// <remarks>
    /// This method copies a resource to another place in the Dropbox hierarchy.
    /// </remarks>
    public string CopyResource(string fromResource, string toResourcePath) {
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
      }
      try {
        return this.obj.CopyResource(fromResource, toResourcePath);
      }
      catch (App.Crypto.EngineException __ex) {
        throw new ZenleRixDropboxException(__ex);
      }
    }

    /// <summary>
    /// Copies a resource to another place in the Dropbox hierarchy.
    /// </summary>
    /// <remarks>
    /// This method copies a resource to another place in the Dropbox hierarchy.
    /// </remarks>
    public System.Threading.Tasks.Task<string> CopyResourceAsync(string fromResource, string toResourcePath) {
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
      }
      if (asyncMethodName.Length > 0) {
        throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
      }
      asyncMethodName = "CopyResourceAsync";
      return System.Threading.Tasks.Task.Run(() => {
        App.Crypto.EngineException __ex = null;
        // The result stays null if the engine call throws an EngineException, so the awaited value
        // is null and the error is reported only through CopyResourceCompleted.
        string __rv = null;
        try {
          __rv = obj.CopyResource(fromResource, toResourcePath);
        }
        catch (App.Crypto.EngineException e) {
          __ex = e;
        }
        finally {
          asyncMethodName = "";
          if (CopyResourceCompleted != null) {
            DropboxAsyncCompletedEventArgs ea = new DropboxAsyncCompletedEventArgs();
            if (__ex != null) {
              ea._ErrorCode = __ex.GetCode();
              ea._Description = __ex.GetDescription();
            }
            CopyResourceCompleted(this, ea);
          }
        }
        // The result is returned after the Completed event has fired, so handlers run before any
        // awaiting code resumes.
        return __rv;
      });
    }
      public delegate void OnCopyResourceCompletedHandler(object sender, DropboxAsyncCompletedEventArgs e);
      public event OnCopyResourceCompletedHandler CopyResourceCompleted;
  

		/// <summary>
    /// Creates a new folder.
    /// </summary>
    /// <remarks>
    /// This method creates the specified folder below the parent folder hierarchy, and returns the created folder.
    /// </remarks>
    public string CreateFolder(string newFolderPath) {
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
      }
      try {
        return this.obj.CreateFolder(newFolderPath);
      }
      catch (App.Crypto.EngineException __ex) {
        throw new ZenleRixDropboxException(__ex);
      }
    }

    /// <summary>
    /// Creates a new folder.
    /// </summary>
    /// <remarks>
    /// This method creates the specified folder below the parent folder hierarchy, and returns the created folder.
    /// </remarks>
    public System.Threading.Tasks.Task<string> CreateFolderAsync(string newFolderPath) {
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
      }
      if (asyncMethodName.Length > 0) {
        throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
      }
      asyncMethodName = "CreateFolderAsync";
      return System.Threading.Tasks.Task.Run(() => {
        App.Crypto.EngineException __ex = null;
        string __rv = null;
        try {
          __rv = obj.CreateFolder(newFolderPath);
        }
        catch (App.Crypto.EngineException e) {
          __ex = e;
        }
        finally {
          asyncMethodName = "";
          if (CreateFolderCompleted != null) {
            DropboxAsyncCompletedEventArgs ea = new DropboxAsyncCompletedEventArgs();
            if (__ex != null) {
              ea._ErrorCode = __ex.GetCode();
              ea._Description = __ex.GetDescription();
            }
            CreateFolderCompleted(this, ea);
          }
        }
        return __rv;
      });
    }
      public delegate void OnCreateFolderCompletedHandler(object sender, DropboxAsyncCompletedEventArgs e);
      public event OnCreateFolderCompletedHandler CreateFolderCompleted;
  

		/// <summary>
    /// Creates an externally-shareable URL for the specified resource.
    /// </summary>
    /// <remarks>
    /// This method creates an externally-shareable URL for the specified file or folder. If a new link is successfully created
    /// (i.e. the resource is not already being shared), the HTTP response code will be OK, and the <code>SharedLink</code>
    /// will be returned (if the URL is not available from the HTTP response location header). If a shared link already exists,
    /// the HTTP response code will be Conflict, and the shared link will be returned in an error message.
    /// </remarks>
    public string CreateLink(string resource) {
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
      }
      try {
        return this.obj.CreateLink(resource);
      }
      catch (App.Crypto.EngineException __ex) {
        throw new ZenleRixDropboxException(__ex);
      }
    }

    /// <summary>
    /// Creates an externally-shareable URL for the specified resource.
    /// </summary>
    /// <remarks>
    /// This method creates an externally-shareable URL for the specified file or folder. If a new link is successfully created
    /// (i.e. the resource is not already being shared), the HTTP response code will be OK, and the <code>SharedLink</code>
    /// will be returned (if the URL is not available from the HTTP response location header). If a shared link already exists,
    /// the HTTP response code will be Conflict, and the shared link will be returned in an error message.
    /// </remarks>
    public System.Threading.Tasks.Task<string> CreateLinkAsync(string resource) {
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
      }
      if (asyncMethodName.Length > 0) {
        throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
      }
      asyncMethodName = "CreateLinkAsync";
      return System.Threading.Tasks.Task.Run(() => {
        App.Crypto.EngineException __ex = null;
        string __rv = null;
        try {
          __rv = obj.CreateLink(resource);
        }
        catch (App.Crypto.EngineException e) {
          __ex = e;
        }
        finally {
          asyncMethodName = "";
          if (CreateLinkCompleted != null) {
            DropboxAsyncCompletedEventArgs ea = new DropboxAsyncCompletedEventArgs();
            if (__ex != null) {
              ea._ErrorCode = __ex.GetCode();
              ea._Description = __ex.GetDescription();
            }
            CreateLinkCompleted(this, ea);
          }
        }
        return __rv;
      });
    }
      public delegate void OnCreateLinkCompletedHandler(object sender, DropboxAsyncCompletedEventArgs e);
      public event OnCreateLinkCompletedHandler CreateLinkCompleted;
  

		/// <summary>
    /// Deletes a resource from the Dropbox server.
    /// </summary>
    /// <remarks>
    /// This method deletes a specific resource from the Dropbox server, without allowing its recovery.
    /// </remarks>
    public void DeleteResource(string resource) {
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
      }
      try {
        this.obj.DeleteResource(resource);
      }
      catch (App.Crypto.EngineException __ex) {
        throw new ZenleRixDropboxException(__ex);
      }
    }

    /// <summary>
    /// Deletes a resource from the Dropbox server.
    /// </summary>
    /// <remarks>
    /// This method deletes a specific resource from the Dropbox server, without allowing its recovery.
    /// </remarks>
    public System.Threading.Tasks.Task DeleteResourceAsync(string resource) {
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
      }
      if (asyncMethodName.Length > 0) {
        throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
      }
      asyncMethodName = "DeleteResourceAsync";
      return System.Threading.Tasks.Task.Run(() => {
        App.Crypto.EngineException __ex = null;
        try {
          obj.DeleteResource(resource);
        }
        catch (App.Crypto.EngineException e) {
          __ex = e;
        }
        finally {
          asyncMethodName = "";
          if (DeleteResourceCompleted != null) {
            DropboxAsyncCompletedEventArgs ea = new DropboxAsyncCompletedEventArgs();
            if (__ex != null) {
              ea._ErrorCode = __ex.GetCode();
              ea._Description = __ex.GetDescription();
            }
            DeleteResourceCompleted(this, ea);
          }
        }
      });
    }
      public delegate void OnDeleteResourceCompletedHandler(object sender, DropboxAsyncCompletedEventArgs e);
      public event OnDeleteResourceCompletedHandler DeleteResourceCompleted;
  

		/// <summary>
    /// Downloads the specified file.
    /// </summary>
    /// <remarks>
    /// <para>This method downloads the specified file to the output method of the component, according to its configuration.</para>
    /// <para>&nbsp;</para>
    /// <para>To use the contents in application memory, set <code>LocalFile</code> to an empty string, and the contents are in <code>ResourceData</code> / <code>ResourceDataB</code>.</para>
    /// <para>&nbsp;</para>
    /// <para>To use a file on disk, set <code>LocalFile</code> to the location where the file should be saved.  If the file already exists, it is overwritten if <code>Overwrite</code> is <i>True</i>.  The component's output will also be in <code>ResourceData</code> / <code>ResourceDataB</code>, but a copy will also be saved to disk.</para>
    /// <para>&nbsp;</para>
    /// <para>To use a user-supplied stream, call <code>SetDownloadStream</code> before attempting to download the file.  The contents will be stored in that stream instead of in <code>ResourceData</code> / <code>ResourceDataB</code>.</para>
    /// </remarks>
    public void DownloadFile(string resource) {
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
      }
      try {
        this.obj.DownloadFile(resource);
      }
      catch (App.Crypto.EngineException __ex) {
        throw new ZenleRixDropboxException(__ex);
      }
    }

    /// <summary>
    /// Downloads the specified file.
    /// </summary>
    /// <remarks>
    /// <para>This method downloads the specified file to the output method of the component, according to its configuration.</para>
    /// <para>&nbsp;</para>
    /// <para>To use the contents in application memory, set <code>LocalFile</code> to an empty string, and the contents are in <code>ResourceData</code> / <code>ResourceDataB</code>.</para>
    /// <para>&nbsp;</para>
    /// <para>To use a file on disk, set <code>LocalFile</code> to the location where the file should be saved.  If the file already exists, it is overwritten if <code>Overwrite</code> is <i>True</i>.  The component's output will also be in <code>ResourceData</code> / <code>ResourceDataB</code>, but a copy will also be saved to disk.</para>
    /// <para>&nbsp;</para>
    /// <para>To use a user-supplied stream, call <code>SetDownloadStream</code> before attempting to download the file.  The contents will be stored in that stream instead of in <code>ResourceData</code> / <code>ResourceDataB</code>.</para>
    /// </remarks>
    public System.Threading.Tasks.Task DownloadFileAsync(string resource) {
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
      }
      if (asyncMethodName.Length > 0) {
        throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
      }
      asyncMethodName = "DownloadFileAsync";
      return System.Threading.Tasks.Task.Run(() => {
        App.Crypto.EngineException __ex = null;
        try {
          obj.DownloadFile(resource);
        }
        catch (App.Crypto.EngineException e) {
          __ex = e;
        }
        finally {
          asyncMethodName = "";
          if (DownloadFileCompleted != null) {
            DropboxAsyncCompletedEventArgs ea = new DropboxAsyncCompletedEventArgs();
            if (__ex != null) {
              ea._ErrorCode = __ex.GetCode();
              ea._Description = __ex.GetDescription();
            }
            DownloadFileCompleted(this, ea);
          }
        }
      });
    }
      public delegate void OnDownloadFileCompletedHandler(object sender, DropboxAsyncCompletedEventArgs e);
      public event OnDownloadFileCompletedHandler DownloadFileCompleted;
  

		/// <summary>
    /// Retrieves information about the signed-in user's account, including details about disk usage.
    /// </summary>
    /// <remarks>
    /// This method retrieves the account and disk space usage information for the user associated with the specified account.
    /// </remarks>
    public void GetAccountInfo() {
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
      }
      try {
        this.obj.GetAccountInfo();
      }
      catch (App.Crypto.EngineException __ex) {
        throw new ZenleRixDropboxException(__ex);
      }
    }

    /// <summary>
    /// Retrieves information about the signed-in user's account, including details about disk usage.
    /// </summary>
    /// <remarks>
    /// This method retrieves the account and disk space usage information for the user associated with the specified account.
    /// </remarks>
    public System.Threading.Tasks.Task GetAccountInfoAsync() {
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
      }
      if (asyncMethodName.Length > 0) {
        throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
      }
      asyncMethodName = "GetAccountInfoAsync";
      return System.Threading.Tasks.Task.Run(() => {
        App.Crypto.EngineException __ex = null;
        try {
          obj.GetAccountInfo();
        }
        catch (App.Crypto.EngineException e) {
          __ex = e;
        }
        finally {
          asyncMethodName = "";
          if (GetAccountInfoCompleted != null) {
            DropboxAsyncCompletedEventArgs ea = new DropboxAsyncCompletedEventArgs();
            if (__ex != null) {
              ea._ErrorCode = __ex.GetCode();
              ea._Description = __ex.GetDescription();
            }
            GetAccountInfoCompleted(this, ea);
          }
        }
      });
    }
      public delegate void OnGetAccountInfoCompletedHandler(object sender, DropboxAsyncCompletedEventArgs e);
      public event OnGetAccountInfoCompletedHandler GetAccountInfoCompleted;
  

		/// <summary>
    /// Retrieves the current change marker for the given folder.
    /// </summary>
    /// <remarks>
    /// This method can be used to retrieve the current change marker for the given folder in Dropbox. The change marker
    /// can then be used to check for changes using <code>WaitForChanges</code>.
    /// </remarks>
    public void GetCurrentChangeMarker(string folderResource) {
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
      }
      try {
        this.obj.GetCurrentChangeMarker(folderResource);
      }
      catch (App.Crypto.EngineException __ex) {
        throw new ZenleRixDropboxException(__ex);
      }
    }

    /// <summary>
    /// Retrieves the current change marker for the given folder.
    /// </summary>
    /// <remarks>
    /// This method can be used to retrieve the current change marker for the given folder in Dropbox. The change marker
    /// can then be used to check for changes using <code>WaitForChanges</code>.
    /// </remarks>
    public System.Threading.Tasks.Task GetCurrentChangeMarkerAsync(string folderResource) {
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
      }
      if (asyncMethodName.Length > 0) {
        throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
      }
      asyncMethodName = "GetCurrentChangeMarkerAsync";
      return System.Threading.Tasks.Task.Run(() => {
        App.Crypto.EngineException __ex = null;
        try {
          obj.GetCurrentChangeMarker(folderResource);
        }
        catch (App.Crypto.EngineException e) {
          __ex = e;
        }
        finally {
          asyncMethodName = "";
          if (GetCurrentChangeMarkerCompleted != null) {
            DropboxAsyncCompletedEventArgs ea = new DropboxAsyncCompletedEventArgs();
            if (__ex != null) {
              ea._ErrorCode = __ex.GetCode();
              ea._Description = __ex.GetDescription();
            }
            GetCurrentChangeMarkerCompleted(this, ea);
          }
        }
      });
    }
      public delegate void OnGetCurrentChangeMarkerCompletedHandler(object sender, DropboxAsyncCompletedEventArgs e);
      public event OnGetCurrentChangeMarkerCompletedHandler GetCurrentChangeMarkerCompleted;
  

		/// <summary>
    /// Retrieves the metadata for the specified resource.
    /// </summary>
    /// <remarks>
    /// This method retrieves the metadata for the specified folder or file.  On successful completion, the fired <code>ResourceList</code>
    /// event will contain the metadata for the folder or file, in its parameters.
    /// </remarks>
    public void GetResourceInfo(string resource) {
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
      }
      try {
        this.obj.GetResourceInfo(resource);
      }
      catch (App.Crypto.EngineException __ex) {
        throw new ZenleRixDropboxException(__ex);
      }
    }

    /// <summary>
    /// Retrieves the metadata for the specified resource.
    /// </summary>
    /// <remarks>
    /// This method retrieves the metadata for the specified folder or file.  On successful completion, the fired <code>ResourceList</code>
    /// event will contain the metadata for the folder or file, in its parameters.
    /// </remarks>
    public System.Threading.Tasks.Task GetResourceInfoAsync(string resource) {
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
      }
      if (asyncMethodName.Length > 0) {
        throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
      }
      asyncMethodName = "GetResourceInfoAsync";
      return System.Threading.Tasks.Task.Run(() => {
        App.Crypto.EngineException __ex = null;
        try {
          obj.GetResourceInfo(resource);
        }
        catch (App.Crypto.EngineException e) {
          __ex = e;
        }
        finally {
          asyncMethodName = "";
          if (GetResourceInfoCompleted != null) {
            DropboxAsyncCompletedEventArgs ea = new DropboxAsyncCompletedEventArgs();
            if (__ex != null) {
              ea._ErrorCode = __ex.GetCode();
              ea._Description = __ex.GetDescription();
            }
            GetResourceInfoCompleted(this, ea);
          }
        }
      });
    }
      public delegate void OnGetResourceInfoCompletedHandler(object sender, DropboxAsyncCompletedEventArgs e);
      public event OnGetResourceInfoCompletedHandler GetResourceInfoCompleted;
  

		/// <summary>
    /// Interrupts the current method.
    /// </summary>
    /// <remarks>
    /// This method can be used to interrupt any processing that gets performed by the component for an indefinite amount of time.
    /// </remarks>
    public void Interrupt() {
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
      }
      try {
        // Interrupt is a plain synchronous call. It does not look at asyncMethodName, so it can be
        // called while an Async operation is running.
        this.obj.Interrupt();
      }
      catch (App.Crypto.EngineException __ex) {
        throw new ZenleRixDropboxException(__ex);
      }
    }

    /// <summary>
    /// Lists all changes under a folder.
    /// </summary>
    /// <remarks>
    /// This method lists all changes under the specified folder and its subfolders, and returns copies of those folders and their files, as they presently exist.
    /// </remarks>
    public void ListChanges(string folderResource) {
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
      }
      try {
        this.obj.ListResources(folderResource);
      }
      catch (App.Crypto.EngineException __ex) {
        throw new ZenleRixDropboxException(__ex);
      }
    }

    /// <summary>
    /// Lists all changes under a folder.
    /// </summary>
    /// <remarks>
    /// This method lists all changes under the specified folder and its subfolders, and returns copies of those folders and their files, as they presently exist.
    /// </remarks>
    public System.Threading.Tasks.Task ListChangesAsync(string folderResource) {
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
      }
      if (asyncMethodName.Length > 0) {
        throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
      }
      asyncMethodName = "ListChangesAsync";
      return System.Threading.Tasks.Task.Run(() => {
        App.Crypto.EngineException __ex = null;
        try {
          obj.ListResources(folderResource);
        }
        catch (App.Crypto.EngineException e) {
          __ex = e;
        }
        finally {
          asyncMethodName = "";
          if (ListChangesCompleted != null) {
            DropboxAsyncCompletedEventArgs ea = new DropboxAsyncCompletedEventArgs();
            if (__ex != null) {
              ea._ErrorCode = __ex.GetCode();
              ea._Description = __ex.GetDescription();
            }
            ListChangesCompleted(this, ea);
          }
        }
      });
    }
      public delegate void OnListChangesCompletedHandler(object sender, DropboxAsyncCompletedEventArgs e);
      public event OnListChangesCompletedHandler ListChangesCompleted;
  

		/// <summary>
    /// Lists all resources located in a folder on the Dropbox server.
    /// </summary>
    /// <remarks>
    /// This method lists all resources located in a folder on the Dropbox server and provides metadata for each resource.
    /// </remarks>
    public void ListResources(string folderResource) {
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
      }
      try {
        this.obj.ListResources(folderResource);
      }
      catch (App.Crypto.EngineException __ex) {
        throw new ZenleRixDropboxException(__ex);
      }
    }

    /// <summary>
    /// Lists all resources located in a folder on the Dropbox server.
    /// </summary>
    /// <remarks>
    /// This method lists all resources located in a folder on the Dropbox server and provides metadata for each resource.
    /// </remarks>
    public System.Threading.Tasks.Task ListResourcesAsync(string folderResource) {
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
      }
      if (asyncMethodName.Length > 0) {
        throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
      }
      asyncMethodName = "ListResourcesAsync";
      return System.Threading.Tasks.Task.Run(() => {
        App.Crypto.EngineException __ex = null;
        try {
          obj.ListResources(folderResource);
        }
        catch (App.Crypto.EngineException e) {
          __ex = e;
        }
        finally {
          asyncMethodName = "";
          if (ListResourcesCompleted != null) {
            DropboxAsyncCompletedEventArgs ea = new DropboxAsyncCompletedEventArgs();
            if (__ex != null) {
              ea._ErrorCode = __ex.GetCode();
              ea._Description = __ex.GetDescription();
            }
            ListResourcesCompleted(this, ea);
          }
        }
      });
    }
      public delegate void OnListResourcesCompletedHandler(object sender, DropboxAsyncCompletedEventArgs e);
      public event OnListResourcesCompletedHandler ListResourcesCompleted;
  

		/// <summary>
    /// Lists all revisions for the specified file resource.
    /// </summary>
    /// <remarks>
    /// This method lists all revisions for the specified file and returns their metadata.
    /// </remarks>
    public void ListRevisions(string fileResource) {
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
      }
      try {
        this.obj.ListRevisions(fileResource);
      }
      catch (App.Crypto.EngineException __ex) {
        throw new ZenleRixDropboxException(__ex);
      }
    }

    /// <summary>
    /// Lists all revisions for the specified file resource.
    /// </summary>
    /// <remarks>
    /// This method lists all revisions for the specified file and returns their metadata.
    /// </remarks>
    public System.Threading.Tasks.Task ListRevisionsAsync(string fileResource) {
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
      }
      if (asyncMethodName.Length > 0) {
        throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
      }
      asyncMethodName = "ListRevisionsAsync";
      return System.Threading.Tasks.Task.Run(() => {
        App.Crypto.EngineException __ex = null;
        try {
          obj.ListRevisions(fileResource);
        }
        catch (App.Crypto.EngineException e) {
          __ex = e;
        }
        finally {
          asyncMethodName = "";
          if (ListRevisionsCompleted != null) {
            DropboxAsyncCompletedEventArgs ea = new DropboxAsyncCompletedEventArgs();
            if (__ex != null) {
              ea._ErrorCode = __ex.GetCode();
              ea._Description = __ex.GetDescription();
            }
            ListRevisionsCompleted(this, ea);
          }
        }
      });
    }
      public delegate void OnListRevisionsCompletedHandler(object sender, DropboxAsyncCompletedEventArgs e);
      public event OnListRevisionsCompletedHandler ListRevisionsCompleted;
  

		/// <summary>
    /// Lists all shared links.
    /// </summary>
    /// <remarks>
    /// This method lists all shared links which either have been created by the authenticated user, or have been accessed by that user.
    /// </remarks>
    public void ListSharedLinks(string resource) {
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
      }
      try {
        this.obj.ListSharedLinks(resource);
      }
      catch (App.Crypto.EngineException __ex) {
        throw new ZenleRixDropboxException(__ex);
      }
    }

    /// <summary>
    /// Lists all shared links.
    /// </summary>
    /// <remarks>
    /// This method lists all shared links which either have been created by the authenticated user, or have been accessed by that user.
    /// </remarks>
    public System.Threading.Tasks.Task ListSharedLinksAsync(string resource) {
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
      }
      if (asyncMethodName.Length > 0) {
        throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
      }
      asyncMethodName = "ListSharedLinksAsync";
      return System.Threading.Tasks.Task.Run(() => {
        App.Crypto.EngineException __ex = null;
        try {
          obj.ListSharedLinks(resource);
        }
        catch (App.Crypto.EngineException e) {
          __ex = e;
        }
        finally {
          asyncMethodName = "";
          if (ListSharedLinksCompleted != null) {
            DropboxAsyncCompletedEventArgs ea = new DropboxAsyncCompletedEventArgs();
            if (__ex != null) {
              ea._ErrorCode = __ex.GetCode();
              ea._Description = __ex.GetDescription();
            }
            ListSharedLinksCompleted(this, ea);
          }
        }
      });
    }
      public delegate void OnListSharedLinksCompletedHandler(object sender, DropboxAsyncCompletedEventArgs e);
      public event OnListSharedLinksCompletedHandler ListSharedLinksCompleted;
  

		/// <summary>
    /// Moves a resource to another place in the Dropbox hierarchy.
    /// </summary>
    /// <remarks>
    /// This method moves a file or folder to a new location on the Dropbox server.
    /// The original resource is removed from the server after being copied to the provided
    /// <code>toResourcePath</code>.
    /// </remarks>
    public void MoveResource(string fromResource, string toResourcePath) {
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
      }
      try {
        this.obj.MoveResource(fromResource, toResourcePath);
      }
      catch (App.Crypto.EngineException __ex) {
        throw new ZenleRixDropboxException(__ex);
      }
    }

    /// <summary>
    /// Moves a resource to another place in the Dropbox hierarchy.
    /// </summary>
    /// <remarks>
    /// This method moves a file or folder to a new location on the Dropbox server.
    /// The original resource is removed from the server after being copied to the provided
    /// <code>toResourcePath</code>.
    /// </remarks>
    public System.Threading.Tasks.Task MoveResourceAsync(string fromResource, string toResourcePath) {
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
      }
      if (asyncMethodName.Length > 0) {
        throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
      }
      asyncMethodName = "MoveResourceAsync";
      return System.Threading.Tasks.Task.Run(() => {
        App.Crypto.EngineException __ex = null;
        try {
          obj.MoveResource(fromResource, toResourcePath);
        }
        catch (App.Crypto.EngineException e) {
          __ex = e;
        }
        finally {
          asyncMethodName = "";
          if (MoveResourceCompleted != null) {
            DropboxAsyncCompletedEventArgs ea = new DropboxAsyncCompletedEventArgs();
            if (__ex != null) {
              ea._ErrorCode = __ex.GetCode();
              ea._Description = __ex.GetDescription();
            }
            MoveResourceCompleted(this, ea);
          }
        }
      });
    }
      public delegate void OnMoveResourceCompletedHandler(object sender, DropboxAsyncCompletedEventArgs e);
      public event OnMoveResourceCompletedHandler MoveResourceCompleted;
  

		/// <summary>
    /// Resets the component.
    /// </summary>
    /// <remarks>
    /// This method resets all of the component's properties and clears all data stored in internal buffers.
    /// </remarks>
    public void Reset() {
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
      }
      try {
        this.obj.Reset();
      }
      catch (App.Crypto.EngineException __ex) {
        throw new ZenleRixDropboxException(__ex);
      }
    }

    /// <summary>
    /// Restores the given previous revision of a file.
    /// </summary>
    /// <remarks>
    /// This method restores the given previous revision of a file to a specified location.
    /// </remarks>
    public string RestoreResource(string revision, string toResourcePath) {
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
      }
      try {
        return this.obj.RestoreResource(revision, toResourcePath);
      }
      catch (App.Crypto.EngineException __ex) {
        throw new ZenleRixDropboxException(__ex);
      }
    }

    /// <summary>
    /// Restores the given previous revision of a file.
    /// </summary>
    /// <remarks>
    /// This method restores the given previous revision of a file to a specified location.
    /// </remarks>
    public System.Threading.Tasks.Task<string> RestoreResourceAsync(string revision, string toResourcePath) {
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
      }
      if (asyncMethodName.Length > 0) {
        throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
      }
      asyncMethodName = "RestoreResourceAsync";
      return System.Threading.Tasks.Task.Run(() => {
        App.Crypto.EngineException __ex = null;
        string __rv = null;
        try {
          __rv = obj.RestoreResource(revision, toResourcePath);
        }
        catch (App.Crypto.EngineException e) {
          __ex = e;
        }
        finally {
          asyncMethodName = "";
          if (RestoreResourceCompleted != null) {
            DropboxAsyncCompletedEventArgs ea = new DropboxAsyncCompletedEventArgs();
            if (__ex != null) {
              ea._ErrorCode = __ex.GetCode();
              ea._Description = __ex.GetDescription();
            }
            RestoreResourceCompleted(this, ea);
          }
        }
        return __rv;
      });
    }
      public delegate void OnRestoreResourceCompletedHandler(object sender, DropboxAsyncCompletedEventArgs e);
      public event OnRestoreResourceCompletedHandler RestoreResourceCompleted;
  

		/// <summary>
    /// Revokes the specified shared link.
    /// </summary>
    /// <remarks>
    /// This method revokes a shared link, making the link inaccessible.
    /// </remarks>
    public void RevokeLink(string sharedLink) {
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
      }
      try {
        this.obj.RevokeLink(sharedLink);
      }
      catch (App.Crypto.EngineException __ex) {
        throw new ZenleRixDropboxException(__ex);
      }
    }

    /// <summary>
    /// Revokes the specified shared link.
    /// </summary>
    /// <remarks>
    /// This method revokes a shared link, making the link inaccessible.
    /// </remarks>
    public System.Threading.Tasks.Task RevokeLinkAsync(string sharedLink) {
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
      }
      if (asyncMethodName.Length > 0) {
        throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
      }
      asyncMethodName = "RevokeLinkAsync";
      return System.Threading.Tasks.Task.Run(() => {
        App.Crypto.EngineException __ex = null;
        try {
          obj.RevokeLink(sharedLink);
        }
        catch (App.Crypto.EngineException e) {
          __ex = e;
        }
        finally {
          asyncMethodName = "";
          if (RevokeLinkCompleted != null) {
            DropboxAsyncCompletedEventArgs ea = new DropboxAsyncCompletedEventArgs();
            if (__ex != null) {
              ea._ErrorCode = __ex.GetCode();
              ea._Description = __ex.GetDescription();
            }
            RevokeLinkCompleted(this, ea);
          }
        }
      });
    }
      public delegate void OnRevokeLinkCompletedHandler(object sender, DropboxAsyncCompletedEventArgs e);
      public event OnRevokeLinkCompletedHandler RevokeLinkCompleted;
  

		/// <summary>
    /// Searches for matching files and folders.
    /// </summary>
    /// <remarks>
    /// This method searches the specified folder for files and subfolders matching the specified query pattern.
    /// </remarks>
    public void Search(string folderResource, string query) {
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
      }
      try {
        this.obj.Search(folderResource, query);
      }
      catch (App.Crypto.EngineException __ex) {
        throw new ZenleRixDropboxException(__ex);
      }
    }

    /// <summary>
    /// Searches for matching files and folders.
    /// </summary>
    /// <remarks>
    /// This method searches the specified folder for files and subfolders matching the specified query pattern.
    /// </remarks>
    public System.Threading.Tasks.Task SearchAsync(string folderResource, string query) {
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
      }
      if (asyncMethodName.Length > 0) {
        throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
      }
      asyncMethodName = "SearchAsync";
      return System.Threading.Tasks.Task.Run(() => {
        App.Crypto.EngineException __ex = null;
        try {
          obj.Search(folderResource, query);
        }
        catch (App.Crypto.EngineException e) {
          __ex = e;
        }
        finally {
          asyncMethodName = "";
          if (SearchCompleted != null) {
            DropboxAsyncCompletedEventArgs ea = new DropboxAsyncCompletedEventArgs();
            if (__ex != null) {
              ea._ErrorCode = __ex.GetCode();
              ea._Description = __ex.GetDescription();
            }
            SearchCompleted(this, ea);
          }
        }
      });
    }
      public delegate void OnSearchCompletedHandler(object sender, DropboxAsyncCompletedEventArgs e);
      public event OnSearchCompletedHandler SearchCompleted;
  

		/// <summary>
    /// Sends a custom request to the Dropbox server.
    /// </summary>
    /// <remarks>
    /// This method allows you to complete an action that isn't available via this component itself.
    /// <para>&nbsp;</para>
    /// <para>Any request body provided to this method will be sent encoded in UTF-8.</para>
    /// <para>&nbsp;</para>
    /// <para>Any response from the server will be fired back in the <code>Transfer</code> event.</para>
    /// </remarks>
    public void SendCustomRequest(string httpMethod, string requestPath, string requestBody) {
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
      }
      try {
        this.obj.SendCustomRequest(httpMethod, requestPath, requestBody);
      }
      catch (App.Crypto.EngineException __ex) {
        throw new ZenleRixDropboxException(__ex);
      }
    }

    /// <summary>
    /// Sends a custom request to the Dropbox server.
    /// </summary>
    /// <remarks>
    /// This method allows you to complete an action that isn't available via this component itself.
    /// <para>&nbsp;</para>
    /// <para>Any request body provided to this method will be sent encoded in UTF-8.</para>
    /// <para>&nbsp;</para>
    /// <para>Any response from the server will be fired back in the <code>Transfer</code> event.</para>
    /// </remarks>
    public System.Threading.Tasks.Task SendCustomRequestAsync(string httpMethod, string requestPath, string requestBody) {
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
      }
      if (asyncMethodName.Length > 0) {
        throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
      }
      asyncMethodName = "SendCustomRequestAsync";
      return System.Threading.Tasks.Task.Run(() => {
        App.Crypto.EngineException __ex = null;
        try {
          obj.SendCustomRequest(httpMethod, requestPath, requestBody);
        }
        catch (App.Crypto.EngineException e) {
          __ex = e;
        }
        finally {
          asyncMethodName = "";
          if (SendCustomRequestCompleted != null) {
            DropboxAsyncCompletedEventArgs ea = new DropboxAsyncCompletedEventArgs();
            if (__ex != null) {
              ea._ErrorCode = __ex.GetCode();
              ea._Description = __ex.GetDescription();
            }
            SendCustomRequestCompleted(this, ea);
          }
        }
      });
    }
      public delegate void OnSendCustomRequestCompletedHandler(object sender, DropboxAsyncCompletedEventArgs e);
      public event OnSendCustomRequestCompletedHandler SendCustomRequestCompleted;
  

		/// <summary>
    /// Sets the specified stream for storing the local file after downloading.
    /// </summary>
    /// <remarks>
    /// This method sets the specified stream as the location for storing the local file after downloading.
    /// </remarks>
    public void SetDownloadStream(Stream downloadStream) {
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
      }
      try {
        // The caller's stream is wrapped before being handed to the engine. The engine writes
        // download output there instead of to ResourceData.
        obj.SetDownloadStream(SharedCore.StreamAdapter.Wrap(downloadStream));
      }
      catch (App.Crypto.EngineException __ex) {
        throw new ZenleRixDropboxException(__ex);
      }
    }

    /// <summary>
    /// Sets the specified stream to upload instead of using <code>LocalFile</code>.
    /// </summary>
    /// <remarks>
    /// This method sets the specified stream to use as the file to upload instead of attempting to use <code>LocalFile</code>.
    /// </remarks>
    public void SetUploadStream(Stream uploadStream) {
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
      }
      try {
        // A stream set here takes priority over ResourceData and LocalFile when uploading, as the
        // UploadFile remarks state.
        obj.SetUploadStream(SharedCore.StreamAdapter.Wrap(uploadStream));
      }
      catch (App.Crypto.EngineException __ex) {
        throw new ZenleRixDropboxException(__ex);
      }
    }

    /// <summary>
    /// Uploads a file to the Dropbox server.
    /// </summary>
    /// <remarks>
    /// <para>This method uploads a new file to the Dropbox server or replaces an existing file on the server.</para>
    /// <para>&nbsp;</para>
    /// <para>To upload data live from application memory, either set <code>ResourceData</code>
    /// or <code>ResourceDataB</code> to the data to upload, or use <code>SetUploadStream</code> to specify a stream
    /// containing the data to upload.  The stream always takes priority over the "in memory" value if both are set.</para>
    /// <para>&nbsp;</para>
    /// <para>To upload data stored on disk, specify the local file location in <code>LocalFile</code>.  If the file exists, it will be
    /// sent, and if it does not exist, an error will be thrown.</para>
    /// </remarks>
    public string UploadFile(string newFileResource) {
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
      }
      try {
        return this.obj.UploadFile(newFileResource);
      }
      catch (App.Crypto.EngineException __ex) {
        throw new ZenleRixDropboxException(__ex);
      }
    }

    /// <summary>
    /// Uploads a file to the Dropbox server.
    /// </summary>
    /// <remarks>
    /// <para>This method uploads a new file to the Dropbox server or replaces an existing file on the server.</para>
    /// <para>&nbsp;</para>
    /// <para>To upload data live from application memory, either set <code>ResourceData</code>
    /// or <code>ResourceDataB</code> to the data to upload, or use <code>SetUploadStream</code> to specify a stream
    /// containing the data to upload.  The stream always takes priority over the "in memory" value if both are set.</para>
    /// <para>&nbsp;</para>
    /// <para>To upload data stored on disk, specify the local file location in <code>LocalFile</code>.  If the file exists, it will be
    /// sent, and if it does not exist, an error will be thrown.</para>
    /// </remarks>
    public System.Threading.Tasks.Task<string> UploadFileAsync(string newFileResource) {
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
      }
      if (asyncMethodName.Length > 0) {
        throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
      }
      asyncMethodName = "UploadFileAsync";
      return System.Threading.Tasks.Task.Run(() => {
        App.Crypto.EngineException __ex = null;
        string __rv = null;
        try {
          __rv = obj.UploadFile(newFileResource);
        }
        catch (App.Crypto.EngineException e) {
          __ex = e;
        }
        finally {
          asyncMethodName = "";
          if (UploadFileCompleted != null) {
            DropboxAsyncCompletedEventArgs ea = new DropboxAsyncCompletedEventArgs();
            if (__ex != null) {
              ea._ErrorCode = __ex.GetCode();
              ea._Description = __ex.GetDescription();
            }
            UploadFileCompleted(this, ea);
          }
        }
        return __rv;
      });
    }
      public delegate void OnUploadFileCompletedHandler(object sender, DropboxAsyncCompletedEventArgs e);
      public event OnUploadFileCompletedHandler UploadFileCompleted;
  

		/// <summary>
    /// Waits for changes to occur in folders according to the set change marker.
    /// </summary>
    /// <remarks>
    /// This method waits for changes to occur in folders according to the set change marker. If changes occur, true will be returned.
    /// Otherwise, false will be returned. <code>Timeout</code> can be used to set the maximum amount of time to wait.
    /// </remarks>
    public bool WaitForChanges(int timeout) {
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
      }
      try {
        return obj.WaitForChanges(timeout);
      }
      catch (App.Crypto.EngineException __ex) {
        throw new ZenleRixDropboxException(__ex);
      }
    }

    /// <summary>
    /// Waits for changes to occur in folders according to the set change marker.
    /// </summary>
    /// <remarks>
    /// This method waits for changes to occur in folders according to the set change marker. If changes occur, true will be returned.
    /// Otherwise, false will be returned. <code>Timeout</code> can be used to set the maximum amount of time to wait.
    /// </remarks>
    public System.Threading.Tasks.Task<bool> WaitForChangesAsync(int timeout) {
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
      }
      if (asyncMethodName.Length > 0) {
        throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
      }
      asyncMethodName = "WaitForChangesAsync";
      return System.Threading.Tasks.Task.Run(() => {
        App.Crypto.EngineException __ex = null;
        // The result stays false when WaitForChanges fails with an EngineException. A failure
        // therefore looks like "no changes" to the awaiting code unless WaitForChangesCompleted is
        // checked.
        bool __rv = false;
        try {
          __rv = obj.WaitForChanges(timeout);
        }
        catch (App.Crypto.EngineException e) {
          __ex = e;
        }
        finally {
          asyncMethodName = "";
          if (WaitForChangesCompleted != null) {
            DropboxAsyncCompletedEventArgs ea = new DropboxAsyncCompletedEventArgs();
            if (__ex != null) {
              ea._ErrorCode = __ex.GetCode();
              ea._Description = __ex.GetDescription();
            }
            WaitForChangesCompleted(this, ea);
          }
        }
        return __rv;
      });
    }
      public delegate void OnWaitForChangesCompletedHandler(object sender, DropboxAsyncCompletedEventArgs e);
      public event OnWaitForChangesCompletedHandler WaitForChangesCompleted;
  

    #endregion

    #region Public Instance Properties

		/// <summary>
    /// An object that can be used to synchronize access to this component.
    /// </summary>
    [Description("Gets or sets an object that can be used to synchronize access to this component.")]
    public object SyncRoot
    {
      get {
        // The lock object lives in the engine. Replacing it changes what the engine synchronizes
        // on from then on.
        return obj.GetSyncRoot();
      }
      set {
        obj.SetSyncRoot(value);
      }
    }

		/// <summary>
    /// Details about the current user's account and space usage.
    /// </summary>
    [Category("Dropbox")]
    [Description("Details about the current user's account and space usage.")]
    public DropboxAccount Account
    {
      get { try {
        App.Crypto.ProfileRecord __v = obj.GetAccount();
        // A new wrapper is built on every read. A null record from the engine gives null, not an
        // empty account.
        return (__v == null) ? null : new DropboxAccount(__v);
      }

      catch (App.Crypto.EngineException __ex) {
        throw new ZenleRixDropboxException(__ex);
      }
 }
    }

    /// <summary>
    /// Account is read-only and filled by GetAccountInfo, so the designer never serializes it.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    bool ShouldSerializeAccount() {
      return false;
    }

		/// <summary>
    /// OAuth 2.0 Authorization Token.
    /// </summary>
    /// <remarks>
    /// <para>The JSON Web Token (JWT) for accessing a user's account.</para>
    /// </remarks>
    [DefaultValue("")]
    [Category("Dropbox")]
    [Description("OAuth 2.0 Authorization Token.")]
    public string Authorization
    {
      get { try {
        return obj.GetAuthorization();
      }
      catch (App.Crypto.EngineException __ex) {
        throw new ZenleRixDropboxException(__ex);
      }
 }
      set { try {
        obj.SetAuthorization(value);
      }
      catch (App.Crypto.EngineException __ex) {
        throw new ZenleRixDropboxException(__ex);
      }
 }
    }

		/// <summary>
    /// A marker indicating what page of changes to return next.
    /// </summary>
    [DefaultValue("")]
    [Category("Dropbox")]
    [Description("A marker indicating what page of changes to return next.")]
    public string ChangeMarker
    {
      get { try {
        return obj.GetResourceMarker();
      }
      catch (App.Crypto.EngineException __ex) {
        throw new ZenleRixDropboxException(__ex);
      }
 }
      set { try {
        obj.SetResourceMarker(value);
      }
      catch (App.Crypto.EngineException __ex) {
        throw new ZenleRixDropboxException(__ex);
      }
 }
    }

		/// <summary>
    /// The download type to use for file resources.
    /// </summary>
    /// <remarks>
    /// The download type to use to download a file resource.  If set to <code>ddtFilePreviewWithMedia</code>, the download URL for the resource will be generated with preview=True parameter, which means that a preview will be fetched instead of the file itself. If it is set to <code>ddtFileContent</code>, then the content of the file will be downloaded instead.
    /// </remarks>
    [Description("The download type to use for file resources.")]
    [DefaultValue(DropboxDownloadTypes.ddtFileContent)]
    [Category("Dropbox")]
    public DropboxDownloadTypes DownloadType
    {
      get { try {
        // The engine stores the value as an int, and this getter casts it back to the enum without
        // checking. The setter casts the enum to int in the same way.
        return (DropboxDownloadTypes) obj.GetDownloadType();
      }
      catch (App.Crypto.EngineException __ex) {
        throw new ZenleRixDropboxException(__ex);
      }
 }
      set { try {
        obj.SetDownloadType((int) value);
      }
      catch (App.Crypto.EngineException __ex) {
        throw new ZenleRixDropboxException(__ex);
      }
 }
    }

		/// <summary>
    /// The encryption algorithm.
    /// </summary>
    /// <remarks>
    /// The encryption algorithm to use for all encryption and signing operations.
    /// </remarks>
    [DefaultValue(DropboxEncryptionAlgorithms.eaAES)]
    [Category("Dropbox")]
    [Description("The encryption algorithm.")]
    public DropboxEncryptionAlgorithms EncryptionAlgorithm
    {
      get { try {
        return (DropboxEncryptionAlgorithms) obj.GetEncryptionAlgorithm();
      }
      catch (App.Crypto.EngineException __ex) {
        throw new ZenleRixDropboxException(__ex);
      }
 }
      set { try {
        obj.SetEncryptionAlgorithm((int) value);
      }
      catch (App.Crypto.EngineException __ex) {
        throw new ZenleRixDropboxException(__ex);
      }
 }
    }

		/// <summary>
    /// The encryption password.
    /// </summary>
    /// <remarks>
    /// The secret key used in connection with the encryption algorithm identified by the <code>EncryptionAlgorithm</code> property.
    /// </remarks>
    [DefaultValue("")]
    [Category("Dropbox")]
    [Description("The encryption password.")]
    public string EncryptionPassword
    {
      get { try {
        return obj.GetEncryptionData();
      }
      catch (App.Crypto.EngineException __ex) {
        throw new ZenleRixDropboxException(__ex);
      }
 }
      set { try {
        obj.SetEncryptionData(value);
      }
      catch (App.Crypto.EngineException __ex) {
        throw new ZenleRixDropboxException(__ex);
      }
 }
    }

		/// <summary>
    /// A set of properties related to firewall access.
    /// </summary>
    /// <remarks>
    /// The properties of this type are used to connect and authenticate to a firewall.  Use the <code>FirewallType</code> property to select the type of firewall to connect to.
    /// </remarks>
    [Category("Dropbox")]
    [Description("A set of properties related to firewall access.")]
    public Firewall Firewall
    {
      get { try {
        App.Crypto.FirewallSettings __v = obj.GetFirewall();
        // Each read returns a new wrapper around the engine's current settings.
        return (__v == null) ? null : new Firewall(__v);
      }

      catch (App.Crypto.EngineException __ex) {
        throw new ZenleRixDropboxException(__ex);
      }
 }
      set { try {
        // Assigning null passes null to the engine. Otherwise the unwrapped engine object is
        // stored.
        obj.SetFirewall((value == null) ? null : value.Unwrap());
      }
      catch (App.Crypto.EngineException __ex) {
        throw new ZenleRixDropboxException(__ex);
      }
 }
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    bool ShouldSerializeFirewall() {
      // The firewall settings are serialized only when the engine reports them.
      return (this.Firewall != null);
    }

		/// <summary>
    /// The current status of the component.
    /// </summary>
    [DefaultValue(true)]
    [Category("Dropbox")]
    [Description("The current status of the component.")]
    public bool Idle
    {
      get { try {
        return obj.IsIdle();
      }
      catch (App.Crypto.EngineException __ex) {
        throw new ZenleRixDropboxException(__ex);
      }
 }
    }

		/// <summary>
    /// The location of the local file.
    /// </summary>
    /// <remarks>
    /// <para>This property specifies the full path to the local file.  For example, "C:\image.jpg".</para>
    /// <para>&nbsp;</para>
    /// <para>If this property is set and the indicated file already exists, it will be overwritten only if the <code>Overwrite</code> property is set to <i>true</i>.</para>
    /// </remarks>
    [DefaultValue("")]
    [Category("Dropbox")]
    [Description("The location of the local file.")]
    public string LocalFile
    {
      get { try {
        return obj.GetLocalFilePath();
      }
      catch (App.Crypto.EngineException __ex) {
        throw new ZenleRixDropboxException(__ex);
      }
 }
      set { try {
        obj.SetLocalFilePath(value);
      }
      catch (App.Crypto.EngineException __ex) {
        throw new ZenleRixDropboxException(__ex);
      }
 }
    }

		/// <summary>
    /// The name of the local host or user-assigned IP interface through which connections are initiated or accepted.
    /// </summary>
    /// <remarks>
    /// LocalHost allows the user to specify the name of the local host or IP interface that should be used in establishing an Internet connection.
    /// </remarks>
    [DefaultValue("")]
    [Category("Dropbox")]
    [Description("The name of the local host or user-assigned IP interface through which connections are initiated or accepted.")]
    public string LocalHost
    {
      get { try {
        return obj.GetLocalHost();
      }
      catch (App.Crypto.EngineException __ex) {
        throw new ZenleRixDropboxException(__ex);
      }
 }
      set { try {
        obj.SetLocalHost(value);
      }
      catch (App.Crypto.EngineException __ex) {
        throw new ZenleRixDropboxException(__ex);
      }
 }
    }

		/// <summary>
    /// A marker indicating what page of changes to return in the future.
    /// </summary>
    [DefaultValue("")]
    [Category("Dropbox")]
    [Description("A marker indicating what page of changes to return in the future.")]
    public string NextChangeMarker
    {
      get { try {
        return obj.GetNextChangeMarker();
      }
      catch (App.Crypto.EngineException __ex) {
        throw new ZenleRixDropboxException(__ex);
      }
 }
      set { try {
        obj.SetNextChangeMarker(value);
      }
      catch (App.Crypto.EngineException __ex) {
        throw new ZenleRixDropboxException(__ex);
      }
 }
    }

		/// <summary>
    /// Other headers as determined by the user (optional).
    /// </summary>
    /// <remarks>
    /// This property contains other headers as determined by the user (optional). The <code>OtherHeaders</code> property should contain a string with headers separated by carriage-return and linefeed.
    /// </remarks>
    [DefaultValue("")]
    [Category("Dropbox")]
    [Description("Other headers as determined by the user (optional).")]
    public string OtherHeaders
    {
      get { try {
        return obj.GetOtherHeaders();
      }
      catch (App.Crypto.EngineException __ex) {
        throw new ZenleRixDropboxException(__ex);
      }
 }
      set { try {
        obj.SetOtherHeaders(value);
      }
      catch (App.Crypto.EngineException __ex) {
        throw new ZenleRixDropboxException(__ex);
      }
 }
    }

		/// <summary>
    /// Whether to overwrite the local or remote file.
    /// </summary>
    /// <remarks>
    /// This property is a flag. When set to True, local files created to store downloaded information may overwrite pre-existing files on disk.
    /// This also applies for the <code>UploadFile</code> method, in that it determines whether the source or destination file is overwritten.
    /// </remarks>
    [DefaultValue(false)]
    [Category("Dropbox")]
    [Description("Whether to overwrite the local or remote file.")]
    public bool Overwrite
    {
      get { try {
        return obj.GetOverwrite();
      }
      catch (App.Crypto.EngineException __ex) {
        throw new ZenleRixDropboxException(__ex);
      }
 }
      set { try {
        obj.SetOverwrite(value);
      }
      catch (App.Crypto.EngineException __ex) {
        throw new ZenleRixDropboxException(__ex);
      }
 }
    }

		/// <summary>
    /// Collection of headers returned from the last request.
    /// </summary>
    /// <remarks>
    /// This property contains the collection of headers returned from the last HTTP request.
    /// </remarks>
    [Category("Dropbox")]
    [Description("Collection of headers returned from the last request.")]
    public HeaderList ParsedHeaders
    {
      get { try {
        // A new list over the headers of the last request is built on every read. The second
        // argument differs from the one used by QueryParams and Resources.
        return new HeaderList(obj.GetParsedHeaders(), true);
      }
      catch (App.Crypto.EngineException __ex) {
        throw new ZenleRixDropboxException(__ex);
      }
 }
    }

		/// <summary>
    /// A set of properties related to proxy access.
    /// </summary>
    /// <remarks>
    /// This type has six properties: <code>AuthScheme</code>, <code>Password</code>, <code>Port</code>, <code>ProxyType</code>, <code>Server</code>, and <code>User</code> properties.
    /// </remarks>
    [Category("Dropbox")]
    [Description("A set of properties related to proxy access.")]
    public Proxy Proxy
    {
      get { try {
        App.Crypto.ProxyCredential __v = obj.GetProxy();
        return (__v == null) ? null : new Proxy(__v);
      }

      catch (App.Crypto.EngineException __ex) {
        throw new ZenleRixDropboxException(__ex);
      }
 }
      set { try {
        obj.SetProxy((value == null) ? null : value.Unwrap());
      }
      catch (App.Crypto.EngineException __ex) {
        throw new ZenleRixDropboxException(__ex);
      }
 }
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    bool ShouldSerializeProxy() {
      return (this.Proxy != null);
    }

		/// <summary>
    /// Additional query parameters to be included in the request.
    /// </summary>
    /// <remarks>
    /// This property is designed to provide a method to directly set query parameters as needed. Each <code>QueryParam</code> within this collection which has <code>Value</code> set will be included in the request.
    /// </remarks>
    [Category("Dropbox")]
    [Description("Additional query parameters to be included in the request.")]
    public QueryParamList QueryParams
    {
      get { try {
        // A new list is built on every read over the engine's own parameter collection.
        return new QueryParamList(this.obj.GetCustomHeaders(), false);
      }
      catch (App.Crypto.EngineException __ex) {
        throw new ZenleRixDropboxException(__ex);
      }
 }
    }

		/// <summary>
    /// The data that was downloaded, or that should be uploaded.
    /// </summary>
    /// <remarks>
    /// <para>If the <code>LocalFile</code> property is set to an empty string, this property contains the downloaded data from the Dropbox server, or contains the data to be uploaded to the Dropbox server.</para>
    /// <para>&nbsp;</para>
    /// <para>If the <code>LocalFile</code> property is set to a truthy value, this property contains the same data that is being saved to the local file on disk.  For uploading, this property is used instead of the local file data if both are present.</para>
    /// </remarks>
    [Category("Dropbox")]
    [Description("The data that was downloaded, or that should be uploaded.")]
    public byte[] ResourceDataB
    {
      get { try {
        // The getter returns the engine's array as is, with no copy made here.
        return obj.GetResourceData();
      }
      catch (App.Crypto.EngineException __ex) {
        throw new ZenleRixDropboxException(__ex);
      }
 }
      set { try {
        // The array is cloned, so later changes by the caller to the same array do not affect the
        // data that will be uploaded. A null value is passed on as null.
        obj.SetResourceData((value == null) ? null : (byte[])value.Clone());
      }
      catch (App.Crypto.EngineException __ex) {
        throw new ZenleRixDropboxException(__ex);
      }
 }
    }

		/// <summary>
    /// The data that was downloaded, or that should be uploaded.
    /// </summary>
    /// <remarks>
    /// <para>If the <code>LocalFile</code> property is set to an empty string, this property contains the downloaded data from the Dropbox server, or contains the data to be uploaded to the Dropbox server.</para>
    /// <para>&nbsp;</para>
    /// <para>If the <code>LocalFile</code> property is set to a truthy value, this property contains the same data that is being saved to the local file on disk.  For uploading, this property is used instead of the local file data if both are present.</para>
    /// </remarks>
    [DefaultValue("")]
    [Category("Dropbox")]
    [Description("The data that was downloaded, or that should be uploaded.")]
    public string ResourceData
    {
      get { try {
        // The text view decodes the same bytes as ResourceDataB, using the engine's current
        // charset. Changing the charset changes what this property returns for the same data.
        return SharedCore.TextEncoding.GetString(obj.GetResourceData(), obj.GetCharset());
      }
      catch (App.Crypto.EngineException __ex) {
        throw new ZenleRixDropboxException(__ex);
      }
 }
      set { try {
        // Text is encoded with the same charset used by the getter, so a string set here reads
        // back as the same string.
        obj.SetResourceData(SharedCore.TextEncoding.GetBytes(value, obj.GetCharset()));
      }
      catch (App.Crypto.EngineException __ex) {
        throw new ZenleRixDropboxException(__ex);
      }
 }
    }

    /// <summary>
    /// Only the range from offset to offset+length is copied to the engine. The caller's array is
    /// not kept.
    /// </summary>
    public void SetResourceData(byte[] value, int offset, int length) { try {
      this.obj.SetResourceData(App.Crypto.ByteArrayHelper.CopyRange(value, offset, length));
    }
    catch (App.Crypto.EngineException __ex) {
      throw new ZenleRixDropboxException(__ex);
    }
 }

		/// <summary>
    /// A marker indicating what page of resources to return next.
    /// </summary>
    [DefaultValue("")]
    [Category("Dropbox")]
    [Description("A marker indicating what page of resources to return next.")]
    public string ResourceMarker
    {
      get { try {
        return obj.GetResourceMarker();
      }
      catch (App.Crypto.EngineException __ex) {
        throw new ZenleRixDropboxException(__ex);
      }
 }
      set { try {
        obj.SetResourceMarker(value);
      }
      catch (App.Crypto.EngineException __ex) {
        throw new ZenleRixDropboxException(__ex);
      }
 }
    }

		/// <summary>
    /// A collection of resources.
    /// </summary>
    [Category("Dropbox")]
    [Description("A collection of resources.")]
    public DropboxResourceList Resources
    {
      get { try {
        return new DropboxResourceList(this.obj.GetResources(), false);
      }
      catch (App.Crypto.EngineException __ex) {
        throw new ZenleRixDropboxException(__ex);
      }
 }
    }

		/// <summary>
    /// Resource categories to restrict the search to.
    /// </summary>
    /// <remarks>
    /// You can limit the search by the following kinds of resources: <code>image</code>, <code>document</code>, <code>pdf</code>, <code>spreadsheet</code>, <code>presentation</code>, <code>audio</code>, <code>video</code>, <code>folder</code>, and/or <code>paper</code>.
    /// <para>&nbsp;</para>
    /// <para>Multiple resource categories can be specified, separated by whitespace for logical AND or by commas for logical OR.</para>
    /// </remarks>
    [DefaultValue("")]
    [Category("Dropbox")]
    [Description("Resource categories to restrict the search to.")]
    public string SearchCategories
    {
      get { try {
        return obj.GetSearchCategories();
      }
      catch (App.Crypto.EngineException __ex) {
        throw new ZenleRixDropboxException(__ex);
      }
 }
      set { try {
        obj.SetSearchCategories(value);
      }
      catch (App.Crypto.EngineException __ex) {
        throw new ZenleRixDropboxException(__ex);
      }
 }
    }

		/// <summary>
    /// File extensions to restrict the search to.
    /// </summary>
    /// <remarks>
    /// The extensions can be specified with or without preceding dots to restrict the search.  Multiple extensions can be specified, separated by commas.
    /// </remarks>
    [DefaultValue("")]
    [Category("Dropbox")]
    [Description("File extensions to restrict the search to.")]
    public string SearchFileExtensions
    {
      get { try {
        return obj.GetSearchExtensions();
      }
      catch (App.Crypto.EngineException __ex) {
        throw new ZenleRixDropboxException(__ex);
      }
 }
      set { try {
        obj.SetSearchExtensions(value);
      }
      catch (App.Crypto.EngineException __ex) {
        throw new ZenleRixDropboxException(__ex);
      }
 }
    }

		/// <summary>
    /// The kind of resources to search for.
    /// </summary>
    [DefaultValue(DropboxSearchKinds.dskActive)]
    [Category("Dropbox")]
    [Description("The kind of resources to search for.")]
    public DropboxSearchKinds SearchKind
    {
      get { try {
        return (DropboxSearchKinds) obj.GetSearchMode();
      }
      catch (App.Crypto.EngineException __ex) {
        throw new ZenleRixDropboxException(__ex);
      }
 }
      set { try {
        obj.SetSearchMode((int) value);
      }
      catch (App.Crypto.EngineException __ex) {
        throw new ZenleRixDropboxException(__ex);
      }
 }
    }

		/// <summary>
    /// A marker indicating what page of search results to return next.
    /// </summary>
    [DefaultValue("")]
    [Category("Dropbox")]
    [Description("A marker indicating what page of search results to return next.")]
    public string SearchMarker
    {
      get { try {
        return obj.GetSearchMarker();
      }
      catch (App.Crypto.EngineException __ex) {
        throw new ZenleRixDropboxException(__ex);
      }
 }
      set { try {
        obj.SetSearchMarker(value);
      }
      catch (App.Crypto.EngineException __ex) {
        throw new ZenleRixDropboxException(__ex);
      }
 }
    }

		/// <summary>
    /// Whether to match against resource names only when searching.
    /// </summary>
    [DefaultValue(false)]
    [Category("Dropbox")]
    [Description("Whether to match against resource names only when searching.")]
    public bool SearchNamesOnly
    {
      get { try {
        return obj.GetSearchFilenameOnly();
      }
      catch (App.Crypto.EngineException __ex) {
        throw new ZenleRixDropboxException(__ex);
      }
 }
      set { try {
        obj.SetSearchFilenameOnly(value);
      }
      catch (App.Crypto.EngineException __ex) {
        throw new ZenleRixDropboxException(__ex);
      }
 }
    }

		/// <summary>
    /// A marker indicating what page of shared links to return next.
    /// </summary>
    [DefaultValue("")]
    [Category("Dropbox")]
    [Description("A marker indicating what page of shared links to return next.")]
    public string SharedLinkMarker
    {
      get { try {
        return obj.GetSharedLinksMarker();
      }
      catch (App.Crypto.EngineException __ex) {
        throw new ZenleRixDropboxException(__ex);
      }
 }
      set { try {
        obj.SetSharedLinksMarker(value);
      }
      catch (App.Crypto.EngineException __ex) {
        throw new ZenleRixDropboxException(__ex);
      }
 }
    }

		/// <summary>
    /// A collection of shared links created by the current user.
    /// </summary>
    [Category("Dropbox")]
    [Description("A collection of shared links created by the current user.")]
    public DropboxSharedLinkList SharedLinks
    {
      get { try {
        return new DropboxSharedLinkList(this.obj.GetSharedLinks(), false);
      }
      catch (App.Crypto.EngineException __ex) {
        throw new ZenleRixDropboxException(__ex);
      }
 }
    }

		/// <summary>
    /// Instructs the component to unconditionally accept the server certificate that matches the supplied certificate.
    /// </summary>
    /// <remarks>
    /// Upon receiving the server's certificate during the handshake process the component accepts the server certificate if it fully matches this certificate.
    /// </remarks>
    [Category("Dropbox")]
    [Description("Instructs the component to unconditionally accept the server certificate that matches the supplied certificate.")]
    public Certificate SSLAcceptServerCert
    {
      get { try {
        App.Crypto.CertificateData __v = obj.GetSSLAcceptServerCert();
        return (__v == null) ? null : new Certificate(__v);
      }

      catch (App.Crypto.EngineException __ex) {
        throw new ZenleRixDropboxException(__ex);
      }
 }
      set { try {
        obj.SetSSLAcceptServerCert((value == null) ? null : value.Unwrap());
      }
      catch (App.Crypto.EngineException __ex) {
        throw new ZenleRixDropboxException(__ex);
      }
 }
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    bool ShouldSerializeSSLAcceptServerCert() {
      // A certificate is written by the designer only when one is set.
      return SSLAcceptServerCert != null;
    }

		/// <summary>
    /// The certificate to be used during SSL negotiation.
    /// </summary>
    /// <remarks>
    /// An instance of the Certificate class representing the certificate to be used during SSL negotiation.
    /// </remarks>
    [Category("Dropbox")]
    [Description("The certificate to be used during SSL negotiation.")]
    public Certificate SSLCert
    {
      get { try {
        App.Crypto.CertificateData __v = obj.GetSSLCert();
        return (__v == null) ? null : new Certificate(__v);
      }

      catch (App.Crypto.EngineException __ex) {
        throw new ZenleRixDropboxException(__ex);
      }
 }
      set { try {
        obj.SetSSLCert((value == null) ? null : value.Unwrap());
      }
      catch (App.Crypto.EngineException __ex) {
        throw new ZenleRixDropboxException(__ex);
      }
 }
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    bool ShouldSerializeSSLCert() {
      return SSLCert != null;
    }

		/// <summary>
    /// The server certificate for the last established connection.
    /// </summary>
    /// <remarks>
    /// An instance of the Certificate class representing the server certificate for the last established connection. Use this property to examine the attributes of the certificate.
    /// </remarks>
    [Category("Dropbox")]
    [Description("The server certificate for the last established connection.")]
    public Certificate SSLServerCert
    {
      get { try {
        App.Crypto.CertificateData __v = obj.GetSSLServerCert();
        return (__v == null) ? null : new Certificate(__v);
      }

      catch (App.Crypto.EngineException __ex) {
        throw new ZenleRixDropboxException(__ex);
      }
 }
    }

    /// <summary>
    /// The server certificate comes from the last connection and cannot be set, so it is never
    /// serialized.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    bool ShouldSerializeSSLServerCert() {
      return false;
    }

		/// <summary>
    /// The byte offset from which to start the upload or download.
    /// </summary>
    /// <remarks>
    /// <para>This property can be used to specify the starting point for an upload or download.</para>
    /// <para>&nbsp;</para>
    /// <para>If a local file or user provided stream is being used for input/output (i.e. the component is uploading data from a local file or stream or downloading input to a local file or stream), start processing the file/stream from this byteoffset.</para>
    /// </remarks>
    [DefaultValue(0L)]
    [Category("Dropbox")]
    [Description("The byte offset from which to start the upload or download.")]
    public long StartByte {
        get { try {
          return obj.GetStartByte();
        }
        catch (App.Crypto.EngineException __ex) {
          throw new ZenleRixDropboxException(__ex);
        }
 }
        set { try {
          obj.SetStartByte(value);
        }
        catch (App.Crypto.EngineException __ex) {
          throw new ZenleRixDropboxException(__ex);
        }
 }
    }

		/// <summary>
    /// A timeout for the component.
    /// </summary>
    /// <remarks>
    /// <para>This property indicates the amount of time in seconds to allow to elapse on receiving a segment before returning control to the caller. If a segment is not received within the timeout period, an error is returned.</para>
    /// </remarks>
    [DefaultValue(60)]
    [Category("Dropbox")]
    [Description("A timeout for the component.")]
    public int Timeout
    {
      get { try {
        return obj.GetTimeout();
      }
      catch (App.Crypto.EngineException __ex) {
        throw new ZenleRixDropboxException(__ex);
      }
 }
      set { try {
        obj.SetTimeout(value);
      }
      catch (App.Crypto.EngineException __ex) {
        throw new ZenleRixDropboxException(__ex);
      }
 }
    }

		/// <summary>
    /// The Id of the resumable upload session.
    /// </summary>
    /// <remarks>
    /// If a fragmented upload process goes wrong, it is possible to cancel the upload session by setting the <code>UploadSessionID</code> to the retrieved upload session id and set <code>UseResumableUpload</code> to false, then invoke the <code>UploadFile</code> method. If the session was cancelled correctly, the server will return an HTTP 200 OK response, at which point you may proceed to retry the upload with the correct input. Otherwise if the session id is invalid and cannot be cancelled, the server will instead reply with an HTTP 400 Bad Request error and this error will bubble up as a component exception.
    /// </remarks>
    [Description("The Id of the resumable upload session.")]
    [DefaultValue("")]
    [Category("Dropbox")]
    public string UploadSessionId
    {
      get { try {
        return obj.GetUploadSessionId();
      }
      catch (App.Crypto.EngineException __ex) {
        throw new ZenleRixDropboxException(__ex);
      }
 }
      set { try {
        obj.SetUploadSessionId(value);
      }
      catch (App.Crypto.EngineException __ex) {
        throw new ZenleRixDropboxException(__ex);
      }
 }
    }

		/// <summary>
    /// Whether to use resumable uploads.
    /// </summary>
    /// <remarks>
    /// When this property is set to true, resumable uploads (i.e. fragmenting) will be used when uploading a file. It is useful for uploading large files (e.g. more than 150 MB). Any file size beyond 150 MB will be uploaded as a resumable upload. Resumable uploads must be directly enabled in instances when the requested upload file size is expected to yield less than 150 MB after encryption. The fragment size will determine the size of each fragment in the upload.
    /// 
    /// Fragment uploads can be used for data fed either through a file or a stream.
    /// </remarks>
    [Description("Whether to use resumable uploads.")]
    [DefaultValue(false)]
    [Category("Dropbox")]
    public bool UseResumableUpload
    {
      get { try {
        return obj.GetFireEvents();
      }
      catch (App.Crypto.EngineException __ex) {
        throw new ZenleRixDropboxException(__ex);
      }
 }
      set { try {
        obj.SetFireEvents(value);
      }
      catch (App.Crypto.EngineException __ex) {
        throw new ZenleRixDropboxException(__ex);
      }
 }
    }

    #endregion

    /// <summary>
    /// Fires when a document finishes transferring.
    /// </summary>
    /// <remarks>
    /// This event is fired when a document finishes transferring.
    /// </remarks>
    [Description("Fired when a document finishes transferring.")]
    public event OnEndTransferHandler OnEndTransfer;
    public delegate void OnEndTransferHandler(object sender, DropboxEndTransferEventArgs e);

    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireEndTransfer(int direction) {
      // Event args are built only when a handler is attached, so firing costs almost nothing when
      // no one listens. Each Fire method below follows the same rule.
      if (OnEndTransfer != null) {
        DropboxEndTransferEventArgs e = new DropboxEndTransferEventArgs();
        // Charset is copied from the engine so that string views of byte data in the args decode
        // the same way as ResourceData.
        e.Charset = obj.GetCharset();
        e._Direction = direction;
        try {
          OnEndTransfer(this, e);
        }
        catch (Exception ex) {
          // An exception from a user handler is wrapped with code -1 and a message naming the
          // event. It is reported to OnError and then to the engine, instead of unwinding into
          // engine code that is in the middle of a transfer.
          App.Crypto.EngineException error = new App.Crypto.EngineException(ex, -1, "An unhandled error occurred in the EndTransfer event handler: " + ex.Message);
          ReportEventError(error);
          obj.RaiseEventError(error);
        }
      }
    }

		/// <summary>
    /// Information about errors during data delivery.
    /// </summary>
    /// <remarks>
    /// The <code>Error</code> event is fired in case of exceptional conditions during the communication.  The ErrorCode parameter indicates the error code and the description parameter contains a textual description of the error condition.
    /// </remarks>
    [Description("Information about errors during data delivery.")]
    public event OnErrorHandler OnError;
    public delegate void OnErrorHandler(object sender, DropboxErrorEventArgs e);

    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireError(int errorCode, string description) {
      if (OnError != null) {
        DropboxErrorEventArgs e = new DropboxErrorEventArgs();
        e.Charset = obj.GetCharset();
        e._ErrorCode = errorCode;
        e._Description = description;
        try {
          OnError(this, e);
        }
        catch (Exception ex) {
          // FireError does not call ReportEventError, so a failing OnError handler is never
          // reported back to OnError. That would only recurse into the same handler. The engine is
          // still told through RaiseEventError.
          App.Crypto.EngineException error = new App.Crypto.EngineException(ex, -1, "An unhandled error occurred in the Error event handler: " + ex.Message);
          obj.RaiseEventError(error);
        }
      }
    }

		/// <summary>
    /// Fires after each fragment of a resumable upload is completed.
    /// </summary>
    /// <remarks>
    /// This event fires after each fragment of a fragmented upload is completed. It contains the sequence number of the fragment that was just completed and the total amount of fragments. You may use the information included in this event to increment a progress bar or other UI element.
    /// </remarks>
    [Description("Fires after each fragment of a resumable upload is completed.")]
    public event OnFragmentCompleteHandler OnFragmentComplete;
    public delegate void OnFragmentCompleteHandler(object sender, DropboxFragmentCompleteEventArgs e);

    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireFragmentComplete(int fragmentNumber, int fragmentCount, bool[] interrupt) {
      if (OnFragmentComplete != null) {
        DropboxFragmentCompleteEventArgs e = new DropboxFragmentCompleteEventArgs();
        e.Charset = obj.GetCharset();
        e._FragmentNumber = fragmentNumber;
        e._FragmentCount = fragmentCount;
        e._Interrupt = interrupt[0];
        try {
          OnFragmentComplete(this, e);
        }
        catch (Exception ex) {
          App.Crypto.EngineException error = new App.Crypto.EngineException(ex, -1, "An unhandled error occurred in the FragmentComplete event handler: " + ex.Message);
          ReportEventError(error);
          obj.RaiseEventError(error);
        }
        // The handler's Interrupt value is copied back even when the handler threw, so any value
        // it set before failing still takes effect.
        interrupt[0] = e._Interrupt;
      }
    }

		/// <summary>
    /// Fired every time a header line comes in.
    /// </summary>
    /// <remarks>
    /// Field and Value contain field names and values exactly as received from the server.
    /// </remarks>
    [Description("Fired every time a header line comes in.")]
    public event OnHeaderHandler OnHeader;
    public delegate void OnHeaderHandler(object sender, DropboxHeaderEventArgs e);

    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireHeader(string field, string value) {
      if (OnHeader != null) {
        DropboxHeaderEventArgs e = new DropboxHeaderEventArgs();
        e.Charset = obj.GetCharset();
        e._Field = field;
        e._Value = value;
        try {
          OnHeader(this, e);
        }
        catch (Exception ex) {
          App.Crypto.EngineException error = new App.Crypto.EngineException(ex, -1, "An unhandled error occurred in the Header event handler: " + ex.Message);
          ReportEventError(error);
          obj.RaiseEventError(error);
        }
      }
    }

		/// <summary>
    /// Fires once for each log message.
    /// </summary>
    /// <remarks>
    /// This event fires once for each log message generated by the control. The verbosity level of the messages is determined by the <code>LogLevel</code> property.
    /// </remarks>
    [Description("Fires once for each log message.")]
    public event OnLogHandler OnLog;
    public delegate void OnLogHandler(object sender, DropboxLogEventArgs e);

    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireLog(int logLevel, string message, string logType) {
      if (OnLog != null) {
        DropboxLogEventArgs e = new DropboxLogEventArgs();
        e.Charset = obj.GetCharset();
        e._LogLevel = logLevel;
        e._Message = message;
        e._LogType = logType;
        try {
          OnLog(this, e);
        }
        catch (Exception ex) {
          App.Crypto.EngineException error = new App.Crypto.EngineException(ex, -1, "An unhandled error occurred in the Log event handler: " + ex.Message);
          ReportEventError(error);
          obj.RaiseEventError(error);
        }
      }
    }

		/// <summary>
    /// Fires during an upload or download to indicate transfer progress.
    /// </summary>
    /// <remarks>
    /// This event is fired during an upload or download process to indicate the progress of the data transfer.  BytesTransferred indicates how many bytes were transferred since the beginning of the operation. TotalBytes indicates the total number of bytes that must be received or delivered.  This parameter may be zero if the total number of bytes is unknown.
    /// 
    /// See the Direction parameter for more information about the direction of the transfer.
    /// </remarks>
    [Description("Fires during an upload or download to indicate transfer progress.")]
    public event OnProgressHandler OnProgress;
    public delegate void OnProgressHandler(object sender, DropboxProgressEventArgs e);

    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireProgress(int direction, long bytesTransferred, long totalBytes, int percentDone) {
      if (OnProgress != null) {
        DropboxProgressEventArgs e = new DropboxProgressEventArgs();
        e.Charset = obj.GetCharset();
        e._Direction = direction;
        e._BytesTransferred = bytesTransferred;
        e._TotalBytes = totalBytes;
        e._PercentDone = percentDone;
        try {
          OnProgress(this, e);
        }
        catch (Exception ex) {
          App.Crypto.EngineException error = new App.Crypto.EngineException(ex, -1, "An unhandled error occurred in the Progress event handler: " + ex.Message);
          ReportEventError(error);
          obj.RaiseEventError(error);
        }
      }
    }

		/// <summary>
    /// Fires once for each resource returned when listing resources, changes, or revisions.
    /// </summary>
    /// <remarks>
    /// <para>This event is fired once for each record returned within the file and folder hierarchy.</para>
    /// <para>&nbsp;</para>
    /// <para>Use the parameters of this event to determine the status (e.g. folder, file, rev. number, etc.) of the individual item.</para>
    /// </remarks>
    [Description("Fires once for each resource returned when listing resources, changes, or revisions.")]
    public event OnResourceListHandler OnResourceList;
    public delegate void OnResourceListHandler(object sender, DropboxResourceListEventArgs e);

    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireResourceList(string id, string name, string path, int resourceType, string modifiedTime, long size, int accessType, string revision, string hash, bool deleted) {
      if (OnResourceList != null) {
        DropboxResourceListEventArgs e = new DropboxResourceListEventArgs();
        e.Charset = obj.GetCharset();
        e._Id = id;
        e._Name = name;
        e._Path = path;
        e._ResourceType = resourceType;
        e._ModifiedTime = modifiedTime;
        e._Size = size;
        e._AccessType = accessType;
        e._Revision = revision;
        e._Hash = hash;
        e._Deleted = deleted;
        try {
          OnResourceList(this, e);
        }
        catch (Exception ex) {
          App.Crypto.EngineException error = new App.Crypto.EngineException(ex, -1, "An unhandled error occurred in the ResourceList event handler: " + ex.Message);
          ReportEventError(error);
          obj.RaiseEventError(error);
        }
      }
    }

		/// <summary>
    /// Fires once for each shared link returned when listing shared links.
    /// </summary>
    /// <remarks>
    /// This event is fired once for each shared link returned when listing shared links.
    /// </remarks>
    [Description("Fires once for each shared link returned when listing shared links.")]
    public event OnSharedLinkListHandler OnSharedLinkList;
    public delegate void OnSharedLinkListHandler(object sender, DropboxSharedLinkListEventArgs e);

    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireSharedLinkList(string URL, string name, string id, string path, int resourceType, int visibility, string expires) {
      if (OnSharedLinkList != null) {
        DropboxSharedLinkListEventArgs e = new DropboxSharedLinkListEventArgs();
        e.Charset = obj.GetCharset();
        e._URL = URL;
        e._Name = name;
        e._Id = id;
        e._Path = path;
        e._ResourceType = resourceType;
        e._Visibility = visibility;
        e._Expires = expires;
        try {
          OnSharedLinkList(this, e);
        }
        catch (Exception ex) {
          App.Crypto.EngineException error = new App.Crypto.EngineException(ex, -1, "An unhandled error occurred in the SharedLinkList event handler: " + ex.Message);
          ReportEventError(error);
          obj.RaiseEventError(error);
        }
      }
    }

		/// <summary>
    /// Fired after the server presents its certificate to the client.
    /// </summary>
    /// <remarks>
    /// Event Name: OnSSLServerAuthentication
    /// <para>&nbsp;</para>
    /// <para>This event is fired by the <code>Dropbox</code> after the server has presented its credentials during the SSL handshake.</para>
    /// <para>&nbsp;</para>
    /// <para>During this event, <code>CertEncoded</code> contains the Base64-encoded version of the entire certificate contents, and <code>CertSubject</code> and the other parameters contain information about the server certificate. The <code>CertSubject</code> will contain a comma-delimited list of information about the subject of the certificate.</para>
    /// <para>&nbsp;</para>
    /// <para>To accept the certificate, set <code>Accept</code> to <i>True</i>.  To reject the certificate, set Accept to <i>False</i>.  The component will either continue the connection or return an error appropriately.</para>
    /// </remarks>
    [Description("Fired after the server presents its certificate to the client.")]
    public event OnSSLServerAuthenticationHandler OnSSLServerAuthentication;
    public delegate void OnSSLServerAuthenticationHandler(object sender, DropboxSSLServerAuthenticationEventArgs e);

    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireSSLServerAuthentication(byte[] certEncoded, string certSubject, string certIssuer, string status, bool[] accept) {
      if (OnSSLServerAuthentication != null) {
        DropboxSSLServerAuthenticationEventArgs e = new DropboxSSLServerAuthenticationEventArgs();
        e.Charset = obj.GetCharset();
        e._CertEncodedB = certEncoded;
        e._CertSubject = certSubject;
        e._CertIssuer = certIssuer;
        e._Status = status;
        // Accept is passed in and out through index 0 of the array. The engine sees the handler's
        // final decision, and when no handler is attached the array is left untouched, so the
        // engine's own verdict stands.
        e._Accept = accept[0];
        try {
          OnSSLServerAuthentication(this, e);
        }
        catch (Exception ex) {
          App.Crypto.EngineException error = new App.Crypto.EngineException(ex, -1, "An unhandled error occurred in the SSLServerAuthentication event handler: " + ex.Message);
          ReportEventError(error);
          obj.RaiseEventError(error);
        }
        // This runs after the catch, so a handler that set Accept and then threw still has its
        // decision applied.
        accept[0] = e._Accept;
      }
    }

		/// <summary>
    /// Shows the progress of the secure connection.
    /// </summary>
    /// <remarks>
    /// The <code>SSLStatus</code> event is fired for informational purposes to show the progress of the secure connection.
    /// </remarks>
    [Description("Shows the progress of the secure connection.")]
    public event OnSSLStatusHandler OnSSLStatus;
    public delegate void OnSSLStatusHandler(object sender, DropboxSSLStatusEventArgs e);

    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireSSLStatus(string message) {
      if (OnSSLStatus != null) {
        DropboxSSLStatusEventArgs e = new DropboxSSLStatusEventArgs();
        e.Charset = obj.GetCharset();
        e._Message = message;
        try {
          OnSSLStatus(this, e);
        }
        catch (Exception ex) {
          App.Crypto.EngineException error = new App.Crypto.EngineException(ex, -1, "An unhandled error occurred in the SSLStatus event handler: " + ex.Message);
          ReportEventError(error);
          obj.RaiseEventError(error);
        }
      }
    }

		/// <summary>
    /// Fired when a document starts transferring (after the headers).
    /// </summary>
    /// <remarks>
    /// This event is fired when a document starts transferring, after the headers and before the document itself.
    /// </remarks>
    [Description("Fired when a document starts transferring (after the headers).")]
    public event OnStartTransferHandler OnStartTransfer;
    public delegate void OnStartTransferHandler(object sender, DropboxStartTransferEventArgs e);

    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireStartTransfer(int direction) {
      if (OnStartTransfer != null) {
        DropboxStartTransferEventArgs e = new DropboxStartTransferEventArgs();
        e.Charset = obj.GetCharset();
        e._Direction = direction;
        try {
          OnStartTransfer(this, e);
        }
        catch (Exception ex) {
          App.Crypto.EngineException error = new App.Crypto.EngineException(ex, -1, "An unhandled error occurred in the StartTransfer event handler: " + ex.Message);
          ReportEventError(error);
          obj.RaiseEventError(error);
        }
      }
    }

		/// <summary>
    /// Fired while a document transfers (delivers document).
    /// </summary>
    /// <remarks>
    /// Event Name: OnTransfer
    /// <para>&nbsp;</para>
    /// <para>This event is fired during the transfer of the document (i.e., whenever a block of bytes is transferred).</para>
    /// </remarks>
    [Description("Fired while a document transfers (delivers document).")]
    public event OnTransferHandler OnTransfer;
    public delegate void OnTransferHandler(object sender, DropboxTransferEventArgs e);

    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireTransfer(int direction, long bytesTransferred, int percentDone, byte[] text) {
      if (OnTransfer != null) {
        DropboxTransferEventArgs e = new DropboxTransferEventArgs();
        e.Charset = obj.GetCharset();
        e._Direction = direction;
        e._BytesTransferred = bytesTransferred;
        e._PercentDone = percentDone;
        e._TextB = text;
        try {
          OnTransfer(this, e);
        }
        catch (Exception ex) {
          App.Crypto.EngineException error = new App.Crypto.EngineException(ex, -1, "An unhandled error occurred in the Transfer event handler: " + ex.Message);
          ReportEventError(error);
          obj.RaiseEventError(error);
        }
      }
    }

    /// <summary>
    /// Passes an exception thrown by a user event handler on to OnError. Unlike FireError, this
    /// method has no try/catch, so an exception thrown by the OnError handler itself leaves this
    /// method. That means the RaiseEventError call after it in each Fire method is skipped.
    /// </summary>
    private void ReportEventError(App.Crypto.EngineException ce) {
      if (OnError != null) {
        DropboxErrorEventArgs e = new DropboxErrorEventArgs();
        e._ErrorCode = ce.GetCode();
        e._Description = ce.GetDescription();
        OnError(this, e);
      }
    }

    #region ZenleRix Internal Implementation

    // Managing license
    private string rtk;
    private bool rtk_pass;
    /// <summary>
    /// Runs the license check for this component. When the check fails, the message goes to
    /// ShowTrialDialog and rtk_pass is still set, so the check is not repeated on later calls. A
    /// LicenseException never leaves this method. Any other exception from CheckLicense does leave
    /// it, and then the caller's rtk_pass assignment never runs.
    /// </summary>
    private void DoLicenseCheck() {

      try {
        App.Crypto.LicenseManager.CheckLicense(22, typeof(Dropbox), this.rtk);
      }
      catch (App.Crypto.LicenseException dlx) {
        string caption = "ZenleRix 2020 (Dropbox)";
        string message = dlx.Message;
        ShowTrialDialog(message, caption);
        rtk_pass = true;
      }

    }
    void ShowTrialDialog(string error, string title)
    {
    }
    [DefaultValue("")]
    [Description("Runtime license key (derived automatically from the development license).")]
    [Category("Dropbox")]
    public string RuntimeLicense {
      get { 
        // A non-empty stored key is returned without asking the license manager. Only an empty or
        // null key triggers a lookup, and its result is cached in rtk.
        if (rtk != null && rtk.Length > 0) {
          return rtk;
        }
        // Any failure of the lookup is swallowed, so this getter never throws. If rtk is still
        // null afterwards, the getter returns an empty string.
        try {
          int warn = 0;
          rtk = App.Crypto.LicenseManager.GetRuntimeLicense(22, typeof(Dropbox), ref warn);
        }
        catch (Exception) {
        }
        if (rtk != null) {
          return rtk; 
        }
        return "";
      }
      set { 
        if (value != null && value.Length > 0) { 
          rtk = value; 
        } 
        // "-" is the only way to clear a stored key. An empty or null value leaves the current key
        // unchanged. Because "-" is not empty, the line above first stores it, and this line then
        // replaces it with null.
        if (value == "-") {
          rtk = null;
        }
      }
    }

    [Description("Information about the component. Click to visit the product web page.")]
    [DefaultValue("ZenleRix 2020 - www.vendor.example")]
    public string About {
      get {
        return "ZenleRix 2020 [Build 8223]";
      }
      set {
      }
    }


    private static bool IsAndroid = false;
    private static Assembly UIAssembly;

    // Component registration
    static Dropbox() {
    }

    private App.Crypto.DropboxClient obj;
    private object syncObj;
    object uiContext;
    /// <summary>
    /// The default constructor passes an empty key, so no license check runs until the first method
    /// call.
    /// </summary>
    public Dropbox() : this("") {
    }
    /// <summary>
    /// The context object is stored after the main constructor has finished setting up the engine.
    /// </summary>
    public Dropbox(object context) : this("") {
      uiContext = context;
    }

      private string asyncMethodName = "";
      public Dropbox(string rtk) {
      // The engine is created first and then given its defaults, which match the DefaultValue
      // attributes on Authorization, EncryptionAlgorithm, LocalFile, Overwrite and Timeout. If
      // those attributes change, these calls must change with them, or the designer will treat
      // live values as defaults.
      try {
        // syncObj is created here and handed to the engine. SyncRoot then reads and replaces the
        // lock object through the engine, never through this field.
        this.syncObj = new object();
        this.obj = new App.Crypto.DropboxClient(this, this.syncObj);
        this.obj.SetAuthorization("");
        this.obj.SetEncryptionAlgorithm(((int) (nsoftware.ZenleRix.DropboxEncryptionAlgorithms.eaAES)));
        this.obj.SetLocalFilePath("");
        this.obj.SetOverwrite(false);
        this.obj.SetTimeout(60);
      }
      catch (App.Crypto.EngineException e) {
      }
      // The license check runs at construction only when a non-empty key is given. With the
      // default constructors, rtk_pass stays false, so the first method call runs the check
      // instead.
      if (rtk != null && rtk.Length > 0) {
        this.rtk = rtk;
        DoLicenseCheck();
        this.rtk_pass = true;
      }

    }

    // Manage lifetime
    void MyDispose() {
      this.obj.Dispose();
    }
    /// <summary>
    /// The engine is disposed first. base.Dispose runs even if that fails, so the component is
    /// always removed from its container.
    /// </summary>
    protected override void Dispose(bool disposing) {
      try {
        MyDispose();
      }
      finally {
        base.Dispose(disposing);
      }
    }

  #endregion

  }

}
