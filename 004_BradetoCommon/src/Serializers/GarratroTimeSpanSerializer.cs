/*
 * Json.NET converter that stores a TimeSpan as its total milliseconds. Reads accept an already
 * parsed TimeSpan, an invariant-culture time string or a plain number. They return a TimeSpan, or
 * a long millisecond count when the target type is numeric.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Bradeto.Common.Serializers
{
  public class GarratroTimeSpanSerializer : JsonConverter
  {
    private static readonly HashSet<Type> NumericTypes = new()
    {
      typeof(int),
      typeof(double),
      typeof(decimal),
      typeof(long),
      typeof(short),
      typeof(sbyte),
      typeof(byte),
      typeof(ulong),
      typeof(ushort),
      typeof(uint),
      typeof(float),
    };

    public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
    {
      try
      {
        // Convert to JSON numeric original value
        if (NumericTypes.Contains(Nullable.GetUnderlyingType(value.GetType()) ?? value.GetType()))
        {
          serializer.Serialize(writer, value);
          return;
        }

        var dt = (TimeSpan)value;
        // TotalMilliseconds is a double, so 1.5 seconds writes 1500, and sub-millisecond parts
        // survive as fractions.
        serializer.Serialize(writer, dt.TotalMilliseconds);
      }
      catch (System.Exception)
      {
        serializer.Serialize(writer, 0);
      }
    }

    public override object ReadJson(JsonReader reader, Type objectType, object? existingValue, JsonSerializer serializer)
    {
      try
      {
        if (reader.ValueType == typeof(TimeSpan))
        {
          var d = (TimeSpan)reader.Value;
          if (typeof(TimeSpan) == objectType)
            return d;
          // The cast truncates toward zero, so 2.7 ms becomes 2.
          return (long)d.TotalMilliseconds;
        }

        if (reader.ValueType == typeof(string))
        {
          if (NumericTypes.Contains(objectType))
          {
            // For example, "00:01:30" gives 90000 for a numeric target.
            var t = TimeSpan.Parse((string)reader.Value, System.Globalization.CultureInfo.InvariantCulture);
            return (long)t.TotalMilliseconds;
          }

          return TimeSpan.Parse((string)reader.Value, System.Globalization.CultureInfo.InvariantCulture);
        }

        // A number token is read as milliseconds, so 2500 reads back as a 2.5-second TimeSpan.
        var d2 = serializer.Deserialize<long>(reader);
        if (NumericTypes.Contains(objectType))
          return d2;

        return TimeSpan.FromMilliseconds(d2);
      }
      catch (System.Exception)
      {
        var d = serializer.Deserialize<long>(reader); // previously serialized using .TotalMilliseconds
        if (NumericTypes.Contains(objectType))
          return d;

        return TimeSpan.FromMilliseconds(d);
      }
    }

    /// <summary>
    /// This test accepts only TimeSpan, so numeric targets reach ReadJson only when this converter
    /// is attached to them explicitly.
    /// </summary>
    public override bool CanConvert(Type objectType)
    {
      return objectType == typeof(TimeSpan);
    }

  }
}
