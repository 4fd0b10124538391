/*
 * Converts a GorgonColor to and from a JSON object keyed R, G, B and A. The static Write and Read
 * are also used by the nullable color converter, so both converters write the same shape.
 */
using Gorgon.Graphics;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SpacePewPew.Converters;

/// <summary>
/// Reads and writes a <see cref="GorgonColor"/> as <c>{"R","G","B","A"}</c>.
/// </summary>
public class JsonGorgonColorConverter
    : JsonConverter<GorgonColor>
{
    internal static void Write(JsonWriter writer, GorgonColor value) => new JObject
    {
        ["R"] = value.Red,
        ["G"] = value.Green,
        ["B"] = value.Blue,
        ["A"] = value.Alpha
    }.WriteTo(writer);

    internal static GorgonColor Read(JsonReader reader)
    {
        // Loading the whole object leaves the reader on its closing token, which is where Json.NET
        // expects ReadJson to stop.
        JObject json = JObject.Load(reader);
        return new GorgonColor((float)json["R"]!, (float)json["G"]!, (float)json["B"]!, (float)json["A"]!);
    }

    public override void WriteJson(JsonWriter writer, GorgonColor value, JsonSerializer serializer) => Write(writer, value);

    public override GorgonColor ReadJson(JsonReader reader, Type objectType, GorgonColor existingValue, bool hasExistingValue, JsonSerializer serializer) => Read(reader);
}
