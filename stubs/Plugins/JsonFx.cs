// Stand-in for the JsonFx.Json library: the game only imports the namespace, so it holds one small reader.
namespace JsonFx.Json
{
    public class JsonReader
    {
        public object Read(string input) { return Facebook.MiniJSON.Json.Deserialize(input); }
    }
}
