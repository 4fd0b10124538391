using Newtonsoft.Json;

namespace SpacePewPew.Mapping.Data;

/// <summary>
/// Serialized data for a GUI entity.
/// </summary>
[JsonObject(MemberSerialization.OptIn)]
public class GuiData :
    EntityData
{
    /// <summary>
    /// Initializes a new instance of the <see cref="GuiData"/> class.
    /// </summary>
    /// <param name="other">The other data object to clone.</param>
    public GuiData(GuiData other)
        : base(other)
    {
    }
    /// <summary>
    /// Initializes a new instance of the <see cref="GuiData"/> class.
    /// </summary>
    [JsonConstructor]
    public GuiData()
    {
    }
}
