#pragma warning disable CA1416 // Compatibility warnings (windows only)

using System;
using System.Diagnostics;

namespace Bradeto.Common
{
  /// <summary>
  /// Utility for retrieving GARRATRO application/assembly version information.
  /// </summary>
  public class GarratroVersionInfo
  {
    public static FileVersionInfo GetFileVersionInfo() =>
      new GarratroVersionInfo().fileVersionInfo;

    private FileVersionInfo _fvi;
    protected FileVersionInfo? fileVersionInfo
    {
      get
      {
        if (this._fvi != null)
          return this._fvi;
        // Element 0 of the command-line arguments is the program's file name.
        return this._fvi = FileVersionInfo.GetVersionInfo(Environment.GetCommandLineArgs()?[0]);
      }
    }
    public string LegalCopyright => fileVersionInfo.LegalCopyright;
  }
}

#pragma warning restore CA1416
