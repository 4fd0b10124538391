using Newtonsoft.Json;

namespace SpacePewPew.Mapping.Data;

/// <summary>
/// Serialized data for the sprite of a planet.
/// </summary>
[JsonObject(MemberSerialization.OptIn)]
public class PlanetSpriteData
    : LitSpriteComponentData
{
    /// <summary>
    /// Property to return the texture whose array index and region hold the planet image.
    /// </summary>
    [JsonProperty(Required = Required.DisallowNull)]
    public TextureData DiffuseTexture
    {
        get;
        set;
    } = new();

    /// <summary>
    /// Property to return the name of the planet texture in the texture cache.
    /// </summary>
    [JsonProperty(Required = Required.DisallowNull)]
    public string TextureResource
    {
        get;
        set;
    } = string.Empty;

    /// <summary>
    /// Property to return the settings of the planet for the planet shader.
    /// </summary>
    [JsonProperty(Required = Required.DisallowNull)]
    public PlanetShaderSettings ShaderSettings
    {
        get;
        set;
    } = new();

    /// <summary>
    /// Initializes a new instance of the <see cref="PlanetSpriteData"/> class.
    /// </summary>
    /// <param name="other">The data to clone.</param>
    public PlanetSpriteData(PlanetSpriteData other)
        : base(other)
    {
        DiffuseTexture = new TextureData(other.DiffuseTexture);
        TextureResource = other.TextureResource;
        ShaderSettings = new PlanetShaderSettings(other.ShaderSettings);
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="PlanetSpriteData"/> class.
    /// </summary>
    [JsonConstructor]
    public PlanetSpriteData()
    {
    }
}
