using System;
using System.Globalization;
using Newtonsoft.Json;

namespace Bradeto.Common.Serializers
{
  /// <summary>
  /// Doubles travel as JSON numbers; numeric strings are also accepted on read. NaN and infinities,
  /// which JSON cannot hold, are written as 0.
  /// </summary>
  public class SrxDoubleSerializer : JsonConverter
  {
    public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
    {
      var d = Convert.ToDouble(value);
      writer.WriteValue(double.IsFinite(d) ? d : 0d);
    }

    public override object ReadJson(JsonReader reader, Type objectType, object? existingValue, JsonSerializer serializer)
    {
      if (reader.TokenType == JsonToken.Null)
        return objectType == typeof(double?) ? null : 0d;
      return Convert.ToDouble(reader.Value, CultureInfo.InvariantCulture);
    }

    public override bool CanConvert(Type objectType)
    {
      return objectType == typeof(double) || objectType == typeof(double?);
    }
  }

  /// <summary>
  /// Reads ints from JSON numbers, including fractional ones (truncated), and from numeric strings.
  /// </summary>
  public class SrxIntSerializer : JsonConverter
  {
    public override bool CanWrite => false;

    public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
    {
      throw new NotSupportedException();
    }

    public override object ReadJson(JsonReader reader, Type objectType, object? existingValue, JsonSerializer serializer)
    {
      if (reader.TokenType == JsonToken.Null)
        return objectType == typeof(int?) ? null : 0;
      return (int)Convert.ToDouble(reader.Value, CultureInfo.InvariantCulture);
    }

    public override bool CanConvert(Type objectType)
    {
      return objectType == typeof(int) || objectType == typeof(int?);
    }
  }
}
