/*
 * Converts a Vector3 to and from a JSON object with X, Y and Z values, which are written and read
 * as floats.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SpacePewPew.Converters;

/// <summary>
/// Reads and writes a <see cref="Vector3"/> as <c>{"X","Y","Z"}</c>.
/// </summary>
public class JsonVector3Converter
    : JsonConverter<Vector3>
{
    public override void WriteJson(JsonWriter writer, Vector3 value, JsonSerializer serializer) => new JObject
    {
        ["X"] = value.X,
        ["Y"] = value.Y,
        ["Z"] = value.Z
    }.WriteTo(writer);

    public override Vector3 ReadJson(JsonReader reader, Type objectType, Vector3 existingValue, bool hasExistingValue, JsonSerializer serializer)
    {
        JObject json = JObject.Load(reader);
        // Each key must be present, with its exact case, for its cast to a float to succeed.
        return new Vector3((float)json["X"]!, (float)json["Y"]!, (float)json["Z"]!);
    }
}
