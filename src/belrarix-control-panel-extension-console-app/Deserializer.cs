/*
 * Converts a loosely typed object, such as parsed JSON, into T by serializing it to JSON text and
 * deserializing that text.
 */
using Newtonsoft.Json;
using System;

namespace quasazo
{
  public static class Deserializer
  {
    public static T Deserialize<T>(Object o)
    {
      try
      {
        string serializedObj = JsonConvert.SerializeObject(o);
        return JsonConvert.DeserializeObject<T>(serializedObj);
      }
      catch (Exception ex)
      {
        throw new Exception("Unable to deserialize data. Error: " + ex.Message);
      }
    }
  }
}
