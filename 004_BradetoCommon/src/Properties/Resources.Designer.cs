namespace Bradeto.Common.Properties
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources
    {
        private static System.Resources.ResourceManager resourceMan;

        private static System.Globalization.CultureInfo resourceCulture;

        [System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources()
        {
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (object.ReferenceEquals(resourceMan, null))
                {
                    System.Resources.ResourceManager temp = new System.Resources.ResourceManager("Bradeto.Common.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static System.Globalization.CultureInfo Culture
        {
            get
            {
                return resourceCulture;
            }
            set
            {
                resourceCulture = value;
            }
        }

        internal static string _Error_E_400_BADREQUEST
        {
            get
            {
                return ResourceManager.GetString("_Error.E_400_BADREQUEST", resourceCulture);
            }
        }

        internal static string _Error_E_401_UNAUTHORIZED
        {
            get
            {
                return ResourceManager.GetString("_Error.E_401_UNAUTHORIZED", resourceCulture);
            }
        }

        internal static string _Error_E_404_NOTFOUND
        {
            get
            {
                return ResourceManager.GetString("_Error.E_404_NOTFOUND", resourceCulture);
            }
        }

        internal static string _Error_E_500_SYNTAXERROR
        {
            get
            {
                return ResourceManager.GetString("_Error.E_500_SYNTAXERROR", resourceCulture);
            }
        }

        internal static string _Error_E_502_NOTIMPL
        {
            get
            {
                return ResourceManager.GetString("_Error.E_502_NOTIMPL", resourceCulture);
            }
        }

        internal static string _Error_E_550_ACCESSDENIED
        {
            get
            {
                return ResourceManager.GetString("_Error.E_550_ACCESSDENIED", resourceCulture);
            }
        }

        internal static string _Error_E_550_NOSUCHFILE
        {
            get
            {
                return ResourceManager.GetString("_Error.E_550_NOSUCHFILE", resourceCulture);
            }
        }

        internal static string _Error_E_553_FILEEXISTS
        {
            get
            {
                return ResourceManager.GetString("_Error.E_553_FILEEXISTS", resourceCulture);
            }
        }

        internal static string _Error_E_ACCESS_DENIED
        {
            get
            {
                return ResourceManager.GetString("_Error.E_ACCESS_DENIED", resourceCulture);
            }
        }

        internal static string _Error_E_APPSETTINGS
        {
            get
            {
                return ResourceManager.GetString("_Error.E_APPSETTINGS", resourceCulture);
            }
        }

        internal static string _Error_E_BADPARAM
        {
            get
            {
                return ResourceManager.GetString("_Error.E_BADPARAM", resourceCulture);
            }
        }

        internal static string _Error_E_CANCEL
        {
            get
            {
                return ResourceManager.GetString("_Error.E_CANCEL", resourceCulture);
            }
        }

        internal static string _Error_E_DB_ACCOUNT
        {
            get
            {
                return ResourceManager.GetString("_Error.E_DB_ACCOUNT", resourceCulture);
            }
        }

        internal static string _Error_E_DB_ADD
        {
            get
            {
                return ResourceManager.GetString("_Error.E_DB_ADD", resourceCulture);
            }
        }

        internal static string _Error_E_DB_CONTACT
        {
            get
            {
                return ResourceManager.GetString("_Error.E_DB_CONTACT", resourceCulture);
            }
        }

        internal static string _Error_E_DB_DEL
        {
            get
            {
                return ResourceManager.GetString("_Error.E_DB_DEL", resourceCulture);
            }
        }

        internal static string _Error_E_DB_DUPREC
        {
            get
            {
                return ResourceManager.GetString("_Error.E_DB_DUPREC", resourceCulture);
            }
        }

        internal static string _Error_E_DB_GET
        {
            get
            {
                return ResourceManager.GetString("_Error.E_DB_GET", resourceCulture);
            }
        }

        internal static string _Error_E_DB_INT_SEARCHFIELDNOTMAPPED
        {
            get
            {
                return ResourceManager.GetString("_Error.E_DB_INT_SEARCHFIELDNOTMAPPED", resourceCulture);
            }
        }

        internal static string _Error_E_DB_TOOMANYRESULTS
        {
            get
            {
                return ResourceManager.GetString("_Error.E_DB_TOOMANYRESULTS", resourceCulture);
            }
        }

        internal static string _Error_E_DB_LINEITEM
        {
            get
            {
                return ResourceManager.GetString("_Error.E_DB_LINEITEM", resourceCulture);
            }
        }

        internal static string _Error_E_DB_LIST
        {
            get
            {
                return ResourceManager.GetString("_Error.E_DB_LIST", resourceCulture);
            }
        }

        internal static string _Error_E_DB_NOTFOUND
        {
            get
            {
                return ResourceManager.GetString("_Error.E_DB_NOTFOUND", resourceCulture);
            }
        }

        internal static string _Error_E_DB_NOTIMPL
        {
            get
            {
                return ResourceManager.GetString("_Error.E_DB_NOTIMPL", resourceCulture);
            }
        }

        internal static string _Error_E_DB_OTHER
        {
            get
            {
                return ResourceManager.GetString("_Error.E_DB_OTHER", resourceCulture);
            }
        }

        internal static string _Error_E_DB_PRODUCT
        {
            get
            {
                return ResourceManager.GetString("_Error.E_DB_PRODUCT", resourceCulture);
            }
        }

        internal static string _Error_E_DB_QUOTE
        {
            get
            {
                return ResourceManager.GetString("_Error.E_DB_QUOTE", resourceCulture);
            }
        }

        internal static string _Error_E_DB_READONLY
        {
            get
            {
                return ResourceManager.GetString("_Error.E_DB_READONLY", resourceCulture);
            }
        }

        internal static string _Error_E_DB_UPD
        {
            get
            {
                return ResourceManager.GetString("_Error.E_DB_UPD", resourceCulture);
            }
        }

        internal static string _Error_E_EXCEPTION
        {
            get
            {
                return ResourceManager.GetString("_Error.E_EXCEPTION", resourceCulture);
            }
        }

        internal static string _Error_E_EXCEPTION1
        {
            get
            {
                return ResourceManager.GetString("_Error.E_EXCEPTION1", resourceCulture);
            }
        }

        internal static string _Error_E_LICENSE_ACTIVATION_FAILED
        {
            get
            {
                return ResourceManager.GetString("_Error.E_LICENSE_ACTIVATION_FAILED", resourceCulture);
            }
        }

        internal static string _Error_E_LICENSE_BADRESPONSE
        {
            get
            {
                return ResourceManager.GetString("_Error.E_LICENSE_BADRESPONSE", resourceCulture);
            }
        }

        internal static string _Error_E_LICENSE_CRACKFRAUD
        {
            get
            {
                return ResourceManager.GetString("_Error.E_LICENSE_CRACKFRAUD", resourceCulture);
            }
        }

        internal static string _Error_E_LICENSE_ENDOFLIFE
        {
            get
            {
                return ResourceManager.GetString("_Error.E_LICENSE_ENDOFLIFE", resourceCulture);
            }
        }

        internal static string _Error_E_LICENSE_FEATURE_NOT_SUPPORTED
        {
            get
            {
                return ResourceManager.GetString("_Error.E_LICENSE_FEATURE_NOT_SUPPORTED", resourceCulture);
            }
        }

        internal static string _Error_E_LICENSE_REFUNDED
        {
            get
            {
                return ResourceManager.GetString("_Error.E_LICENSE_REFUNDED", resourceCulture);
            }
        }

        internal static string _Error_E_LICENSE_REGCODE_EXPIRED
        {
            get
            {
                return ResourceManager.GetString("_Error.E_LICENSE_REGCODE_EXPIRED", resourceCulture);
            }
        }

        internal static string _Error_E_LICENSE_REGCODE_INVALID
        {
            get
            {
                return ResourceManager.GetString("_Error.E_LICENSE_REGCODE_INVALID", resourceCulture);
            }
        }

        internal static string _Error_E_LICENSE_REGCODENOTFOUND
        {
            get
            {
                return ResourceManager.GetString("_Error.E_LICENSE_REGCODENOTFOUND", resourceCulture);
            }
        }

        internal static string _Error_E_LICENSE_SUSPENDED
        {
            get
            {
                return ResourceManager.GetString("_Error.E_LICENSE_SUSPENDED", resourceCulture);
            }
        }

        internal static string _Error_E_LICENSE_TOOMANYFORLICENSE
        {
            get
            {
                return ResourceManager.GetString("_Error.E_LICENSE_TOOMANYFORLICENSE", resourceCulture);
            }
        }

        internal static string _Error_E_NOTIMPL
        {
            get
            {
                return ResourceManager.GetString("_Error.E_NOTIMPL", resourceCulture);
            }
        }

        internal static string _Error_E_OTHER
        {
            get
            {
                return ResourceManager.GetString("_Error.E_OTHER", resourceCulture);
            }
        }

        internal static string _Error_E_TASKBUSY
        {
            get
            {
                return ResourceManager.GetString("_Error.E_TASKBUSY", resourceCulture);
            }
        }

        internal static string _Error_E_TIMEOUT
        {
            get
            {
                return ResourceManager.GetString("_Error.E_TIMEOUT", resourceCulture);
            }
        }

        internal static string _Error_SUCCESS
        {
            get
            {
                return ResourceManager.GetString("_Error.SUCCESS", resourceCulture);
            }
        }

        internal static string _Error_SUCCESS_WITH_INFO
        {
            get
            {
                return ResourceManager.GetString("_Error.SUCCESS_WITH_INFO", resourceCulture);
            }
        }

        internal static string HelloWorld
        {
            get
            {
                return ResourceManager.GetString("HelloWorld", resourceCulture);
            }
        }
    }
}
