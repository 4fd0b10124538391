using Gorgon.Graphics;
using Newtonsoft.Json;
using SharpDX;
using SpacePewPew.Renderers;

namespace SpacePewPew.Mapping.Data;

/// <summary>
/// Serialized data for a sprite component.
/// </summary>
[JsonObject(MemberSerialization.OptIn)]
public class SpriteComponentData
{
    /// <summary>
    /// Property to return the name of the sprite resource in the sprite cache.
    /// </summary>
    [JsonProperty(Required = Required.DisallowNull)]
    public string SpriteResource
    {
        get;
        set;
    } = string.Empty;

    /// <summary>
    /// Property to return the name of the effect used to draw the sprite; empty for none.
    /// </summary>
    [JsonProperty(Required = Required.DisallowNull)]
    public string Shader
    {
        get;
        set;
    } = string.Empty;

    /// <summary>
    /// Property to return the rendering queues for the sprite.
    /// </summary>
    [JsonProperty(Required = Required.DisallowNull)]
    public string[] Queues
    {
        get;
        set;
    } = [];

    /// <summary>
    /// Property to return the blending mode used when rendering the sprite.
    /// </summary>
    [JsonProperty(Required = Required.DisallowNull)]
    public BlendModes BlendMode
    {
        get;
        set;
    } = BlendModes.AlphaBlend;

    /// <summary>
    /// Property to return whether the sprite is rendered in order with other depth sprites or not.
    /// </summary>
    [JsonProperty(Required = Required.DisallowNull)]
    public bool RenderDepth
    {
        get;
        set;
    }

    /// <summary>
    /// Property to return the size of the sprite; null for the size of the loaded sprite.
    /// </summary>
    [JsonProperty]
    public Size2? Size
    {
        get;
        set;
    }

    /// <summary>
    /// Property to return the color to tint the sprite with when rendering.
    /// </summary>
    [JsonProperty(Required = Required.DisallowNull)]
    public GorgonColor Tint
    {
        get;
        set;
    } = GorgonColor.White;

    /// <summary>
    /// Property to return the rendering Z order for the sprite, from 0 to 63.
    /// </summary>
    [JsonProperty(Required = Required.DisallowNull)]
    public int ZOrder
    {
        get;
        set;
    }

    /// <summary>
    /// Property to return whether the component is active or not.
    /// </summary>
    [JsonProperty(Required = Required.DisallowNull)]
    public bool Active
    {
        get;
        set;
    } = true;

    /// <summary>
    /// Initializes a new instance of the <see cref="SpriteComponentData"/> class.
    /// </summary>
    /// <param name="other">The component data to clone.</param>
    public SpriteComponentData(SpriteComponentData other)
    {
        SpriteResource = other.SpriteResource;
        Shader = other.Shader;
        Queues = [.. other.Queues];
        BlendMode = other.BlendMode;
        RenderDepth = other.RenderDepth;
        Size = other.Size;
        Tint = other.Tint;
        ZOrder = other.ZOrder;
        Active = other.Active;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="SpriteComponentData"/> class.
    /// </summary>
    [JsonConstructor]
    public SpriteComponentData()
    {
    }
}
