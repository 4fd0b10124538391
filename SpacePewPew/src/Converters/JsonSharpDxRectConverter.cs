/*
 * Converts a SharpDX RectangleF to and from a JSON object keyed X, Y, Width and Height. The static
 * Write and Read also serve the nullable rectangle converter.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RectangleF = SharpDX.RectangleF;

namespace SpacePewPew.Converters;

/// <summary>
/// Reads and writes a SharpDX <see cref="RectangleF"/> as <c>{"X","Y","Width","Height"}</c>.
/// </summary>
public class JsonSharpDxRectConverter
    : JsonConverter<RectangleF>
{
    internal static void Write(JsonWriter writer, RectangleF value) => new JObject
    {
        ["X"] = value.X,
        ["Y"] = value.Y,
        ["Width"] = value.Width,
        ["Height"] = value.Height
    }.WriteTo(writer);

    internal static RectangleF Read(JsonReader reader)
    {
        JObject json = JObject.Load(reader);
        // Keys match by exact case, and all four must be present for their float casts to succeed.
        return new RectangleF((float)json["X"]!, (float)json["Y"]!, (float)json["Width"]!, (float)json["Height"]!);
    }

    public override void WriteJson(JsonWriter writer, RectangleF value, JsonSerializer serializer) => Write(writer, value);

    public override RectangleF ReadJson(JsonReader reader, Type objectType, RectangleF existingValue, bool hasExistingValue, JsonSerializer serializer) => Read(reader);
}
