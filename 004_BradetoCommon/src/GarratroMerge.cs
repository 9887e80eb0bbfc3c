using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Bradeto.Common.Extensions;

namespace Bradeto.Common
{
    /// <summary>
    /// Merges by round-tripping both objects through JObject; T must serialize to a JSON object, or
    /// the cast to JObject yields null and the merge fails into the catch.
    /// </summary>
    public class GarratroMerge<T, S>
  {
    private JObject oTarget;

    private JObject oSource;

    /// <summary>
    /// Converts value types
    /// </summary>
    /// <param name="o">JSON token</param>
    private void processToken(JToken o)
    {
      // Values are looked up by the target token's path but rewritten in the source, so source
      // values replace the target's in the converted form.
      if (o.Type == JTokenType.TimeSpan)
      {
        JToken jt = oSource.SelectToken(o.Path);
        if (jt != null)
        {
          // Milliseconds read as int; -1 is the sentinel for TimeSpan.MaxValue, e.g. 1500 becomes
          // 00:00:01.5.
          long val = jt.Value<int>();
          if (val == -1)
          {
            jt.Replace(TimeSpan.MaxValue);
          }
          else
          {
            jt.Replace(TimeSpan.FromMilliseconds(val));
          }
        }
      }
      else if (o.Type == JTokenType.Date)
      {
        JToken jt = oSource.SelectToken(o.Path);
        if (jt != null)
        {
          ulong val = jt.Value<ulong>();
          // Zero maps to DateTime ticks 0 rather than the Unix epoch.
          if (val == 0)
          {
            jt.Replace(new DateTime(0L));
          }
          else
          {
            jt.Replace(val.NxToDateTime());
          }
        }
      }
    }

    /// <summary>
    /// Recursive function to process all token types
    /// </summary>
    /// <param name="o">JObject</param>
    private void convertObjectTypes(JObject o)
    {
      foreach (KeyValuePair<string, JToken?> prop in o)
      {
        // Each property is converted before descending, so nested objects and array items are
        // handled at every depth.
        processToken(prop.Value);
        if (prop.Value is JObject)
        {
          // Recursion - iterate parent tokens
          convertObjectTypes((prop.Value as JObject));
        }

        if (prop.Value is JArray)
        {
          foreach (var ojt in prop.Value)
          {
            if (ojt is JObject)
              // Recursion - iterate parent tokens
              convertObjectTypes((ojt as JObject));
            else // just process tokens in the array object
              processToken(ojt);
          }
        }
      }
    }

    /// <summary>
    /// Merges objects recursively into target with override precedence from source 
    /// </summary>
    /// <param name="target">Target object</param>
    /// <param name="source">Source object</param>
    /// <param name="convertDataTypes">True to convert certain data types between each other, useful for colorspaces, datetimes, etc</param>
    public void Merge(T target, object source, bool convertDataTypes = true)
    {
      try
      {
        oTarget = JToken.FromObject(target) as JObject;
        oSource = JToken.FromObject(source) as JObject;

        if (convertDataTypes)
        {
          // Conversion runs before the merge so matching source values already have the target's
          // types when merged.
          convertObjectTypes(oTarget);
        }
        oTarget.Merge(oSource, new JsonMergeSettings
        {
          // The content of the source array overwrites the target array
          MergeArrayHandling = MergeArrayHandling.Replace
        });

        // Convert back to the object we were passed in as (must be compatible with existing T)
        var obj = JsonConvert.DeserializeObject<T>(oTarget.ToString(), SrxConst.JSON_DESERIALIZER_SETTINGS);
        // The merged result is copied back into the caller's instance, since target is passed by
        // value and cannot be reassigned.
        SrxCopy.XCopy(target, obj, false);
      }
      catch (Exception e)
      {
        // Any failure is only written to the console; the target is then left unchanged or partly
        // updated, and the caller is not told.
        Console.WriteLine(e.Message);
      }
    }

  }

}
