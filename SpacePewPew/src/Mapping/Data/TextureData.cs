using Newtonsoft.Json;
using RectangleF = SharpDX.RectangleF;

namespace SpacePewPew.Mapping.Data;

/// <summary>
/// Serialized data for a texture: an index into the sprite's texture array and an optional region (texel units).
/// </summary>
[JsonObject(MemberSerialization.OptIn)]
public class TextureData
{
    /// <summary>
    /// Property to return the index of the texture in the texture array of the sprite.
    /// </summary>
    [JsonProperty(Required = Required.DisallowNull)]
    public int ArrayIndex
    {
        get;
        set;
    }

    /// <summary>
    /// Property to return the optional region of the texture, in texel units.
    /// </summary>
    [JsonProperty]
    public RectangleF? Region
    {
        get;
        set;
    }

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
