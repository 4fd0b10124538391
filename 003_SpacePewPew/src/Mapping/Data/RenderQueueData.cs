using Newtonsoft.Json;
using SpacePewPew.Renderers;

namespace SpacePewPew.Mapping.Data;

/// <summary>
/// Serialized settings for a render queue.
/// </summary>
[JsonObject(MemberSerialization.OptIn)]
public class RenderQueueData
{
    [JsonProperty(Required = Required.Always)]
    public string Name { get; set; } = string.Empty;

    [JsonProperty(Required = Required.DisallowNull)]
    public bool Enabled { get; set; } = true;

    [JsonProperty(Required = Required.DisallowNull)]
    public bool Deferred { get; set; }

    [JsonProperty(Required = Required.DisallowNull)]
    public BlendModes BlendingMode { get; set; } = BlendModes.AlphaBlend;

    [JsonProperty(Required = Required.DisallowNull)]
    public string[] PostProcessEffects { get; set; } = [];

    /// <summary>
    /// Initializes a new instance of the <see cref="RenderQueueData"/> class.
    /// </summary>
    [JsonConstructor]
    public RenderQueueData()
    {
    }
}
