using System;
using System.Linq;
using System.Security.Cryptography;
using Bradeto.Common.Extensions;

namespace Bradeto.Common
{
    public partial class SrxCountryCode
    {
        #region Interface overrides and fluent assignemnts
        /// <summary>
        /// Display text, value and id come from Name and Code, so an entry with both empty, as from
        /// None, shows and keys as blank.
        /// </summary>
        public virtual string UX_KeyDisplayText { get { return Name; } }
        public virtual string UX_KeyValue { get { return Code; } }
        public virtual string UX_KeyIdStr { get { return Code; } }

        public string Code { get; set; }
        public string Name { get; set; }
        #endregion Interface overrides and fluent assignments

        #region Static accessors
        /// <summary>
        /// First throws if no entry in CountryCodes has the code "US", so that entry must stay in
        /// the list. The list entry itself is returned, not a copy.
        /// </summary>
        public static SrxCountryCode UnitedStates
        {
            get { return CountryCodes.First(x => x.Code.NxIsEqual("US")); } 
        }
        /// <summary>
        /// Each read builds a new instance, so changing one result does not affect later reads.
        /// </summary>
        public static SrxCountryCode None
        {
            get { return new SrxCountryCode() { Name="", Code = "" }; }
        }
        #endregion Static accessors

        #region Static Implementation overrides
        /// <summary>
        /// A code or name that no entry matches gives None, not UnitedStates. UnitedStates is
        /// returned only if the search inside the try throws.
        /// </summary>
        public static SrxCountryCode Get(string sCodeOrName)
        {
            SrxCountryCode cc = UnitedStates;
            try
            {
                // IsValid runs the same name-or-code search first, so the list is scanned twice
                // per call.
                cc = IsValid(sCodeOrName) ? CountryCodes.FirstOrDefault(cc => cc.Name.NxIsEqual(sCodeOrName) || cc.Code.NxIsEqual(sCodeOrName), UnitedStates) : None;
            }
            catch (Exception jEx) { Console.WriteLine(jEx.Message); }

            return cc;
        }

        /// <summary>
        /// True when any entry's Name or Code matches. If the search throws, cc keeps its
        /// UnitedStates start value and the result is still true.
        /// </summary>
        public static bool IsValid(string sCodeOrName)
        {
            SrxCountryCode cc = UnitedStates;
            try
            {
                cc = CountryCodes.Where(cc => cc.Name.NxIsEqual(sCodeOrName) || cc.Code.NxIsEqual(sCodeOrName)).FirstOrDefault();
            }
            catch (Exception jEx) { Console.WriteLine(jEx.Message); }

            return (null != cc)? true :false;
        }
        #endregion  Static Implementation overrides 


        #region Local Instance Implementation Overrides

        /// <summary>
        /// This copies Code and Name onto this instance, so it never becomes the shared list entry.
        /// An unknown input leaves both fields empty.
        /// </summary>
        public SrxCountryCode SetAndGet(string sCodeOrName)
        {
            var cc = Get(sCodeOrName);
            Code = cc.Code;
            Name = cc.Name;

            return this;
        }
        #endregion Local Instance Implementation Overrides

        #region Ctor

        public SrxCountryCode() { }
        public SrxCountryCode(string sCode) { SetAndGet(sCode); }
        #endregion Ctor
    }
}
