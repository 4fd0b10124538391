using Newtonsoft.Json;

namespace SpacePewPew.Mapping.Data;

/// <summary>
/// Serialized data for a ship instance on a map.
/// </summary>
[JsonObject(MemberSerialization.OptIn)]
public class ShipInstanceData
    : EntityInstanceData<ShipData>
{
    /// <summary>
    /// Initializes a new instance of the <see cref="ShipInstanceData"/> class.
    /// </summary>
    [JsonConstructor]
    public ShipInstanceData()
    {
    }
}
