/*
 * Gives the WinFsp-based file system a concrete class that takes a logger and cache manager and
 * adds nothing else.
 */
using Bradeto.Common;
using WelvoNor;
using WelvoNor.CacheSystem;
using System.Security.AccessControl;
using System.Text.Json;
using System.Timers;
using System.Web;
using VolumeInfo = Fsp.Interop.VolumeInfo;

namespace Fsp
{
  public class FileSystemHelper : FileSystemWinfsp
  {
    public FileSystemHelper(Logger logger, CacheManager theCacheManager) : base(logger, theCacheManager) { }
  }
}
