using Gorgon.Graphics;
using Newtonsoft.Json;

namespace SpacePewPew.Mapping.Data;

/// <summary>
/// Serialized data for the radar blip of a planet.
/// </summary>
[JsonObject(MemberSerialization.OptIn)]
public class PlanetRadarData
{
    /// <summary>
    /// Property to return the size of the blip, in pixels.
    /// </summary>
    [JsonProperty(Required = Required.DisallowNull)]
    public int IconSize
    {
        get;
        set;
    } = 16;

    /// <summary>
    /// Property to return the color of the blip on the radar.
    /// </summary>
    [JsonProperty(Required = Required.DisallowNull)]
    public GorgonColor Color
    {
        get;
        set;
    } = GorgonColor.White;

    /// <summary>
    /// Initializes a new instance of the <see cref="PlanetRadarData"/> class.
    /// </summary>
    /// <param name="other">The data to clone.</param>
    public PlanetRadarData(PlanetRadarData other)
    {
        IconSize = other.IconSize;
        Color = other.Color;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="PlanetRadarData"/> class.
    /// </summary>
    [JsonConstructor]
    public PlanetRadarData()
    {
    }
}
