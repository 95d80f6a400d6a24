// Stand-in for the PlayFab SDK's JSON helpers, handed on to Newtonsoft.Json.
using System.Collections.Generic;
using Newtonsoft.Json;

namespace PlayFab.Json
{
    // Cloud script results arrive as one of these: a name -> value map.
    public class JsonObject : Dictionary<string, object>
    {
    }

    public static class JsonWrapper
    {
        public static T DeserializeObject<T>(string json)
        {
            return string.IsNullOrEmpty(json) ? default(T) : JsonConvert.DeserializeObject<T>(json);
        }
    }
}
