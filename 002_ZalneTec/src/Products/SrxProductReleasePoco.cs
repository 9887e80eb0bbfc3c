/*
 * Holds one product release: its version parts, language and release date. The constructor applies
 * Defaults, which also runs the base class's Defaults.
 */
using Newtonsoft.Json;

namespace ZalneTec.Products
{
    public class SrxProductReleasePoco : GarratroProductReleasePocoData
    {
        /// <summary>
        /// Joins the parts with dots, so 1900, 0 and 3500 give "1900.0.3500".
        /// </summary>
        public string VerString => $"{VerMaj}.{VerMin}.{VerBuild}";
        public int VerMaj { get; set; }
        public int VerMin { get; set; }
        public int VerBuild { get; set; }
        public string? LangCode { get; set; }
        public DateTime ReleaseDate { get; set; }
        public bool IsBeta { get; set; }

        public SrxProductReleasePoco()
        {
            Defaults();
        }

        public void Defaults()
        {
            VerMaj = 0;
            VerMin = 0;
            VerBuild = 0;
            LangCode = "en";
            // Set to the current UTC time each time Defaults runs.
            ReleaseDate = DateTime.UtcNow;
            IsBeta = false;

            base.Defaults();
        }
    }
}
