using Gorgon.Graphics;
using Newtonsoft.Json;
using SpacePewPew.Entities;

namespace SpacePewPew.Mapping.Data;

/// <summary>
/// Serialized data for a map.
/// </summary>
[JsonObject(MemberSerialization.OptIn)]
public class MapData
{
    /// <summary>
    /// The current version of a map.
    /// </summary>
    public static readonly Version CurrentVersion = new Version(1, 0);

    /// <summary>
    /// Property to return the stored version of the file as a string.
    /// </summary>
    [JsonProperty(PropertyName = nameof(Version), Required = Required.Always)]
    private string VersionString
    {
	    // The version is stored as a "major.minor" string under the JSON name "Version". For
	    // example, CurrentVersion 1.0 is written as "1.0".
	    get;
	    set;
    } = CurrentVersion.ToString(2);

    /// <summary>
    /// Property to return the file format version.
    /// </summary>
    [JsonIgnore]
    public Version Version
    {
	    get
	    {
		    // The version is parsed lazily on first read and cached. An unparsable string falls
		    // back to CurrentVersion without throwing.
		    if ((_version is null)
			    && (!System.Version.TryParse(VersionString, out _version)))
            {
			    _version = CurrentVersion;
		    }

		    return _version;
	    }
	    set
	    {
		    if (value is null)
            {
			    // Assigning null resets both the cache and the stored string to the current
			    // version, so the getter never returns null.
			    _version = null;
			    VersionString = CurrentVersion.ToString(2);
			    return;
		    }

		    _version = value;
		    // The string is rewritten together with the cache so that saving emits the new value.
		    // ToString(2) drops any build and revision numbers.
		    VersionString = value.ToString(2);
	    }
    }

    /// <summary>
    /// Property to return the list of render queues registered with the map.
    /// </summary>
    [JsonProperty(Required = Required.Always)]
    public RenderQueueData[] RenderQueues
    {
	    get;
	    set;
    } = Array.Empty<RenderQueueData>();

    /// <summary>
    /// Property to return the color used to clear the map.
    /// </summary>
    [JsonProperty(Required = Required.Always)]
    public GorgonColor AmbientColor
    {
	    get;
	    set;
    } = GorgonColor.Black;

    /// <summary>
    /// Property to return the list of Star instances.
    /// </summary>
    [JsonProperty(Required = Required.DisallowNull)]
    public IReadOnlyList<EntityInstanceData<StarData>> StarEntityInstances
    {
	    // The instance lists default to empty arrays and are DisallowNull, so a JSON null fails to
	    // load, while an absent list is left empty.
	    get;
	    set;
    } = Array.Empty<EntityInstanceData<StarData>>();

    /// <summary>
    /// Property to return the list of Planet instances.
    /// </summary>
    [JsonProperty(Required = Required.DisallowNull)]
    public IReadOnlyList<EntityInstanceData<PlanetData>> PlanetEntityInstances
    {
	    get;
	    set;
    } = Array.Empty<EntityInstanceData<PlanetData>>();

	/// <summary>
	/// Property to return the list of Ship instances.
	/// </summary>
	[JsonProperty(Required = Required.DisallowNull)]
	public IReadOnlyList<ShipInstanceData> ShipEntityInstances
	{
		get;
		set;
	} = Array.Empty<ShipInstanceData>();

	/// <summary>
	/// Property to return the list of GUI instances.
	/// </summary>
	[JsonProperty(Required = Required.DisallowNull)]
	public IReadOnlyList<EntityInstanceData<GuiData>> GuiEntityInstances
	{
		get;
		set;
	} = Array.Empty<EntityInstanceData<GuiData>>();

	/// <summary>
	/// Property to return the list of Sprite instances.
	/// </summary>
	[JsonProperty(Required = Required.DisallowNull)]
	public IReadOnlyList<EntityInstanceData<SpriteEntityData>> SpriteEntityInstances
	{
		get;
		set;
	} = Array.Empty<EntityInstanceData<SpriteEntityData>>();

	/// <summary>
	/// Property to return the name of the main camera for the map.
	/// </summary>
	[JsonProperty(Required = Required.DisallowNull)]
	public string MainCamera
	{
		get;
		set;
	} = string.Empty;

	/// <summary>
	/// Property to return the list of camera data.
	/// </summary>
	[JsonProperty(Required = Required.DisallowNull)]
	public IReadOnlyList<CameraData> Cameras
	{
		get;
		set;
	} = Array.Empty<CameraData>();

	/// <summary>
	/// Property to return the list of light data.
	/// </summary>
	[JsonProperty(Required = Required.DisallowNull)]
	public IReadOnlyList<LightData> Lights
	{
		get;
		set;
	} = Array.Empty<LightData>();

	/// <summary>
	/// Property to return the list of map layers.
	/// </summary>
	[JsonProperty(Required = Required.DisallowNull)]
	public IReadOnlyList<MapLayerData> Layers
	{
		get;
		set;
	} = Array.Empty<MapLayerData>();

    /// <summary>
    /// Property to return the display name of the map.
    /// </summary>
    [JsonProperty(Required = Required.Always)]
    public string DisplayName
    {
	    get;
	    set;
    } = string.Empty;

	/// <summary>
	/// This cache is not updated when JSON sets VersionString directly, so it must remain null
	/// until the first read after loading.
	/// </summary>
	private Version? _version;
}
