using Newtonsoft.Json;

namespace SpacePewPew.Mapping.Data;

/// <summary>
/// Serialized data for the glow map of a planet.
/// </summary>
[JsonObject(MemberSerialization.OptIn)]
public class PlanetGlowMapData
    : SpriteComponentData
{
    /// <summary>
    /// Property to return the strength of the glow; multiplies the tint.
    /// </summary>
    [JsonProperty(Required = Required.DisallowNull)]
    public float Strength
    {
        get;
        set;
    } = 1.0f;

    /// <summary>
    /// Property to return the texture whose array index holds the glow map.
    /// </summary>
    [JsonProperty(Required = Required.DisallowNull)]
    public TextureData DiffuseTexture
    {
        get;
        set;
    } = new();

    /// <summary>
    /// Initializes a new instance of the <see cref="PlanetGlowMapData"/> class.
    /// </summary>
    /// <param name="other">The data to clone.</param>
    public PlanetGlowMapData(PlanetGlowMapData other)
        : base(other)
    {
        Strength = other.Strength;
        DiffuseTexture = new TextureData(other.DiffuseTexture);
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="PlanetGlowMapData"/> class.
    /// </summary>
    [JsonConstructor]
    public PlanetGlowMapData()
    {
    }
}
