// Stand-in for the JsonFx.Json library: the game only imports the namespace and calls nothing in it.
namespace JsonFx.Json
{
    public class JsonReader { }
}
