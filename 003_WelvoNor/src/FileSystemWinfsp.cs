/*
 * Mounts a file system through the WinFsp host, backed by a Wdfs instance built over the cache
 * manager, and writes a matching WinFsp service entry to the registry; unmounting undoes both.
 * Init builds the UNC prefix from the site and user parameters, sets the info timeouts and mounts
 * on a drive letter or on none. It then stores the host and writes the registry entry keyed by the
 * server name. UnMount acts only when Init has stored a host: it unmounts, clears the host and
 * deletes the entry recorded in _winfspServiceName. Registry failures are swallowed, so they never
 * stop a mount or an unmount.
 */
using System;
using System.Data;
using System.IO;
using System.Collections.Concurrent;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Security.Principal;
using Microsoft.Win32.SafeHandles;
using System.Runtime.ConstrainedExecution;
using System.Threading;
using Fsp;
using VolumeInfo = Fsp.Interop.VolumeInfo;
using FileInfo = Fsp.Interop.FileInfo;
using Microsoft.Win32;
using WelvoNor;

namespace WelvoNor
{
   public class FileSystemWinfsp : FileSystem
   {
      /// <summary>
      /// Set by Init only after a successful mount; null means nothing is mounted, and UnMount
      /// checks it before doing anything.
      /// </summary>
      Fsp.FileSystemHost _Host;

      /// <summary>
      /// Server name whose service entry was written, kept so UnMount can delete that same registry
      /// key.
      /// </summary>
      private string? _winfspServiceName;

      public FileSystemWinfsp( Logger logger, WelvoNor.CacheSystem.CacheManager theCacheManager) : base (logger, theCacheManager)
      {
      }

      /// <summary>
      /// Writes the service values under a key named after the server; any exception is swallowed,
      /// so the mount still succeeds when the registry write is denied.
      /// </summary>
      private void CreateWinfspService( string uncServerName )
      {
         try
         {
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
               // Recorded before the writes, so UnMount still tries the deletion if a write below
               // throws partway through.
               _winfspServiceName = uncServerName;

               string serviceMapKey = "HKEY_LOCAL_MACHINE\\SOFTWARE\\WOW6432Node\\WinFsp\\Services\\" + uncServerName;
               Registry.SetValue(serviceMapKey, "CommandLine", "--noop", RegistryValueKind.String);
               Registry.SetValue(serviceMapKey, "JobControl", 1, RegistryValueKind.DWord);
               Registry.SetValue(serviceMapKey, "Security", "D:P(A;;RPWPLC;;;WD)", RegistryValueKind.String);

               // The Executable value is written only when the install location value exists and
               // is a string.
               string? executablePath = Registry.GetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\IxveNex\\WebDrive", "InstallLocation", null) as string;
               if (executablePath != null)
               {
                  executablePath = System.IO.Path.Combine(executablePath, System.IO.Path.Combine("bin", "WebDriveCLI.exe"));
                  Registry.SetValue(serviceMapKey, "Executable", executablePath, RegistryValueKind.String);
               }
            }
         }
         catch (Exception)
         {
         }
      }

      /// <summary>
      /// Passing false to DeleteSubKeyTree means a missing key is not an error; other exceptions
      /// are swallowed here.
      /// </summary>
      private void DeleteWinfspService(string uncServerName)
      {
         try
         {
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
               string serviceMapKey = "SOFTWARE\\WOW6432Node\\WinFsp\\Services\\" + uncServerName;
               Microsoft.Win32.Registry.LocalMachine.DeleteSubKeyTree(serviceMapKey, false);
            }
         }
         catch (Exception)
         {
         }
      }

      /// <summary>
      /// Returns true on success and throws IOException when the mount fails.
      /// </summary>
      public override bool Init()
      {
         string DriveLetter = cacheManager.SiteParams.DriveLetterUsed;
         uint Flags = 0;

         string ServerName = Utility.GetUNCServerName(cacheManager.SiteParams, cacheManager.UserParams);
         string Share = cacheManager.SiteParams.GetShareName();
         if (cacheManager.SiteParams.AllowUsersToMapDrive)
         {
            // If the user can only map the device, then we'll just use the computer name because we don't have an authenticated username to work with.
            ServerName = Environment.MachineName;
         }
         string UNCPath = "\\" + ServerName + "\\" + Share;

         FileSystemHost Host = null;

         // Wdfs receives this instance and the log along with the cache manager.
         Host = new FileSystemHost(new Wdfs(cacheManager, this, Log));
         Host.Prefix = UNCPath;

         //Timeout of 1 minute
         uint timeout = 60000;
         Host.FileInfoTimeout = timeout;
         Host.VolumeInfoTimeout = timeout;
         Host.FileInfoTimeout = timeout;
         Host.DirInfoTimeout = timeout;
         Host.SecurityTimeout = timeout;
         Host.StreamInfoTimeout = timeout;
         Host.EaTimeout = timeout;
         
         Host.FileSystemName = "WebDrive";

         Log.Info("Mounting " + DriveLetter);

         // With a null mount point no drive letter is assigned, so the volume is reached only
         // through the UNC prefix.
         if (cacheManager.SiteParams.DevicelessConnection)
         {
            DriveLetter = null;
         }
		
         // Mount returns an NTSTATUS, and a negative value means failure.
         int result = Host.Mount(DriveLetter, null, true, Flags);
         if (0 > result)
         {
            throw new System.IO.IOException("cannot mount file system");
         }

         DriveLetter = Host.MountPoint();

         _Host = Host;
         // The registry entry is created only after a successful mount, so a failed mount leaves
         // none behind.
         CreateWinfspService(ServerName);

         return true;
      }

      /// <summary>
      /// DriveLetter is only logged; the stored host decides what is unmounted, and calls after the
      /// first do nothing.
      /// </summary>
      public override bool UnMount( string DriveLetter )
      {
         Log.Info("Unmounting: " + DriveLetter);

         if (_Host != null)
         {
            _Host.Unmount();
            _Host = null;
            if (_winfspServiceName != null)
            {
               DeleteWinfspService(_winfspServiceName);
               _winfspServiceName = null;
            }
         }
         return true;
      }
   }
}
