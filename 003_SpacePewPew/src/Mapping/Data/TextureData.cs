using Newtonsoft.Json;
using RectangleF = SharpDX.RectangleF;

namespace SpacePewPew.Mapping.Data;

/// <summary>
/// Serialized data for a texture: an index into the sprite's texture array and an optional region (texel units).
/// </summary>
[JsonObject(MemberSerialization.OptIn)]
public class TextureData
{
    [JsonProperty(Required = Required.DisallowNull)]
    public int ArrayIndex { get; set; }

    [JsonProperty]
    public RectangleF? Region { get; set; }

    /// <summary>
    /// Initializes a new instance of the <see cref="TextureData"/> class.
    /// </summary>
    /// <param name="other">The texture data to clone.</param>
    public TextureData(TextureData other)
    {
        ArrayIndex = other.ArrayIndex;
        Region = other.Region;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="TextureData"/> class.
    /// </summary>
    [JsonConstructor]
    public TextureData()
    {
    }
}
