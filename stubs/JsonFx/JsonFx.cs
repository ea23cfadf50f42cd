// Stand-in for the JsonFx library, which the package registry does not serve. It holds only the two
// calls that LordeVio makes and hands the work on to System.Text.Json. Reading gives
// Dictionary<string, object> for objects, object[] for arrays, and string, bool, int, long or double.
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;

namespace JsonFx.Json
{
    public static class JsonWriter
    {
        public static string Serialize(object value)
        {
            return JsonSerializer.Serialize(value);
        }
    }

    public static class JsonReader
    {
        public static T Deserialize<T>(string json)
        {
            using (JsonDocument document = JsonDocument.Parse(json))
            {
                return (T)ToObject(document.RootElement);
            }
        }

        private static object ToObject(JsonElement element)
        {
            switch (element.ValueKind)
            {
                case JsonValueKind.Object:
                    return element.EnumerateObject().ToDictionary(property => property.Name, property => ToObject(property.Value));
                case JsonValueKind.Array:
                    return element.EnumerateArray().Select(ToObject).ToArray();
                case JsonValueKind.String:
                    return element.GetString();
                case JsonValueKind.True:
                case JsonValueKind.False:
                    return element.GetBoolean();
                case JsonValueKind.Number:
                    int intValue;
                    long longValue;
                    if (element.TryGetInt32(out intValue))
                    {
                        return intValue;
                    }
                    if (element.TryGetInt64(out longValue))
                    {
                        return longValue;
                    }
                    return element.GetDouble();
                default:
                    return null;
            }
        }
    }
}
