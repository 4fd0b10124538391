using Newtonsoft.Json;

namespace SpacePewPew.Mapping.Data;

/// <summary>
/// A sprite component that can be affected by lights.
/// </summary>
[JsonObject(MemberSerialization.OptIn)]
public class LitSpriteComponentData
	: SpriteComponentData
{
	/// <summary>
	/// Property to return the path to the normal texture to apply to the animation.
	/// </summary>
	[JsonProperty]
	public TextureData? NormalTexture
	{
		get;
		set;
	}

	/// <summary>
	/// Property to return the path to the specular texture to apply to the animation.
	/// </summary>
	[JsonProperty]
	public TextureData? SpecularTexture
	{
		get;
		set;
	}

    /// <summary>
    /// Initializes a new instance of the <see cref="LitSpriteComponentData"/> class.
    /// </summary>
    /// <param name="other">The component to clone.</param>
    public LitSpriteComponentData(LitSpriteComponentData other)
        : base(other)
    {
	    // A texture is cloned only when the source has one, so a null normal or specular map stays
	    // null.
	    NormalTexture = other.NormalTexture is null ? null : new TextureData(other.NormalTexture);
	    SpecularTexture = other.SpecularTexture is null ? null : new TextureData(other.SpecularTexture);
	}

    /// <summary>
    /// Initializes a new instance of the <see cref="LitSpriteComponentData"/> class.
    /// </summary>
    [JsonConstructor]
    public LitSpriteComponentData()
    {
    }
}
