/*
 * Shared constants and settings: single-character string tokens, reflection binding flags,
 * Newtonsoft.Json settings, display date formats, default folder and log names,
 * NxLoadString-loaded default key names and the machine name. Both JSON settings sort properties
 * by name through OrderedContractResolver, skip null values and escape non-ASCII characters. The
 * deserializer settings add int and DateTime converters and replace existing objects instead of
 * populating them. The static fields are plain mutable fields, set once at type initialization.
 * Changing one therefore affects every later user in the process.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

using Bradeto.Common.Extensions;
using Bradeto.Common.Serializers;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Bradeto.Common
{
    public static class SrxConst
    {
        public const string NewLine = "\n";
        public const string DosSlash = "\\";
        public const string UnixSlash = "/";
        public const string Dash = "-";
        public const string Pipe = "|";
        public const string Space = " ";
        public const string Colon = ":";
        public const string Semicolon = ";";
        public const string Quote = "'";
        public const string DQuote = "\"";
        public const string OCurley = "{";
        public const string CCurley = "}";
        public const string Star = "*";
        public const string StarDotStar = "*.*";
        public const string Comma = ",";
        public const string Plus = "+";

        /// <summary>
        /// Matches public and non-public, instance and static members, ignoring case.
        /// FlattenHierarchy also exposes public and protected static members of base classes.
        /// </summary>
        public static BindingFlags BINDERFLAGS = BindingFlags.Default | BindingFlags.IgnoreCase | BindingFlags.Public | BindingFlags.NonPublic |
                                                 BindingFlags.Instance | BindingFlags.Static | BindingFlags.FlattenHierarchy | BindingFlags.GetProperty;

        // spell-checker: disable-next-line
        public static string JSON_DATEFORMAT_UTC = "yyyy-MM-ddTHH:mm:ssK"; // 2013-02-17T21:32:37Z
        /// <summary>
        /// Null members are left out of the output, and JSON members with no matching property are
        /// ignored.
        /// </summary>
        public static JsonSerializerSettings JSON_SERIALIZER_SETTING = new()
        {
            MissingMemberHandling = MissingMemberHandling.Ignore,
            NullValueHandling = NullValueHandling.Ignore,
            ContractResolver = new OrderedContractResolver(),
            StringEscapeHandling = StringEscapeHandling.EscapeNonAscii,
            Converters = new List<JsonConverter>()
            {
                new SrxDoubleSerializer(),
                new GarratroTimeSpanSerializer()
            }
        };

        /// <summary>
        /// With ObjectCreationHandling.Replace, collections and objects that a constructor already
        /// created are replaced by newly deserialized ones. Without it, the deserialized items
        /// would be appended to or merged into the existing ones.
        /// </summary>
        public static JsonSerializerSettings JSON_DESERIALIZER_SETTINGS = new()
        {
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            MissingMemberHandling = MissingMemberHandling.Ignore,
            NullValueHandling = NullValueHandling.Ignore,
            ContractResolver = new OrderedContractResolver(),
            StringEscapeHandling = StringEscapeHandling.EscapeNonAscii,
            Converters = new List<JsonConverter>()
            {
                new SrxDoubleSerializer(),
                new GarratroTimeSpanSerializer(),
                new SrxIntSerializer(),
                new GarratroDateTimeSerializer()
            }
        };



        public static string PGP_DEFAULT_CERTIFICATE_NAME = "PGP_DEFAULT_CERTIFICATE_NAME".NxLoadString();
        public static string SSH_DEFAULT_HOSTKEY_NAME = "SSH_DEFAULT_HOSTKEY_NAME".NxLoadString();
        public static string TLS_DEFAULT_CERTIFICATE_NAME = "TLS_DEFAULT_CERTIFICATE_NAME".NxLoadString();

        /// <summary>
        /// HH is the 24-hour clock, so 09:00 and 21:00 format differently.
        /// </summary>
        public static string DATEFORMAT_UTC = "yyyy-MMM-dd HH:mm:ss \"GMT\"";
        /// <summary>
        /// zzz writes the local UTC offset with hours and minutes, such as +02:00.
        /// DATEFORMAT_LOCAL2 leaves the offset out.
        /// </summary>
        public static string DATEFORMAT_LOCAL = "yyyy-MMM-dd HH:mm:ss zzz";
        public static string DATEFORMAT_LOCAL2 = "yyyy-MMM-dd HH:mm:ss";
        /// <summary>
        /// MMM gives the month abbreviation of the culture used when formatting, so the text varies
        /// between cultures.
        /// </summary>
        public static string DATEONLYFORMAT = "MMM dd, yyyy";

        public static string DEF_FOLDER_DATABASE = "database";
        public static string DEF_FOLDER_BACKUPS = "backups";
        public static string DEF_FOLDER_REPORTS = "reports";
        public static string DEF_FOLDER_AVQUAR = "avquardir";
        public static string DEF_FOLDER_QSDATA = "qsdatadir";
        public static string DEF_FOLDER_TEMP = "temp";
        public static string DEF_FOLDER_USR = "usr";
        public static string DEF_FOLDER_LOGS = "logs";
        public static string DEF_FOLDER_DATA = "data";

        public static string DEF_LOG_FILE_NAME = "logfile.log";

        public static string DEF_FOLDER_MULTI_CLOUD = "multicloud";

        /// <summary>
        /// MachineName is read once at type initialization. The lower-case and upper-case copies
        /// use the current culture's casing rules.
        /// </summary>
        public static string MachineName = Environment.MachineName.ToString();
        public static string MachineNameLC = MachineName.ToLower(); //  no need to spell-check
        public static string MachineNameUC = MachineName.ToUpper(); //  no need to spell-check

        /// <summary>
        /// Reorders each type's properties alphabetically by their JSON name, using the default
        /// string comparer. The serialized member order then depends on names rather than on
        /// declaration order or the Order values the base resolver applies. Identical objects thus
        /// produce identical JSON text.
        /// </summary>
        public class OrderedContractResolver : DefaultContractResolver
        {
            protected override IList<JsonProperty> CreateProperties(Type type, MemberSerialization memberSerialization)
            {
                return base.CreateProperties(type, memberSerialization).OrderBy(p => p.PropertyName).ToList();
            }
        }
    }
}
