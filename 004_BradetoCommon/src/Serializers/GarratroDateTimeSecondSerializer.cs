/*
 * Json.NET converter that stores dates as Unix seconds. A DateTime is written as seconds, and a
 * numeric value is written after NxUnixToMilliseconds and division by 1000. Reads return a UTC
 * DateTime or seconds depending on the target type, and retry as a signed long when the unsigned
 * read fails.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Bradeto.Common.Extensions;

namespace Bradeto.Common.Serializers
{
  public class GarratroDateTimeSecondSerializer : JsonConverter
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
        if (NumericTypes.Contains(Nullable.GetUnderlyingType(value.GetType()) ?? value.GetType()))
        {
          // Convert.ToUInt64 throws on a negative number, and a null value throws even earlier, so
          // both cases land in the catch and write 0.
          var dt = Convert.ToUInt64(value).NxUnixToMilliseconds() / 1000;
          serializer.Serialize(writer, dt);
        }
        else
        {
          var dt = ((DateTime)value).NxToUnixSeconds();
          serializer.Serialize(writer, dt);
        }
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
        // Json.NET may already have parsed a date string into a DateTime, which then needs no Unix
        // conversion.
        if (reader.ValueType == typeof(DateTime))
        {
          var dt = (DateTime)reader.Value;
          if (typeof(DateTime) == objectType)
            return dt;

          return dt.NxToUnixSeconds();
        }


        var d = System.DateTimeOffset.FromUnixTimeMilliseconds((long)serializer.Deserialize<ulong>(reader).NxUnixToMilliseconds());
        if (typeof(DateTime) == objectType)
          return d.UtcDateTime;

        return d.ToUnixTimeSeconds();
      }
      catch (System.Exception)
      {
        // Negative values reach this point. The magnitude is converted and then the sign is
        // restored, so -5 becomes minus whatever NxUnixToMilliseconds gives for 5.
        var v = serializer.Deserialize<long>(reader);
        var ms = (long)((ulong)Math.Abs(v)).NxUnixToMilliseconds();
        var d = System.DateTimeOffset.FromUnixTimeMilliseconds(v < 0 ? -ms : ms);
        if (typeof(DateTime) == objectType)
          return d.UtcDateTime;

        return d.ToUnixTimeSeconds();
      }
    }

    public override bool CanConvert(Type objectType)
    {
      return objectType == typeof(DateTime);
    }

  }
}
