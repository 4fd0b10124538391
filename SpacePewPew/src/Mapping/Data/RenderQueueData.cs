using Newtonsoft.Json;
using SpacePewPew.Renderers;

namespace SpacePewPew.Mapping.Data;

/// <summary>
/// Serialized settings for a render queue.
/// </summary>
[JsonObject(MemberSerialization.OptIn)]
public class RenderQueueData
{
    /// <summary>
    /// Property to return the name of the queue.
    /// </summary>
    [JsonProperty(Required = Required.Always)]
    public string Name
    {
        get;
        set;
    } = string.Empty;

    /// <summary>
    /// Property to return whether the queue is enabled for rendering.
    /// </summary>
    [JsonProperty(Required = Required.DisallowNull)]
    public bool Enabled
    {
        get;
        set;
    } = true;

    /// <summary>
    /// Property to return whether the renderers wait to submit the queue for rendering until all queues are processed.
    /// </summary>
    [JsonProperty(Required = Required.DisallowNull)]
    public bool Deferred
    {
        get;
        set;
    }

    /// <summary>
    /// Property to return the blending mode for the queue.
    /// </summary>
    [JsonProperty(Required = Required.DisallowNull)]
    public BlendModes BlendingMode
    {
        get;
        set;
    } = BlendModes.AlphaBlend;

    /// <summary>
    /// Property to return the names of the post process effects to run on the queue, in order.
    /// </summary>
    [JsonProperty(Required = Required.DisallowNull)]
    public string[] PostProcessEffects
    {
        get;
        set;
    } = [];

    /// <summary>
    /// Initializes a new instance of the <see cref="RenderQueueData"/> class.
    /// </summary>
    [JsonConstructor]
    public RenderQueueData()
    {
    }
}
