/*
 * Handles an optional GorgonColor. No value becomes a JSON null, and any other value goes through
 * the R, G, B, A object format of JsonGorgonColorConverter.
 */
using Gorgon.Graphics;
using Newtonsoft.Json;

namespace SpacePewPew.Converters;

/// <summary>
/// Reads and writes a nullable <see cref="GorgonColor"/> as <c>{"R","G","B","A"}</c> or <c>null</c>.
/// </summary>
public class JsonGorgonNullableColorConverter
    : JsonConverter<GorgonColor?>
{
    public override void WriteJson(JsonWriter writer, GorgonColor? value, JsonSerializer serializer)
    {
        if (value is null)
        {
            writer.WriteNull();
            return;
        }

        JsonGorgonColorConverter.Write(writer, value.Value);
    }

    /// <summary>
    /// A null token gives back no color, so it never reaches the object parser.
    /// </summary>
    public override GorgonColor? ReadJson(JsonReader reader, Type objectType, GorgonColor? existingValue, bool hasExistingValue, JsonSerializer serializer) =>
        reader.TokenType == JsonToken.Null ? null : JsonGorgonColorConverter.Read(reader);
}
