using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;

namespace Bradeto.Common.LicenseManagement
{
    /// <summary>
    /// Extra per-product text. It is not referenced by the catalog or by GarratroProductPoco.
    /// </summary>
    public class GarratroProductPocoMeta
    {
        public string ShoppingCartText1 { get; set; }
    }

    /// <summary>
    /// One catalog entry: a product's identity, its license editions and its add-on modules, plus a
    /// registration code prefix derived from the id.
    /// </summary>
    public class GarratroProductPoco
    {
        private List<KeyValuePair<string, string>> _kvpLicenseOptions;

        public int Id { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
        public string ShortName { get; set; }
        public string RegCodePrefix { get; set; }
        public List<GarratroLicensePoco> LicenseOptions { get; set; }
        public List<GarratroModulePoco> ModuleOptions { get; set; }
        /// <summary>
        /// Built lazily on first read and cached after that, so replacing or changing
        /// LicenseOptions afterwards leaves this list stale. Keys are edition ids as strings, e.g.
        /// Key "10" with Value "10 Seat License". Duplicate ids are kept, because a list of pairs
        /// has no uniqueness check.
        /// </summary>
        public List<KeyValuePair<string, string>> LicenseOptionsKVP { get => _kvpLicenseOptions ?? (_kvpLicenseOptions = LicenseOptions.Select(x => new KeyValuePair<string, string>($"{x.Id}", x.Desc)).ToList()); }

        /// <summary>
        /// A null licOpts or modOpts becomes an empty list, so LicenseOptions and ModuleOptions are
        /// never null straight after construction. A null prod throws NullReferenceException on the
        /// first field access.
        /// </summary>
        public GarratroProductPoco(Products.ProdBase prod,
                              List<GarratroLicensePoco> licOpts = null,
                              List<GarratroModulePoco> modOpts = null)
        {
            Id = prod.Id;
            Code = prod.Code;
            Name = prod.Name;
            ShortName = prod.ShortName;
            // LicenseOptions must be non-null before LicenseOptionsKVP is first read, because that
            // getter calls Select on it.
            LicenseOptions = licOpts ?? new List<GarratroLicensePoco>();
            ModuleOptions = modOpts ?? new List<GarratroModulePoco>();
            //prepend a number to the product id to make it a more unique theme when validating the license engine key.
            //this really only is for validation and is not neccesary for gerenting so no need to chekc for nunmber exceeding two digites
            RegCodePrefix = $"5{Id}-";
        }

    }
}
