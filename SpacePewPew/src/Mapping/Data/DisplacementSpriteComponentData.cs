using System.Numerics;
using Newtonsoft.Json;

namespace SpacePewPew.Mapping.Data;

/// <summary>
/// A sprite component that can be displaced.
/// </summary>
[JsonObject(MemberSerialization.OptIn)]
public class DisplacementSpriteComponentData
    : SpriteComponentData
{
    /// <summary>
    /// Property to return the strength of the distortion.
    /// </summary>
    [JsonProperty(Required = Required.DisallowNull)]
    public float Strength
    {
	    // Strength defaults to 0.5 when it is absent from JSON. ChromaticAberrationScale defaults
	    // to (1, 0), which scales along X only.
	    get;
	    set;
    } = 0.5f;

	/// <summary>
	/// Property to return the scale applied to chromatic aberration when panning around the world.
	/// </summary>
    [JsonProperty(Required = Required.DisallowNull)]
	public Vector2 ChromaticAberrationScale
	{
		get;
		set;
	} = new(1, 0);

    /// <summary>
    /// Initializes a new instance of the <see cref="DisplacementSpriteComponentData"/> class.
    /// </summary>
    /// <param name="other">The component to clone.</param>
    public DisplacementSpriteComponentData(DisplacementSpriteComponentData other)
        : base(other)
    {
	    // The base constructor has already copied the sprite component fields; only the
	    // displacement values are copied here.
	    Strength = other.Strength;
	    ChromaticAberrationScale = other.ChromaticAberrationScale;
	}


    /// <summary>
    /// Initializes a new instance of the <see cref="DisplacementSpriteComponentData"/> class.
    /// </summary>
    [JsonConstructor]
    public DisplacementSpriteComponentData()
    {
    }
}
