/*
 * Describes a product and its current release, and reads product details from application
 * configuration. A release derives its four version parts from the fileVersionInfo member it
 * inherits; the patch number comes from the build part and the build number from the private part.
 * GarratroProductInfo exposes the current release's version string as Version. GetProductInfo
 * binds the ProductInfo configuration section. CheckForUpdate wraps a list of releases in an
 * SrxResult carrying an error code.
 */
using System;
using System.Collections.Generic;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Configuration.Json;
using System.Net.Mime;


namespace Bradeto.Common.LicenseManagement
{
    public class GarratroProductReleasePoco : GarratroVersionInfo
    {
        [Newtonsoft.Json.JsonIgnore]
        public string VerString => $"{VerMaj}.{VerMin}.{VerPatch}.{VerBuild}";

        /// <summary>The major version.</summary>
        public int VerMaj => fileVersionInfo.FileMajorPart;
        /// <summary>The minor version.</summary>
        public int VerMin => fileVersionInfo.FileMinorPart;
        /// <summary>The patch version number.</summary>
        public int VerPatch => fileVersionInfo.FileBuildPart;
        /// <summary>The release's build number.</summary>
        public int VerBuild => fileVersionInfo.FilePrivatePart;

        public bool IsBeta { get; set; } = false;
        public string Win64Url { get; set; } = "";
        public string RelNotesUrl { get; set; } = "";
        /// <summary>
        /// Defaults to the UTC time at which the object is created, until a caller or the
        /// configuration binder sets it.
        /// </summary>
        public DateTime ReleaseDate { get; set; } = DateTime.UtcNow;     // when this version was released
        public bool IsFreeUpdate { get; set; } = true;

        public GarratroProductReleasePoco() { }
    }

    public class GarratroProductInfoPoco : GarratroVersionInfo
    {
        //  product information
        public int ProductId { get; set; } = 0;
        public string LongName { get; set; } = String.Empty;
        public string ShortName { get; set; } = String.Empty;
        public string DisplayName { get; set; } = String.Empty;

        //  Release information
        public GarratroProductReleasePoco CurrentRelease { get; set; } = new();
    }

    public class GarratroProductInfo: GarratroProductInfoPoco
    {
        /// <summary>
        /// Reads from CurrentRelease, which defaults to a fresh release object, so this getter does
        /// not hit a null release unless one is assigned.
        /// </summary>
        public string Version => CurrentRelease.VerString;

        public GarratroProductInfo() { }

        public static GarratroProductInfo GetProductInfo()
        {
            // The expression is null when Config is null or the section has nothing to bind; that
            // case falls through to a default instance, so callers never receive null.
            var info = GarratroAppSettings.Config?.GetSection("ProductInfo")?.Get<GarratroProductInfo>();
            if(info is not null)
                return info;
            return new GarratroProductInfo();
        }
    }

    public class GarratroProductRelease
    {

        List<GarratroProductReleasePoco> _pocoRowSet { get; set; }

        public GarratroProductRelease()        
        {
        }

        /// <summary>
        /// Retrieves the current release for a give product.
        /// </summary>
        /// <returns></returns>
        public SrxResult<List<GarratroProductReleasePoco>> CheckForUpdate(string regCode)
        {
            // The result starts with E_OTHER and changes only through SetLastError or SetErrors
            // below.
            var ret = new SrxResult<List<GarratroProductReleasePoco>>() { ErrorCode = GarratroError.E_OTHER };

            try
            {
                // Each call replaces the stored list, so a returned list is not shared with
                // results from earlier calls.
                _pocoRowSet = new List<GarratroProductReleasePoco>();

                _pocoRowSet.Add(new GarratroProductReleasePoco());

                ret.Result = this._pocoRowSet;
                ret.SetLastError(GarratroError.SUCCESS);
            }
            catch (Exception e)
            {
                // The exception is recorded with E_EXCEPTION; Result stays unset if the throw came
                // before its assignment.
                ret.SetErrors(GarratroError.E_EXCEPTION, e);
            }
            return ret;
        }
    }
}
