using Newtonsoft.Json;

namespace SpacePewPew.Mapping.Data;

/// <summary>
/// Serialized data for a star.
/// </summary>
[JsonObject(MemberSerialization.OptIn)]
public class StarData
    : SpriteEntityData
{
    /// <summary>
    /// Initializes a new instance of the <see cref="StarData"/> class.
    /// </summary>
    /// <param name="other">The data to clone.</param>
    public StarData(StarData other)
        : base(other)
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="StarData"/> class.
    /// </summary>
    [JsonConstructor]
    public StarData()
    {
    }
}
