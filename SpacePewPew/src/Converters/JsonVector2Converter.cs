/*
 * Converts a Vector2 to and from a JSON object with an X and a Y value.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SpacePewPew.Converters;

/// <summary>
/// Reads and writes a <see cref="Vector2"/> as <c>{"X","Y"}</c>.
/// </summary>
public class JsonVector2Converter
    : JsonConverter<Vector2>
{
    public override void WriteJson(JsonWriter writer, Vector2 value, JsonSerializer serializer) => new JObject
    {
        ["X"] = value.X,
        ["Y"] = value.Y
    }.WriteTo(writer);

    public override Vector2 ReadJson(JsonReader reader, Type objectType, Vector2 existingValue, bool hasExistingValue, JsonSerializer serializer)
    {
        // The reader must sit on the start of the object, and loading it whole consumes the object
        // up to its closing token.
        JObject json = JObject.Load(reader);
        return new Vector2((float)json["X"]!, (float)json["Y"]!);
    }
}
