/*
 * Reads, writes, lists and flattens an object's properties through reflection, keyed by property
 * name or by dotted paths such as "Address.City". NxDumpProps chooses which property names count,
 * and NxAsString, NxAsDictionary, NxAsSortedDictionary, NxAsKVP and NxAsJson turn each of those
 * names into a value through NxGetPropertyValue. NxSetPropertyValue and NxUpdateProperty take a
 * value for a named property and try several conversions until the setter accepts it. Most methods
 * catch their own exceptions and return null, false or an empty result instead of throwing.
 */
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq.Expressions;
using System.Reflection;

namespace Bradeto.Common.Extensions;

public static class ObjectExtensions
{
    /// <summary>
    /// Each step is null-conditional, so a null object or a missing property gives null, and an
    /// exception from the getter or from an ambiguous name is swallowed and also gives null.
    /// </summary>
    private static object? _ivrPROPVAL(object o, string propertyName)
    {
        object? retVal = null;
        try
        {
            retVal = o?.GetType()?.GetProperty(propertyName)?.GetValue(o, null);
        }
        catch (Exception) { }
        return retVal;
    }

    /// <summary>
    /// Searches only public instance properties, matching each name against sProp with NxIsEqual.
    /// </summary>
    public static bool NxHasProp(this object o, string sProp) =>
        Array.Find(o.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public), property => property.Name.NxIsEqual(sProp)) != null;

    /// <summary>
    /// Looks up the whole name literally, so a dotted name only matches a property actually called
    /// that way; missing properties and throwing getters give null.
    /// </summary>
    public static object? NxGetPropertyValue(this object o, string propertyName)
    {
        object? retVal = null;
        try
        {
            if (o == null)
                return null;

            var prop = o.GetType().GetProperty(propertyName, SrxConst.BINDERFLAGS);
            if (prop != null)
                retVal = prop.GetValue(o, null);
        }
        catch (Exception) { }
        return retVal;
    }
    
    /// <summary>
    /// With bRecurse set, the name is split once at the first dot, so "Address.City" reads Address
    /// and then asks that value for "City". A deeper path is handled by the same split on each
    /// call, and a null link ends the chain through the o == null check.
    /// </summary>
    public static object? NxGetPropertyValue(this object o, string propertyName, bool bRecurse)
    {
        object? retVal = null;
        try
        {
            if (o == null || string.IsNullOrEmpty(propertyName))
                return null;

            if (propertyName.NxContains(".") && bRecurse)
            {
                var propNames = propertyName.NxSplit(".", 2);
                var prop = o.GetType().GetProperty(propNames.FirstOrDefault(), SrxConst.BINDERFLAGS);
                if (prop != null)
                {
                    // If the first segment names no property, this branch falls through and the
                    // method returns null.
                    return prop.GetValue(o, null).NxGetPropertyValue(propNames.LastOrDefault(), bRecurse);
                }
            }
            else
            {
                var prop = o.GetType().GetProperty(propertyName, SrxConst.BINDERFLAGS);
                if (prop != null)
                    retVal = prop.GetValue(o, null);
            }
        }
        catch (Exception) { }
        return retVal;
    }

    /// <summary>
    /// Returns true only when a setter was found and one of the assignment attempts below finished
    /// without throwing. An unknown dotted name is handed on to the sub-object, and that path
    /// returns false whatever the nested call does.
    /// </summary>
    public static bool NxSetPropertyValue(this object o, string propertyName, object? propertyValue)
    {
        var bRetVal = false;
        try
        {
            if (o != null && !string.IsNullOrEmpty(propertyName))
            {
                var prop = o.GetType().GetProperty(propertyName, SrxConst.BINDERFLAGS);
                if (prop != null)
                {
                    var methodInfo = prop.GetSetMethod();
                    if (methodInfo != null)
                    {
                        // A null value takes the property's own type, so it is assigned straight
                        // through the equal-types branch.
                        var valType1 = propertyValue?.GetType() ?? prop.PropertyType;
                        var valType2 = prop.PropertyType;
                        if (valType1 != valType2)
                        {
                            // if we are assigning a child class to a property which is 
                            // the factory ... then just make a straight-up assignment
                            if (valType2.IsAssignableFrom(valType1) || valType2.FullName?.NxContains(valType1.FullName) == true)
                            {
                                methodInfo.Invoke(o, new[] { propertyValue });
                            }
                            else
                            {
                                try
                                {
                                    // Conversion attempts go from most to least direct: convert
                                    // the value itself, then its text, then the named
                                    // string-to-integer helpers, and finally the raw text. Each
                                    // later attempt runs only if the one before threw.
                                    methodInfo.Invoke(o, new[] { Convert.ChangeType(propertyValue, valType2) });
                                }
                                catch
                                {
                                    try
                                    {
                                        methodInfo.Invoke(o, new[] { Convert.ChangeType(propertyValue?.ToString(), valType2) });
                                    }
                                    catch (Exception)
                                    {
                                        // let's try one more time, using a couple of different strategies
                                        if (valType1.FullName.NxContains(".string") && valType2.FullName.NxContains("int32"))
                                        {
                                           methodInfo.Invoke(o, new object?[] { propertyValue?.ToString().NxToInt32() ?? null });
                                        }
                                        else if (valType1.FullName.NxContains(".string") && valType2.FullName.NxContains("int64"))
                                        {
                                            methodInfo.Invoke(o, new object?[] { propertyValue?.ToString().NxToInt64() ?? null });
                                        }
                                        else
                                        {
                                            methodInfo.Invoke(o, new object?[] { propertyValue?.ToString() });
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            methodInfo.Invoke(o, new[] { propertyValue });
                        }
                        bRetVal = true;
                    }
                }
                else
                {
                    // WHY HERE: there may be scenarios where we need to dig down into sub-property values
                    if (propertyName.NxContains("."))
                    {
                        // Splitting with a limit of two keeps the rest of the path whole, so
                        // "A.B.C" becomes "A" and "B.C" and the nested call splits again.
                        var val1 = propertyName.Split(".", 2).First();
                        var val2 = propertyName.Split(".", 2).Last();
                        var sub = o.NxGetPropertyValue(val1);
                        if (sub != null)
                            sub.NxSetPropertyValue(val2, propertyValue);
                    }
                }
            }
        }
        catch (Exception ex)
        {
            // Any exception, including one from the last conversion attempt, ends here and leaves
            // the result false.
            Console.WriteLine($"CONSOLE: FXSetPropertyValue:exception({ex})");

        }
        return bRetVal;
    }

    /// <summary>
    /// Update an object's values (as strings) to their appropriate types
    /// </summary>
    /// <param name="o"></param>
    /// <param name="prefix"></param>
    /// <param name="tag"></param>
    /// <param name="val"></param>
    /// <returns></returns>
    public static bool NxUpdateProperty(this object o, string prefix, string tag, string val)
    {
        // bSet is true once a leaf or collection property matching the tag has been handled, or
        // once a nested call reports success.
        bool bSet = false;
        try
        {
            // Prefixes are built from upper-cased property names joined by dots, so prefix
            // "ADDRESS" makes each property here compare as "ADDRESS.NAME".
            string pfx = string.IsNullOrEmpty(prefix) ? "" : prefix + ".";
            string propString = "";
            BindingFlags propertyFlags = BindingFlags.Instance | BindingFlags.Public;
            PropertyInfo[] properties = o.GetType().GetProperties(propertyFlags);

            // move through the properties ...
            bool bMore = false;
            // First pass: match the tag against each property directly, or against the first
            // segment of a dotted tag.
            foreach (PropertyInfo property in properties)
            {

                propString = pfx + property.Name.ToString().ToUpper();

                // does the property match the tag?

                bMore = tag.NxContains(".");
                // A property is skipped unless its prefixed name equals the tag, or the tag is
                // dotted and begins with that name plus a dot.
                if (!tag.NxIsEqual(propString))
                {
                    // UNLESS the tag we are looking for is a map to member properties (e.g., "Address.Addr1")
                    if (!bMore || !tag.NxStartsWith(propString + "."))
                    {
                        continue;
                    }
                    else
                        Console.WriteLine($"prefix={prefix}, propString={propString}, tag={tag}, val={val}");
                }

                // Any value type counts as a leaf, including enums and DateTime. Only long and int
                // go through the default-zero parsers. For other types, the raw string set fails
                // and they fall back to Enum.Parse or Convert.ChangeType on the underlying type.
                if (property.PropertyType.IsPrimitive || property.PropertyType.IsValueType || property.PropertyType == typeof(string))
                {
                    // The property is fetched again by its plain name with default binding, and
                    // the value read into llsOutValue is not used afterwards.
                    var oProp = o?.GetType()?.GetProperty(property.Name);
                    var llsOutValue = oProp?.GetValue(o, null)?.ToString();
                    if (oProp != null)
                    {
                        try
                        {
                            if (oProp.PropertyType == typeof(long))
                                oProp.SetValue(o, GarratroConvert.ToInt64(val));
                            else if (oProp.PropertyType == typeof(int))
                                oProp.SetValue(o, GarratroConvert.ToInt32(val));
                            else
                                oProp.SetValue(o, val);

                        }
                        catch (Exception)
                        {
                            var tTarget = Nullable.GetUnderlyingType(oProp.PropertyType) ?? oProp.PropertyType;
                            oProp.SetValue(o, tTarget.IsEnum ? Enum.Parse(tTarget, val, true) : Convert.ChangeType(val, tTarget), null);
                        }

                        if (oProp != null)
                            llsOutValue = oProp.GetValue(o, null)?.ToString();
                    }
                    // A leaf match ends the search even if a conversion failed quietly; an
                    // exception thrown by the fallback conversion instead reaches the outer catch
                    // and leaves bSet false.
                    bSet = true;
                    break;
                }
                else if (property.PropertyType.IsClass && typeof(System.Collections.IEnumerable).IsAssignableFrom(property.PropertyType))
                {
                    var oProp = o?.GetType()?.GetProperty(property.Name);
                    if (oProp != null)
                    {
                        try
                        {
                            oProp.SetValue(o, System.Text.Json.JsonSerializer.Deserialize(val, oProp.PropertyType));
                        }
                        catch (Exception) { };
                    }
                    // Set to true even when the JSON could not be read, because the deserialize
                    // error is swallowed.
                    bSet = true;
                    break;
                }
                else if (bMore)
                {
                    // drill down into properties which are classes
                    try
                    {
                        var oProp = o?.GetType()?.GetProperty(property.Name);
                        if (property.PropertyType.IsClass)
                        {
                            if (oProp != null)
                            {
                                var oPropVal = oProp.GetValue(o, null);
                                if (oPropVal == null)
                                {
                                    // The instance is created from the property's declared type. A
                                    // type without a public parameterless constructor makes
                                    // CreateInstance throw into the catch below.
                                    oProp.SetValue(o, Activator.CreateInstance(oProp.PropertyType));
                                    oPropVal = oProp.GetValue(o, null);
                                }

                                if (oPropVal != null)
                                    bSet = NxUpdateProperty(oPropVal, prefix, tag.Substring(tag.IndexOf(".") + 1), val);
                            }      
                        }
                    }
                    catch (Exception ex)
                    {
                        Console.Error.WriteLine($"NxUpdateProperty(tag={tag},val={val}): {ex.Message}");
                    }
                }
            }

            // if we did not find a primitive/enumerable property directly
            if (!bSet)
            {
                // check for composed properties
                foreach (PropertyInfo property in properties)
                {
                    if ((property.PropertyType.IsClass) && !typeof(System.Collections.IEnumerable).IsAssignableFrom(property.PropertyType))
                    {
                        // The getter runs for every such property, so one that throws sends
                        // control to the outer catch and ends the update as false.
                        var pResult = property.GetMethod.Invoke(o, null);
                        if (pResult != null)
                        {
                            propString = pfx + property.Name.ToString().ToUpper();
                            if (tag.NxStartsWith(propString.NxDirSlashAdd(".")))
                            {
                                bSet = NxUpdateProperty(pResult, pfx + property.Name.ToString().ToUpper(), tag, val);
                            }
                        }
                        if (bSet)
                            break;
                    }
                }
            }

        }
        catch (Exception ex)
        {
            Console.WriteLine(ex.Message);
        }

        return bSet; // did we assign a value?

    }

    /// <summary>
    /// Serializes the object to indented JSON and returns one entry per line; a serialization error
    /// gives an empty list.
    /// </summary>
    public static List<string> NxDump(this object o)
    {
        List<string> retVal = new List<string>();
        try
        {
            retVal.AddRange(
                Newtonsoft.Json.JsonConvert.SerializeObject(o, new Newtonsoft.Json.JsonSerializerSettings() { Formatting = Newtonsoft.Json.Formatting.Indented })
                .Split("\r\n", StringSplitOptions.RemoveEmptyEntries)
                .ToList()
            );
        }
        catch (Exception) { }
        return retVal;
    }

    /// <summary>
    /// List out the properties and their values
    /// </summary>
    /// <param name="o">Object to introspect</param>
    /// <param name="includeTips">Should we include property-specific tags (helps us create help/tip info)</param>
    /// <returns></returns>
    public static List<string> NxDumpProps(this object o, bool includeTips = false)
    {
        var retList = new List<string>();
        try
        {
            var pfx = string.Empty;
            var oFlags = BindingFlags.Instance | BindingFlags.Public;
            var lsPropertyNames = o.GetType().GetProperties(oFlags);

            foreach (var lsPropertyName in lsPropertyNames)
            {
                // Value types, including enums and DateTime, and strings are always listed.
                if (lsPropertyName.PropertyType.IsPrimitive || lsPropertyName.PropertyType.IsValueType || lsPropertyName.PropertyType == typeof(string))
                {
                    string sProp = lsPropertyName.Name.ToString();
                    string sTip = string.Empty;

                    sTip = $"";

                    retList.Add($"{pfx}{sProp}{(string.IsNullOrEmpty(sTip) ? "" : $"|{sTip}")}");
                }
                else if (lsPropertyName.PropertyType.IsClass)
                {
                    if (!typeof(System.Collections.IEnumerable).IsAssignableFrom(lsPropertyName.PropertyType))
                    {
                        // A non-collection class property is listed only if its getter returns an
                        // object or its return type can be built by Activator. A failed build
                        // leaves it out of the list.
                        var methodInfo = lsPropertyName.GetMethod;
                        var pResult = methodInfo.Invoke(o, null);
                        if (pResult == null)
                        {
                            try
                            {
                                // The instance is only used to decide whether to list the name; it
                                // is not stored on the object.
                                pResult = Activator.CreateInstance(methodInfo?.ReturnType);
                            }
                            catch (Exception) { };
                        }

                        if (pResult != null)
                        {
                            retList.Add($"{lsPropertyName.Name.ToString()}");
                        }
                    }
                    else
                    {
                        // collections
                        string sProp = lsPropertyName.Name.ToString();
                        string sTip = string.Empty;
                        sTip = $"";
                        retList.Add($"{pfx}{sProp}{(string.IsNullOrEmpty(sTip) ? "" : $"|{sTip}")}");
                    }
                }
                else
                {
                    string sProp = lsPropertyName.Name.ToString();
                    string sTip = string.Empty;

                    sTip = $"";

                    retList.Add($"{pfx}{sProp}{(string.IsNullOrEmpty(sTip) ? "" : $"|{sTip}")}");
                }
            }
        }
        catch (Exception ex)
        {
            // A getter that throws stops the loop, and the names gathered so far are returned.
            Console.WriteLine(ex.Message);
        }
        return retList;
    }

    /// <summary>
    /// Finds the first public instance property whose name matches through NxIsEqual, or null
    /// through FirstOrDefault when none does.
    /// </summary>
    public static PropertyInfo? NxPropertyInfo(this object o, string sProp)
    {
        var tmp = o.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public).Where(p => p.Name.NxIsEqual(sProp));
        if (tmp == null)
            return null;

        return tmp.FirstOrDefault();
    }

    /// <summary>
    /// Get a custom attribute of one of the object's properties
    /// </summary>
    /// <param name="o"></param>
    /// <param name="tAttribute"></param>
    /// <param name="propertyName"></param>
    /// <returns></returns>
    public static Attribute? NxGetPropertyAttribute(this object o, Type tAttribute, string propertyName)
    {
        Attribute? retVal = null;
        try
        {
            // The property is chosen from the list with NxIsEqual and not by exact name lookup. If
            // it carries more than one attribute of the requested type, GetCustomAttribute throws
            // and the result stays null.
            var propList = o.GetType().GetProperties(SrxConst.BINDERFLAGS);
            if (propList != null)
            {
                var prop = propList.FirstOrDefault(p => p.Name.NxIsEqual(propertyName));
                if (prop != null)
                    retVal = prop.GetCustomAttribute(tAttribute);
            }
        }
        catch (Exception) { }
        return retVal;
    }

    /// <summary>
    /// Gets the database column name for a member chosen by a lambda such as x =&gt; x.Id, falling
    /// back to the member's own name when there is no ColumnAttribute or its Name is null.
    /// </summary>
    public static string NxGetColumnAttributeName<T>(Expression<Func<T, object>> expression)
    {
        ColumnAttribute? retVal = null;
        MemberInfo? memberInfo = null;
        try
        {
            // A value-type member returned as object is wrapped in a conversion node, so the
            // member access is taken from its operand.
            if (expression.Body is UnaryExpression unaryExpression)
                memberInfo = ((MemberExpression)unaryExpression.Operand).Member;
            else
                memberInfo = ((MemberExpression)expression.Body).Member;

            retVal = memberInfo.GetCustomAttribute<ColumnAttribute>();
        }
        catch (Exception) { }

        return retVal?.Name ?? memberInfo.Name;
    }

    /// <summary>
    /// Create a string representation of the object ("prop=val, prop=val ...")
    /// </summary>
    /// <param name="o"></param>
    /// <returns></returns>
    public static string NxAsString(this object o)
    {
        // Builds "Name=value, " for each listed property, so the result looks like "Id=5,
        // Name=Bo". Trim then TrimEnd(',') removes the last ", ".
        var sRetVal = "";

        o.NxDumpProps().ForEach(propName =>
        {
            var prop = o.NxPropertyInfo(propName);
            var propDispName = prop.Name ?? "";
            var propVal = (o.NxGetPropertyValue(propName)?.ToString() ?? "");

            // DateTime values are shifted to local time and formatted with
            // SrxConst.DATEFORMAT_LOCAL; all other values use ToString, and null becomes an empty
            // string.
            if (prop.PropertyType == typeof(DateTime) && o.NxGetPropertyValue(propName) is DateTime)
            {
                var x = (DateTime)o.NxGetPropertyValue(propName);
                x = x.ToLocalTime();
                propVal = x.ToString(SrxConst.DATEFORMAT_LOCAL);
            }

            sRetVal += propDispName + "=" + propVal + ", ";
        });

        return sRetVal.Trim().TrimEnd(',');
    }

    /// <summary>
    /// Every value is already a string or null, so numbers and dates appear as JSON strings. A null
    /// object gives an empty dictionary and serializes as "{}".
    /// </summary>
    public static string NxAsJson(this object? o) => Newtonsoft.Json.JsonConvert.SerializeObject(o.NxAsDictionary());
    
    public static Dictionary<string, string?>? NxAsDictionary(this object? o, bool includeNull = true)
    {
        // Keys ignore case, so two property names that differ only in case make Add throw. A null
        // object returns this empty dictionary, not null.
        var retVal = new Dictionary<string, string?>(StringComparer.OrdinalIgnoreCase);

        if (includeNull)
        {
            o?.NxDumpProps().ForEach(x => retVal.Add(x, o?.NxGetPropertyValue(x)?.ToString()));
        }
        else
        {
            // With includeNull false, a property is left out when its value is null.
            o?.NxDumpProps().ForEach(x =>
            {
                if (o?.NxGetPropertyValue(x) != null)
                    retVal.Add(x, o?.NxGetPropertyValue(x)?.ToString());
            });
        }

        return retVal;
    }


    /// <summary>
    /// Entries come out in the case-insensitive key order of NxAsSortedDictionary.
    /// </summary>
    public static List<KeyValuePair<string, string?>>? NxAsKVP(this object o, bool includeNull = true)
    {
        var dct = o.NxAsSortedDictionary(includeNull);
        if (dct == null)
            return null;
        else
            return (dct.Select(q => new KeyValuePair<string, string?>(q.Key, q.Value?.ToString()))).ToList();
    }

    public static SortedDictionary<string, string?>? NxAsSortedDictionary(this object? o, bool includeNull = true)
    {
        // Same keys and null handling as NxAsDictionary, but sorted without regard to case.
        var retVal = new SortedDictionary<string, string?>(StringComparer.OrdinalIgnoreCase);

        if (includeNull)
        {
            o?.NxDumpProps().ForEach(x =>
            {
                // decimal types will otherwise output in scientific notation
                var val = o.NxGetPropertyValue(x);
                if (o.GetType()?.GetProperty(x)?.PropertyType == typeof(decimal))
                {
                    // "#.00" always writes two decimals and rounds, so 3.14159m gives "3.14". It
                    // writes no leading zero, so 0.5m gives ".50" and 0m gives ".00". A decimal?
                    // property does not match typeof(decimal) and uses ToString.
                    retVal.Add(x, ((decimal)val).ToString("#.00"));
                }
                else
                    retVal.Add(x, val?.ToString());
            });
        }
        else
        {
            o?.NxDumpProps().ForEach(x =>
            {
                // decimal types will otherwise output in scientific notation
                var val = o.NxGetPropertyValue(x);
                if (val != null)
                {
                    if (o.GetType()?.GetProperty(x)?.PropertyType == typeof(decimal))
                    {
                        retVal.Add(x, ((decimal)val).ToString("#.00"));
                    }
                    else
                        retVal.Add(x, val.ToString());
                }
            });
        }

        return retVal;
    }
}
