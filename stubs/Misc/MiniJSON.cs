// Stand-in for MiniJSON (the public-domain JSON helper bundled with Unity projects): JsonEncode writes a Hashtable,
// dictionary, list or plain value as JSON, handing on to Newtonsoft.Json.
using Newtonsoft.Json;

public static class MiniJSON
{
    public static string JsonEncode(object json) => JsonConvert.SerializeObject(json);
}
