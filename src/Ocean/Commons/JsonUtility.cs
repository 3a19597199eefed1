/*
 * Wraps Newtonsoft.Json. ToObj swallows any deserialization failure and returns default,
 * DeserializeFromJsonString lets the failure throw, and both serialize methods produce the same
 * string.
 */
using System;
using Newtonsoft.Json;

namespace Ocean.Commons
{
    public static class JsonUtility
    {
        /// <summary>Deserializes; null (default) when the text is not JSON of T.</summary>
        public static T ToObj<T>(string json)
        {
            try
            {
                return JsonConvert.DeserializeObject<T>(json);
            }
            catch (Exception)
            {
                // Returns null for reference types and zero-like values for value types, so
                // callers cannot tell bad input apart from a JSON null.
                return default;
            }
        }

        /// <summary>Deserializes; throws on malformed JSON.</summary>
        public static T DeserializeFromJsonString<T>(string json)
        {
            return JsonConvert.DeserializeObject<T>(json);
        }

        public static string ToJson(object obj)
        {
            return JsonConvert.SerializeObject(obj);
        }

        public static string SerializeToString(object obj)
        {
            return ToJson(obj);
        }
    }
}
