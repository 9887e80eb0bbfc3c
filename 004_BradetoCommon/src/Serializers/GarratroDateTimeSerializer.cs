using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Bradeto.Common.Extensions;

namespace Bradeto.Common.Serializers
{
  /// <summary>
  /// Dates travel as Unix milliseconds in JSON; strings and native date tokens are also accepted on
  /// read.
  /// </summary>
  public class GarratroDateTimeSerializer : JsonConverter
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
        // The padding below turns partial values into parseable ones, e.g. "2024-01-02" becomes
        // "2024-01-02 00:00:00" and "13:45" becomes "1970-01-01 13:45".
        string? v = value?.ToString();
        // When the string has a ":" we assume they have passed only hours, mins or seconds, add a dummy date for parsing.
        // When the string has a "-" or "," or ", " or "/", we assume they are passing a date and we add a dummy time for parsing.
        bool hasColon = v.NxContains(":");
        bool hasDash = v.NxContains("-") || v.NxContains(", ") || v.NxContains("/");

        // Pad the date with zero hours
        if (hasDash && !hasColon)
          v += " 00:00:00";

        // Pad the time with a dummy date
        if (!hasDash && hasColon)
          v = $"1970-01-01 {v}";

        // Keep the date time as is.
        if (value.GetType() == typeof(DateTime))
        {
          // DateTime, DateOnly and TimeOnly are written as formatted strings, not numbers.
          serializer.Serialize(writer, ((DateTime)value).ToString(serializer.DateFormatString));
          return;
        }

        // Return only a date without time data
        if (value.GetType() == typeof(DateOnly))
        {
          serializer.Serialize(writer, (DateTime.Parse(v)).NxDateOnly().ToString("yyyy-MM-dd"));
          return;
        }

        // Return only a time without date data
        if (value.GetType() == typeof(TimeOnly))
        {
          serializer.Serialize(writer, ((TimeOnly)value).ToString("O"));
          return;
        }

        // Convert to JSON numeric original value
        if (NumericTypes.Contains(Nullable.GetUnderlyingType(value.GetType()) ?? value.GetType()))
        {
          // Numbers already holding a Unix time are passed through untouched.
          serializer.Serialize(writer, value);
          return;
        }

        // Anything else must be a DateTime; dates before 1970 are clamped so the unsigned Unix
        // value cannot underflow.
        var dt = (DateTime)value;
        // Convert DateTime to unix datetime, force all invalid dates to unix datetime start
        if (dt < DateTime.UnixEpoch)
          dt = DateTime.UnixEpoch;
        ulong date = dt.NxToUnix();
        serializer.Serialize(writer, date);
      }
      catch (System.Exception)
      {
        // Any failure writes 0, the epoch, instead of throwing.
        serializer.Serialize(writer, 0);
      }
    }

    public override object ReadJson(JsonReader reader, Type objectType, object? existingValue, JsonSerializer serializer)
    {
      try
      {
        var v = reader?.Value?.ToString();
        // A null token falls back to the existing value, then to the epoch string.
        if(v == null)
        {
          v = existingValue?.ToString();
          if( v == null)
            v = DateTime.UnixEpoch.ToString();
        }

        // Prepare  a DateTime
        if (reader.ValueType == typeof(string))
        {
          // When the string has a ":" we assume they have passed only hours, mins or seconds, add a dummy date for parsing.
          // When the string has a "-" or "," or ", " or "/", we assume they are passing a date and we add a dummy time for parsing.
          bool hasColon = v.NxContains(":");
          bool hasDash = v.NxContains("-") || v.NxContains(", ") || v.NxContains("/");

          // Pad the date with zero hours
          if (hasDash && !hasColon)
            v += " 00:00:00";

          // Pad the time with a dummy date
          if (!hasDash && hasColon)
            v = $"1970-01-01 {v}";

          // Target type is matched by exact type or by name, so nullable forms like
          // Nullable<DateTime> also match; any other type returns null.
          object dateTime =
            objectType == typeof(DateTime) || (objectType?.FullName?.NxContains("DateTime") ?? false) ? DateTime.Parse(v)
              : objectType == typeof(DateOnly) || (objectType?.FullName?.NxContains("DateOnly") ?? false) ? DateTime.Parse(v).NxDateOnly()
              : (objectType == typeof(TimeOnly) || (objectType?.FullName?.NxContains("TimeOnly") ?? false)) ? DateTime.Parse(v).NxTimeOnly()
              : null;

          return dateTime;
        }

        // Prepare a DateOnly
        // Return a DateOnly with zero times present -we want to sanitize DateTimes esp for JSON "date" serializations.
        if (reader.ValueType == typeof(DateOnly))
        {
          var d = (DateOnly)reader.Value;
          if (objectType == typeof(DateOnly) || (objectType?.FullName?.NxContains("DateOnly") ?? false))
            return d;
          else if (objectType == typeof(DateTime) || (objectType?.FullName?.NxContains("DateTime") ?? false))
            return d.ToDateTime(TimeOnly.MinValue);

          // Reached only for non-date targets: the date is clamped to the epoch and returned as
          // Unix milliseconds.
          if (d < DateTime.UnixEpoch.NxDateOnly())
            d = DateTime.UnixEpoch.NxDateOnly();
          return d.ToDateTime(TimeOnly.MinValue).NxToUnix();
        }

        if (reader.ValueType == typeof(DateTime))
        {
          var dt = (DateTime)reader.Value;
          if (objectType == typeof(DateTime) || (objectType?.FullName?.NxContains("DateTime") ?? false))
            return dt;
          else if (objectType == typeof(DateOnly) || (objectType?.FullName?.NxContains("DateOnly") ?? false))
            return dt.NxDateOnly();
          else if (objectType == typeof(TimeOnly) || (objectType?.FullName?.NxContains("TimeOnly") ?? false))
            return dt.NxTimeOnly();

          // Convert DateTime to unix datetime, force all invalid dates to unix datetime start
          if (dt < DateTime.UnixEpoch)
            dt = DateTime.UnixEpoch;
          return dt.NxToUnix();
        }

        // Prepare a 'unix datetime' ulong, that may be a datetime field value from the db.
        if (reader.ValueType == null)
          return existingValue;

        string? u = (reader?.Value?.ToString() ?? "0");
        ulong unixDateTime = Convert.ToUInt64(u);
        // Numeric input is Unix milliseconds, e.g. 86400000 reads as 1970-01-02 UTC.
        System.DateTimeOffset d1 = System.DateTimeOffset.FromUnixTimeMilliseconds(GarratroConvert.ToInt64($"{unixDateTime}"));
        if (objectType == typeof(DateTime) || (objectType?.FullName?.NxContains("DateTime") ?? false))
          return d1.UtcDateTime;
        else if (objectType == typeof(DateOnly) || (objectType?.FullName?.NxContains("DateOnly") ?? false))
          return d1.UtcDateTime.NxDateOnly();
        else if (objectType == typeof(TimeOnly) || (objectType?.FullName?.NxContains("TimeOnly") ?? false))
          return d1.UtcDateTime.NxTimeOnly();

        // ...if all else fails, just return the unixDateTime
        //    IE this should be a unix time in milliseconds.
        return unixDateTime < 0 ? 0 : unixDateTime;

      }
      catch (System.Exception)
      {
        // Fallback reads the token as signed milliseconds and always yields a DateTime.
        var d = System.DateTimeOffset.FromUnixTimeMilliseconds(serializer.Deserialize<long>(reader));
        return d.UtcDateTime;
      }
    }

    public override bool CanConvert(Type objectType)
    {
      return objectType == typeof(DateTime)
        || objectType == typeof(DateOnly)
        || objectType == typeof(TimeOnly);
    }

  }
}
