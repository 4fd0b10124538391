using Newtonsoft.Json;

namespace SpacePewPew.Mapping.Data;

/// <summary>
/// Serialized parameters of a planet for the planet shader. Equal values compare equal, so equal planets batch together.
/// </summary>
[JsonObject(MemberSerialization.OptIn)]
public record PlanetShaderSettings
{
    /// <summary>
    /// Property to return the starting rotation, in degrees; null to take it from the time of day.
    /// </summary>
    [JsonProperty]
    public Vector2? StartingRotationAngle
    {
        get;
        set;
    }

    /// <summary>
    /// Property to return the factor applied to the planet size to give the atmosphere size.
    /// </summary>
    [JsonProperty(Required = Required.DisallowNull)]
    public Vector2 AtmosphereSizeDelta
    {
        get;
        set;
    } = Vector2.One;

    /// <summary>
    /// Initializes a new instance of the <see cref="PlanetShaderSettings"/> class.
    /// </summary>
    /// <param name="other">The settings to clone.</param>
    public PlanetShaderSettings(PlanetShaderSettings other)
    {
        StartingRotationAngle = other.StartingRotationAngle;
        AtmosphereSizeDelta = other.AtmosphereSizeDelta;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="PlanetShaderSettings"/> class.
    /// </summary>
    [JsonConstructor]
    public PlanetShaderSettings()
    {
    }
}
