/*
 * Data holders for product details, release links and a release request. The constructors of the
 * product info and release link classes call Defaults, so new instances start with empty strings
 * rather than null.
 */
using System;
using System.Text.Json;

using ZalneTec.LicenseManagement;

namespace ZalneTec.Products
{
    public class GarratroProductInfoPoco
    {
        public int ProductId { get; set; }
        public string ProductNameLong { get; set; }
        public string ProductNameShort { get; set; }
        public string ProductDisplayName { get; set; }

        /// <summary>
        /// Defaults, which the constructor calls, replaces this initialiser's object, so
        /// construction creates two release objects and keeps the second.
        /// </summary>
        public SrxProductReleasePoco CurrentRelease { get; set; } = new SrxProductReleasePoco();

        public GarratroProductInfoPoco() {
            Defaults();
        }

        /// <summary>
        /// Returns this so a reset can be chained after construction, and it discards any existing
        /// CurrentRelease by putting a new one in its place.
        /// </summary>
        public GarratroProductInfoPoco Defaults() {
            ProductId = 0;
            ProductNameLong = String.Empty;
            ProductNameShort = String.Empty;
            ProductDisplayName = String.Empty;
            CurrentRelease = new SrxProductReleasePoco();
            CurrentRelease.Defaults();
            return this;
        }
    }

    public class GarratroProductReleasePocoData
    {
        /// <summary>
        /// These properties are declared nullable, yet Defaults sets each to String.Empty, so they
        /// are null only if a caller assigns null later.
        /// </summary>
        public string? RelNotesUrl { get; set; }
        public string? VerHistUrl { get; set; }
        public string? InfoUrl { get; set; }
        public string? SupportUrl { get; set; }
        public string? PurchaseUrl { get; set; }
        public string? UpgradeUrl { get; set; }
        public string? Check4UpdateUrl { get; set; }
        public string? HelpUrl { get; set; }
        public string? Win32Url { get; set; }
        public string? Win64Url { get; set; }
        public string? MacOsUrl { get; set; }
        public string? LinuxUrl { get; set; }
        public string? OtherUrl { get; set; }

        public GarratroProductReleasePocoData() {
            Defaults();
        }

        public void Defaults()
        {
            RelNotesUrl = String.Empty;
            VerHistUrl = String.Empty;
            InfoUrl = String.Empty;
            SupportUrl = String.Empty;
            PurchaseUrl = String.Empty;
            UpgradeUrl = String.Empty;
            Check4UpdateUrl = String.Empty;
            HelpUrl = String.Empty;
            Win32Url = String.Empty;
            Win64Url = String.Empty;
            MacOsUrl = String.Empty;
            LinuxUrl = String.Empty;
            OtherUrl = String.Empty;
        }
    }

    public class GarratroProductReleasePostData
    {
        public string RegCode { get; set; } = String.Empty;
        /// <summary>
        /// A new instance has beta releases included unless the caller sets this to false.
        /// </summary>
        public bool IncludeBeta { get; set; } = true;
        public GarratroProductReleasePostData() {
        }
    }
}
