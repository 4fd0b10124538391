using Newtonsoft.Json;

namespace SpacePewPew.Mapping.Data;

/// <summary>
/// Serialized data for a planetary body.
/// </summary>
[JsonObject(MemberSerialization.OptIn)]
public class PlanetData
    : EntityData
{
	/// <summary>
	/// Property to return the component data that handles radar draws for the <see cref="Planet"/>.
	/// </summary>
	[JsonProperty(Required = Required.Always)]
	public PlanetRadarData Radar
	{
		// Radar and PlanetSprite have getters only, so they can be assigned only in a constructor
		// and are always present.
		get;
	} = new();

	/// <summary>
	/// Property to return the component data that handles draws of the <see cref="Planet"/> sprite.
	/// </summary>
	[JsonProperty(Required = Required.Always)]
	public PlanetSpriteData PlanetSprite
	{
		get;
	} = new();

	/// <summary>
	/// Property to return the optional component data that handles draws of the <see cref="Planet"/> atmosphere.
	/// </summary>
	[JsonProperty]
    public SpriteComponentData? AtmosphereSprite
    {
	    get;
	    set;
    }

	/// <summary>
	/// Property to return the optional component data that handles draws of the <see cref="Planet"/> ring.
	/// </summary>
	[JsonProperty]
	public PlanetRingData? PlanetRingSprite
	{
		get;
		set;
	}

	/// <summary>
	/// Property to return the optional planet glow map data.
	/// </summary>
	[JsonProperty]
	public PlanetGlowMapData? PlanetGlowMap
	{
		get;
		set;
	}

    /// <summary>
    /// Initializes a new instance of the <see cref="PlanetData"/> class.
    /// </summary>
    /// <param name="other">The data object to clone.</param>
    public PlanetData(PlanetData other)
        : base(other)
    {
	    // The required components are always cloned; the optional ones are cloned only when
	    // present and otherwise stay null.
	    Radar = new PlanetRadarData(other.Radar);
	    PlanetSprite = new PlanetSpriteData(other.PlanetSprite);
	    AtmosphereSprite = other.AtmosphereSprite is null ? null : new SpriteComponentData(other.AtmosphereSprite);

	    PlanetRingSprite = other.PlanetRingSprite is null ? null : new PlanetRingData(other.PlanetRingSprite);

	    PlanetGlowMap = other.PlanetGlowMap is null ? null : new PlanetGlowMapData(other.PlanetGlowMap);
	}

	/// <summary>
	/// Initializes a new instance of the <see cref="PlanetData"/> class.
	/// </summary>
	[JsonConstructor]
    public PlanetData()
    {
    }
}
