using Newtonsoft.Json;
using SpacePewPew.Entities;
using SpacePewPew.Renderers;

namespace SpacePewPew.Mapping.Data;

/// <summary>
/// The data transfer agent for a layer.
/// </summary>
[JsonObject(MemberSerialization.OptIn)]
public class MapLayerData :
    EntityData
{
    /// <summary>
    /// Property to return the name of the layer.
    /// </summary>
    [JsonProperty(Required = Required.Always)]
    public string Name
    {
        get;
        set;
    } = string.Empty;

    /// <summary>
    /// Property to return the optional render queues to draw during the batch renderer stage for each layer.
    /// </summary>
    [JsonProperty(Required = Required.Always)]
    public string[] Queues
    {
        // A new layer starts with 256 null queue slots and 16 null sub-layer slots, not empty
        // arrays.
        get;
        set;
    } = new string[RenderQueue.MaxRenderQueues];

	/// <summary>
	/// Property to return the list of sub layers for the user data layer.
	/// </summary>
    [JsonProperty(Required = Required.Always)]
	public MapSubLayerData[] SubLayers
	{
		get;
		set;
	} = new MapSubLayerData[MapLayer.MaxSubLayerCount];

	/// <summary>
	/// Initializes a new instance of the <see cref="MapLayerData"/> class.
	/// </summary>
	/// <param name="other">The other layer to copy.</param>
	public MapLayerData(MapLayerData other)
        : base(other)
    {
	    // Both arrays are deep-copied, and each sub layer is cloned. A null slot would throw here,
	    // because the MapSubLayerData copy constructor dereferences its argument.
	    Name = other.Name;
	    Queues = other.Queues.Length == 0 ? Array.Empty<string>() : new string[other.Queues.Length];
	    SubLayers = other.SubLayers.Length == 0 ? Array.Empty<MapSubLayerData>() : new MapSubLayerData[other.SubLayers.Length];

	    for (int i = 0; i < other.Queues.Length; ++i)
        {
            Queues[i] = other.Queues[i];
        }

        for (int i = 0; i < other.SubLayers.Length; ++i)
        {
            SubLayers[i] = new MapSubLayerData(other.SubLayers[i]);
        }
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="MapLayerData"/> class.
    /// </summary>
    [JsonConstructor]
    public MapLayerData()
    {
    }
}
