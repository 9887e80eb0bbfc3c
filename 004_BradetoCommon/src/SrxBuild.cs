/*
 * Reads a build timestamp that a build server appends to an assembly's informational version after
 * a "+build" marker. When no assembly is given, it uses the one containing this code. A missing
 * attribute, a missing marker or a suffix that does not parse returns default(DateTime).
 */
using System;
using System.Reflection;

using Newtonsoft.Json;

using Bradeto.Common.Extensions;

namespace Bradeto.Common
{
    public static class SrxBuild
    {
        // Extract the build date from the version attribute (if added through build servers).
        public static DateTime GetBuildDate(Assembly? assembly = null)
        {
            if (assembly == null)
            {
                assembly = Assembly.GetExecutingAssembly();
            }

            AssemblyInformationalVersionAttribute? attribute = assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>();
            if (attribute?.InformationalVersion != null)
            {
                string value = attribute.InformationalVersion;
                int index = value.IndexOf("+build");
                // The index must be positive, so a marker at the very start is rejected too. The
                // rest of the string must be exactly fourteen digits in yyyyMMddHHmmss form.
                if (index > 0)
                {
                    value = value.Substring(index + "+build".Length);
                    if (DateTime.TryParseExact(value, "yyyyMMddHHmmss", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out DateTime result))
                        return result;
                }
            }

            return default;
        }
    }
}
