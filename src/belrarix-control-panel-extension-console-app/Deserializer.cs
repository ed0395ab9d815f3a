using Newtonsoft.Json;
using System;
using System.Text;

namespace quasazo
{
  public static class Deserializer
  {
    public static T Deserialize<T>(Object o)
    {
      try
      {
        string serializedObj = JsonConvert.SerializeObject(o);
        T deserializedObj = JsonConvert.DeserializeObject<T>(serializedObj);
        return deserializedObj;
      }
      catch (Exception ex)
      {
        throw new Exception("Unable to deserialize data. Error: " + ex.Message);
      }
    }

    private static StringBuilder sb = new StringBuilder();
  }
}
