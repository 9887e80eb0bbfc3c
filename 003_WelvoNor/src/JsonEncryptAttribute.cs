/*
 * Lets JSON.NET encrypt marked string properties on the way out and decrypt them on the way in.
 * The resolver finds string properties that carry JsonEncryptAttribute. It gives each of them a
 * value provider that runs the value through the resolver's single CryptoUtils instance.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System.Linq;
using WelvoNor;

[AttributeUsage(AttributeTargets.Property)]
public class JsonEncryptAttribute : Attribute
{
    public JsonEncryptAttribute()
    { }
}

public class EncryptedStringPropertyResolver : DefaultContractResolver
{
    private CryptoUtils crypto;

    public EncryptedStringPropertyResolver()
    {
        crypto = new CryptoUtils();
    }

    protected override IList<JsonProperty> CreateProperties(Type type, MemberSerialization memberSerialization)
    {
        IList<JsonProperty> props = base.CreateProperties(type, memberSerialization);
        foreach (JsonProperty prop in props.Where(p => p.PropertyType == typeof(string)))
        {
            // The property is looked up on the type by its CLR name. The attribute check includes
            // inherited declarations, and non-string properties are never wrapped.
            PropertyInfo pi = type.GetProperty(prop.UnderlyingName);
            if (pi != null && pi.GetCustomAttribute(typeof(JsonEncryptAttribute), true) != null)
            {
                prop.ValueProvider = new EncryptedStringValueProvider(pi, crypto);
            }
        }
        return props;
    }

    class EncryptedStringValueProvider : IValueProvider
    {
        PropertyInfo targetProperty;
        CryptoUtils crypto;

        public EncryptedStringValueProvider(PropertyInfo targetProperty, CryptoUtils crypto)
        {
            this.targetProperty = targetProperty;
            this.crypto = crypto;
        }

        public object GetValue(object target)
        {
            string value = (string)targetProperty.GetValue(target);
            // Serialization writes the encrypted form; SetValue reverses it with DecryptJson
            // before assigning the property.
            return crypto.EncryptJson(value);
        }

        public void SetValue(object target, object value)
        {
            targetProperty.SetValue(target, crypto.DecryptJson((string)value));
        }
    }

}
