using Gorgon.Graphics;
using Newtonsoft.Json;
using SpacePewPew.Renderers;
using RectangleF = SharpDX.RectangleF;

namespace SpacePewPew.Mapping.Data;

/// <summary>
/// Serialized data for a sub layer.
/// </summary>
[JsonObject(MemberSerialization.OptIn)]
public class MapSubLayerData
{
    /// <summary>
    /// Property to return the name of the texture (or textures) to use for this sub layer.
    /// </summary>
    [JsonProperty(Required = Required.Always)]
    public string TextureResource
    {
	    get;
	    set;
    } = string.Empty;

	/// <summary>
	/// Property to return the rectangle indicating the map region.
	/// </summary>
	[JsonProperty(Required = Required.Always)]
	public RectangleF TextureRegion
	{
		// The rectangle is read and written through the SharpDX rect converter registered by
		// VfsMapLoader.
		get;
		set;
	}

	/// <summary>
	/// Property to return the texture array index.
	/// </summary>
	[JsonProperty(Required = Required.Always)]
	public int TextureArrayIndex
	{
		get;
		set;
	}

	/// <summary>
	/// Property to return the tint applied to this map layer.
	/// </summary>
	[JsonProperty(Required = Required.DisallowNull)]
	public GorgonColor Tint
	{
	    get;
	    set;
    } = GorgonColor.White;

	/// <summary>
	/// Property to return the blending mode for the user data layer.
	/// </summary>
	[JsonProperty(Required = Required.Always)]
	public BlendModes BlendingMode
	{
	    get;
	    set;
    } = BlendModes.AlphaBlend;

	/// <summary>
	/// Property to return the clear color for the layer.
	/// </summary>
	[JsonProperty]
	public GorgonColor? ClearColor
	{
	    // The clear color and depth writing are nullable, so a null value means the layer does not
	    // set them.
	    get;
	    set;
	}

	/// <summary>
	/// Property to return whether to enable writing to the depth buffer or not.
	/// </summary>
	[JsonProperty]
	public bool? WriteDepth
	{
	    get;
	    set;
	}

    /// <summary>
    /// Initializes a new instance of the <see cref="MapSubLayerData"/> class.
    /// </summary>
    /// <param name="other">The sub layer to clone.</param>
    public MapSubLayerData(MapSubLayerData other)
    {
	    // All fields are value types, nullable types or strings, so this member-by-member copy
	    // leaves the clone fully separate from the source.
	    TextureResource = other.TextureResource;
	    TextureRegion = other.TextureRegion;
	    TextureArrayIndex = other.TextureArrayIndex;
	    ClearColor = other.ClearColor;
        Tint = other.Tint;
        BlendingMode = other.BlendingMode;
        WriteDepth = other.WriteDepth;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="MapSubLayerData"/> class.
    /// </summary>
    [JsonConstructor]
    public MapSubLayerData()
    {
    }
}
