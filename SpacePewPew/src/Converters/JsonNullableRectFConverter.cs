/*
 * Handles an optional SharpDX RectangleF. No value becomes a JSON null, and a present one uses the
 * X, Y, Width, Height object format of JsonSharpDxRectConverter.
 */
using Newtonsoft.Json;
using RectangleF = SharpDX.RectangleF;

namespace SpacePewPew.Converters;

/// <summary>
/// Reads and writes a nullable SharpDX <see cref="RectangleF"/> as <c>{"X","Y","Width","Height"}</c> or <c>null</c>.
/// </summary>
public class JsonNullableRectFConverter
    : JsonConverter<RectangleF?>
{
    public override void WriteJson(JsonWriter writer, RectangleF? value, JsonSerializer serializer)
    {
        if (value is null)
        {
            writer.WriteNull();
            return;
        }

        JsonSharpDxRectConverter.Write(writer, value.Value);
    }

    /// <summary>
    /// The null token is checked first, which keeps it away from the object reader.
    /// </summary>
    public override RectangleF? ReadJson(JsonReader reader, Type objectType, RectangleF? existingValue, bool hasExistingValue, JsonSerializer serializer) =>
        reader.TokenType == JsonToken.Null ? null : JsonSharpDxRectConverter.Read(reader);
}
