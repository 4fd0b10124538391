using Newtonsoft.Json;

namespace SpacePewPew.Mapping.Data;

/// <summary>
/// Serialized data for the ring of a planet.
/// </summary>
[JsonObject(MemberSerialization.OptIn)]
public class PlanetRingData
    : LitSpriteComponentData
{
    /// <summary>
    /// Property to return the angle for the ring.
    /// </summary>
    [JsonProperty(Required = Required.DisallowNull)]
    public float Angle
    {
        get;
        set;
    }

    /// <summary>
    /// Property to return the offsets of the upper corners, as fractions of the planet size.
    /// </summary>
    [JsonProperty(Required = Required.DisallowNull)]
    public Vector2 UpperSpriteCorners
    {
        get;
        set;
    }

    /// <summary>
    /// Property to return the offsets of the lower corners, as fractions of the planet size.
    /// </summary>
    [JsonProperty(Required = Required.DisallowNull)]
    public Vector2 LowerSpriteCorners
    {
        get;
        set;
    }

    /// <summary>
    /// Property to return the relative scale of the ring.
    /// </summary>
    [JsonProperty(Required = Required.DisallowNull)]
    public float RelativeScale
    {
        get;
        set;
    } = 1.0f;

    /// <summary>
    /// Initializes a new instance of the <see cref="PlanetRingData"/> class.
    /// </summary>
    /// <param name="other">The data to clone.</param>
    public PlanetRingData(PlanetRingData other)
        : base(other)
    {
        Angle = other.Angle;
        UpperSpriteCorners = other.UpperSpriteCorners;
        LowerSpriteCorners = other.LowerSpriteCorners;
        RelativeScale = other.RelativeScale;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="PlanetRingData"/> class.
    /// </summary>
    [JsonConstructor]
    public PlanetRingData()
    {
    }
}
