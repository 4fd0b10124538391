using Newtonsoft.Json;
using SpacePewPew.Renderers;

namespace SpacePewPew.Converters;

/// <summary>
/// Reads and writes a <see cref="BlendModes"/> value as its description ("Additive", "Modulated", "Premultiplied", "None").
/// </summary>
public class JsonBlendModeConverter
    : JsonConverter<BlendModes>
{
    public override void WriteJson(JsonWriter writer, BlendModes value, JsonSerializer serializer) => writer.WriteValue(value.GetDescription());

    public override BlendModes ReadJson(JsonReader reader, Type objectType, BlendModes existingValue, bool hasExistingValue, JsonSerializer serializer) =>
        ((string)reader.Value!).GetBlendMode();
}
