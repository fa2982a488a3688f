/*
 * Delegates that write an object to a JsonWriter; the generic form takes a typed object.
 */
namespace LitJson
{
    internal delegate void ExporterFunc(object obj, JsonWriter writer);

    public delegate void ExporterFunc<T>(T obj, JsonWriter writer);
}
