using Gorgon.Graphics;
using Newtonsoft.Json;

namespace SpacePewPew.Converters;

/// <summary>
/// Reads and writes a <see cref="BufferFormat"/> as the name of the format.
/// </summary>
public class JsonBufferFormatConverter
    : JsonConverter<BufferFormat>
{
    public override void WriteJson(JsonWriter writer, BufferFormat value, JsonSerializer serializer) => writer.WriteValue(value.ToString());

    public override BufferFormat ReadJson(JsonReader reader, Type objectType, BufferFormat existingValue, bool hasExistingValue, JsonSerializer serializer) =>
        (BufferFormat)Enum.Parse(typeof(BufferFormat), (string)reader.Value!);
}
