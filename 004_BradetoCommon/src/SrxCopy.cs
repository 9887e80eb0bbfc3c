/*
 * Copies data between objects in three ways. The first is reflection-based property matching (the
 * two-argument FromTo, Ctor and XCopy). The second is a Newtonsoft JSON round trip (the
 * one-argument FromTo and AppendTo). The third is JSON population (Populate, PopulateFrom and
 * PopulateNew). When asked, Populate first clears each List or Dictionary on the target that is
 * named at the top level of the source's JSON. It finds them by parsing that JSON with
 * System.Text.Json and passing through CheckObject, EnumerateObject, CheckClearProperty and
 * ConditionalClear. XCopy recurses into nested objects and relies on the per-thread xCopyActive
 * set to stop reference cycles. Most copy failures are written to the console instead of being
 * thrown.
 */
using Newtonsoft.Json;
using Bradeto.Common.Extensions;
using System.Collections;
using System.Reflection;
using System.Text.Json;

namespace Bradeto.Common
{
    public static class SrxCopy
    {
        /// <summary>
        /// Each thread lazily gets its own set. It holds the sources on the current XCopy call
        /// stack, compared by reference, so a source that points back to an ancestor is skipped
        /// instead of recursing forever.
        /// </summary>
        [ThreadStatic]
        private static HashSet<object>? xCopyActive;

        private static bool IsNullableType(Type type)
        {
            return type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Nullable<>);
        }

        /// <summary>
        /// Copies each non-null public property of the source onto the destination property with
        /// the same case-sensitive name. Null source values never overwrite, so the destination
        /// keeps what it had.
        /// </summary>
        public static void FromTo<T1, T2>(T1 sourceObject, T2 destination) where T1 : class where T2 : class
        {
            if (sourceObject == null || destination == null) return;
            PropertyInfo[] srcProps = sourceObject.GetType().GetProperties(BindingFlags.GetProperty | BindingFlags.Public | BindingFlags.Instance);
            PropertyInfo[] methods = destination.GetType().GetProperties(BindingFlags.SetProperty | BindingFlags.Public | BindingFlags.Instance);
            foreach (PropertyInfo property in srcProps)
            {
                object val = property.GetValue(sourceObject);
                if (val != null)
                {
                    PropertyInfo? first = methods.FirstOrDefault(x => x.Name == property.Name);
                    if (first != null && first.CanWrite)
                    {
                        var type = first.PropertyType;
                        // Types whose base is object, and Nullable<T>, are set with no catch, so a
                        // mismatch throws to the caller. Other types, such as enums or structs,
                        // are tried and skipped on failure.
                        if ((type.BaseType == typeof(object)) || IsNullableType(type))
                        {
                            first.SetValue(destination, val);
                        }
                        else if ((first.CanWrite) && (first.SetMethod != null))
                        {
                            try
                            {
                                first.SetValue(destination, val);
                            }
                            catch (Exception ex)
                            {
                                Console.WriteLine("HELLO, Trap in SrxCopy.FromTo()");
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Matching happens by JSON property name, so T1 and T2 can be unrelated types.
        /// Serialization uses default settings and deserialization uses
        /// SrxConst.JSON_DESERIALIZER_SETTINGS. A null source or a null result yields a fresh T2.
        /// </summary>
        public static T2 FromTo<T1, T2>(T1 sourceObject) where T1 : class where T2 : class, new()
        {
            T2 ret = new T2();
            if (sourceObject != null)
            {
                var serializedText = JsonConvert.SerializeObject(sourceObject);
                ret = JsonConvert.DeserializeObject<T2>(serializedText, SrxConst.JSON_DESERIALIZER_SETTINGS) ?? new T2();
            }

            return ret;
        }

        public static void AppendTo<T1, T2>(T1 src, T2 dst)
        {
            var serializedText = JsonConvert.SerializeObject(src);
            if (dst == null) return;
            // Only the members present in the source's JSON are written; the other members of dst
            // stay as they were.
            JsonConvert.PopulateObject(serializedText, dst);
        }

        /// <summary>
        /// Makes a shallow copy, so reference-typed values end up shared. Properties come from
        /// typeof(T), not from the runtime type. If T is Base and source is a Derived, only Base's
        /// properties are copied. Non-public properties are included, and indexers are skipped.
        /// </summary>
        public static T Ctor<T>(T source) where T : new()
        {
            T target = new T();
            if (source == null) return target;
            PropertyInfo[] props = typeof(T).GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);

            foreach (var item in props)
            {
                if (!item.CanRead || !item.CanWrite || item.GetIndexParameters().Length > 0) continue;
                var value = item.GetValue(source);
                item.SetValue(target, value);
            }
            return target;
        }

        /// <summary>
        /// Target properties are matched to the source's by name, ignoring case. The recursive call
        /// passes neither copyNullValues nor pocoField, so nested objects use the defaults.
        /// pocoField limits only the scalar branch.
        /// </summary>
        public static void XCopy(object target, dynamic source, bool copyNullValues = false, string? pocoField = null)
        {
            const BindingFlags copyFlags =
                BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic |
                BindingFlags.FlattenHierarchy | BindingFlags.IgnoreCase | BindingFlags.GetProperty;
            bool entered = false;

            try
            {
                if (source == null || target == null)
                {
                    return;
                }

                BindingFlags publicFlags = BindingFlags.Instance | BindingFlags.Public;
                xCopyActive ??= new HashSet<object>(ReferenceEqualityComparer.Instance);
                // A source that is already active means a cycle. entered stays false, so the
                // finally block leaves the outer call's entry in place.
                if (!xCopyActive.Add((object)source)) return;
                entered = true;
                // Source properties
                PropertyInfo[] propertiesTarget = source.GetType().GetProperties(publicFlags);
                // Target properties
                PropertyInfo[] propertiesSource = target.GetType().GetProperties(publicFlags);

                // The loop runs over the source's public instance properties. targetProperty is
                // the source's property and sourceProp is the target's; both are looked up
                // case-insensitively.
                foreach (PropertyInfo sourceProperty in propertiesTarget)
                {
                    // Source
                    PropertyInfo? targetProperty = source.GetType().GetProperty(sourceProperty.Name, copyFlags);
                    PropertyInfo? sourceProp = target.GetType().GetProperty(sourceProperty.Name, copyFlags);

                    if ((targetProperty != null) && (sourceProp != null))
                    {
                        MethodInfo? getMethod = targetProperty.GetGetMethod();
                        MethodInfo? setMethod = sourceProp.GetSetMethod();
                        if ((getMethod != null) && (setMethod != null))
                        {
                            // Primitive types and strings
                            if ((sourceProperty.PropertyType.IsPrimitive) ||
                                (sourceProperty.PropertyType.IsValueType) ||
                                (sourceProperty.PropertyType == typeof(string)))
                            {
                                dynamic? sourceVal = getMethod.Invoke(source, null);
                                if (sourceVal != null)
                                {
                                    sourceVal.ToString();
                                }
                                if (((copyNullValues) || (sourceVal != null)) &&
                                    ((string.IsNullOrEmpty(pocoField)) ||
                                     (pocoField.NxIsEqual(sourceProp.Name))))
                                {
                                    try
                                    {
                                        // When the target is DateOnly and the source is DateTime,
                                        // the value is converted through NxDateOnly. The reverse
                                        // case gives a DateTime at midnight. When the target is
                                        // string and the source is not, Convert.ToString is used.
                                        // Any other pairing is a direct SetValue, and a mismatch
                                        // is caught at 163 so only that property is skipped.
                                        if ((sourceProp.PropertyType.FullName.NxContains("DateOnly")) &&
                                           (targetProperty.PropertyType.FullName.NxContains("DateTime")))
                                        {
                                            DateTime dt = (DateTime)sourceVal;
                                            sourceProp.SetValue(target, dt.NxDateOnly());
                                        }
                                        else if ((sourceProp.PropertyType.FullName.NxContains("DateTime")) &&
                                            (targetProperty.PropertyType.FullName.NxContains("DateOnly")))
                                        {
                                            DateOnly dt = (DateOnly)sourceVal;
                                            sourceProp.SetValue(target, dt.ToDateTime(new TimeOnly(0)));
                                        }
                                        else if ((sourceProp.PropertyType == typeof(string)) &&
                                            (targetProperty.PropertyType != typeof(string)))
                                        {
                                            sourceProp.SetValue(target, Convert.ToString(sourceVal));
                                        }
                                        else
                                        {
                                            sourceProp.SetValue(target, sourceVal);
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        Console.WriteLine(ex.ToString());
                                    }
                                }
                            }
                            // complex Type, Not String, Not IEnumerable
                            else if ((sourceProperty.PropertyType.IsClass) &&
                               (!typeof(IEnumerable).IsAssignableFrom(sourceProperty.PropertyType)))
                            {
                                dynamic? sourceValue = sourceProp.GetGetMethod()!.Invoke(target, null);
                                dynamic? targetValue = getMethod.Invoke(source, null);
                                // If is null, instantiate
                                if ((targetValue != null) && (sourceValue == null))
                                {
                                    sourceValue = Activator.CreateInstance(sourceProp.PropertyType);
                                    setMethod.Invoke(target, new object?[] { sourceValue });
                                }

                                // Copy sub-page
                                XCopy(sourceValue, targetValue);
                            }
                            else
                            {
                                // Collections, arrays and interface-typed properties land here.
                                // They are assigned by reference, so target and source then share
                                // one instance.
                                try
                                {
                                    dynamic targetValue = getMethod.Invoke(source, null);
                                    setMethod.Invoke(target, new object?[] {targetValue});
                                }
                                catch (Exception ex)
                                {
                                    Console.WriteLine(ex.ToString());
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
            finally
            {
                // entered becomes true only after Add succeeded. This call therefore removes only
                // its own entry, even after a caught exception.
                if (entered) xCopyActive!.Remove((object)source);
            }
        }

        /// <summary>
        /// Newtonsoft's default populate reuses an existing list and adds to it. With
        /// shallowReplace, a target list [a,b] and a source list [c] end as [c]; without it they
        /// end as [a,b,c]. The clearing pass uses default serialization, while the populate step
        /// uses SrxConst.JSON_SERIALIZER_SETTING. Errors from the clearing pass are not caught
        /// here.
        /// </summary>
        public static void Populate(dynamic target, dynamic source, bool shallowReplace = true)
        {
            if (shallowReplace == true) SrxCopy.CheckObjectLists(target, JsonConvert.SerializeObject(source));
            var jsonSource = JsonConvert.SerializeObject(source, SrxConst.JSON_SERIALIZER_SETTING);
            StringReader reader = new StringReader(jsonSource);
            Newtonsoft.Json.JsonSerializer populizer = new Newtonsoft.Json.JsonSerializer();

            try
            {
                populizer.Populate(reader, target);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        public static T PopulateFrom<T>(T target, T source, bool shallowReplace = true)
        {
            SrxCopy.Populate(target, source, shallowReplace);
            // The same target instance is returned, now populated.
            return target;
        }

        /// <summary>
        /// A null source yields a T1 built by its parameterless constructor with nothing applied.
        /// </summary>
        public static T1 PopulateNew<T1>(dynamic source, bool shallowReplace = true) where T1 : class, new()
        {
            T1 target = new T1();
            if (source != null)
            {
                SrxCopy.Populate(target, source, shallowReplace);
            }
            return target;
        }

        private static void CheckObjectLists<T>(T target, string jsonSource) where T : class
        {
            // T is bound from target's runtime type through the dynamic call, so typeof(T)
            // reflects the actual object.
            SrxCopy.CheckObject(target, jsonSource, typeof(T));
        }

        private static void CheckClearProperty<T>(T target, JsonProperty updatedProperty) where T : class
        {
            SrxCopy.CheckClearProperty(target, updatedProperty, typeof(T));
        }

        private static void CheckObject(object target, string jsonSource, Type type)
        {
            JsonElement root = JsonDocument.Parse(jsonSource).RootElement;
            // If the root is a JSON array, the target itself is the collection and is cleared. Any
            // root that is neither an array nor an object is ignored.
            if (root.ValueKind == JsonValueKind.Array)
            {
                // clear arrays
                ConditionalClear(target);
            }
            else
            {
                EnumerateObject(target, root, type);
            }
        }

        private static void EnumerateObject(object target, JsonElement element, Type type)
        {
            if (element.ValueKind == JsonValueKind.Object)
            {
                // Only top-level names are checked. Lists inside nested objects are not cleared.
                foreach (JsonProperty updatedProperty in element.EnumerateObject())
                {
                    CheckClearProperty(target, updatedProperty, type);
                }
            }
        }

        private static bool IsList(object? o)
        {
            if (o == null) return false;
            // Comparing the open generic definitions matches, in effect, only List<T> itself.
            // Arrays, subclasses of List<T> and other IList implementations are left alone.
            return o is IList &&
                   o.GetType().IsGenericType &&
                   o.GetType().GetGenericTypeDefinition().IsAssignableFrom(typeof(List<>));
        }

        private static bool IsDictionary(object? o)
        {
            if (o == null) return false;
            // The same test for Dictionary<TKey,TValue>, which excludes subclasses and other
            // IDictionary types.
            return o is IDictionary &&
                   o.GetType().IsGenericType &&
                   o.GetType().GetGenericTypeDefinition().IsAssignableFrom(typeof(Dictionary<,>));
        }

        private static void CheckClearProperty(object target, JsonProperty updatedProperty, Type type)
        {
            // The lookup is case-sensitive, and JSON names with no matching property are skipped.
            // A null property value passes through ConditionalClear unchanged.
            var property = type.GetProperty(updatedProperty.Name);
            if (property == null) return;
            if (property.PropertyType.IsValueType == false)
            {
                ConditionalClear(property.GetValue(target));
            }
        }

        /// <summary>
        /// value is dynamic so that Clear binds at runtime to the concrete List or Dictionary.
        /// </summary>
        private static void ConditionalClear(dynamic? value)
        {
            if (IsList(value))
            {
                value.Clear();
            }
            else if (IsDictionary(value))
            {
                value.Clear();
            }
        }

    }
}
