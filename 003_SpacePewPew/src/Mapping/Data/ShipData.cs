using Newtonsoft.Json;
using SpacePewPew.Components;

namespace SpacePewPew.Mapping.Data;

/// <summary>
/// Serialized data for a ship.
/// </summary>
[JsonObject(MemberSerialization.OptIn)]
public class ShipData
    : EntityData
{
    [JsonProperty(Required = Required.Always)]
    public LitSpriteComponentData ShipSprite { get; set; } = new();

    [JsonProperty(Required = Required.Always)]
    public ShipConfigData ShipConfiguration { get; set; } = new();

    [JsonProperty]
    public ShieldComponentData? Shields { get; set; }

    [JsonProperty]
    public SpriteComponentData? LightsSprite { get; set; }

    [JsonProperty]
    public DisplacementSpriteComponentData? DisplaceSprite { get; set; }

    [JsonProperty]
    public SpriteComponentData? EngineSprite { get; set; }

    [JsonProperty(Required = Required.DisallowNull)]
    public SpriteAnimationData[] Animations { get; set; } = [];

    [JsonProperty(Required = Required.DisallowNull)]
    public ShipFaction Faction { get; set; }

    /// <summary>
    /// Initializes a new instance of the <see cref="ShipData"/> class.
    /// </summary>
    /// <param name="other">The data to clone.</param>
    public ShipData(ShipData other)
        : base(other)
    {
        ShipSprite = new LitSpriteComponentData(other.ShipSprite);
        ShipConfiguration = new ShipConfigData(other.ShipConfiguration);
        Shields = other.Shields is null ? null : new ShieldComponentData(other.Shields);
        LightsSprite = other.LightsSprite is null ? null : new SpriteComponentData(other.LightsSprite);
        DisplaceSprite = other.DisplaceSprite is null ? null : new DisplacementSpriteComponentData(other.DisplaceSprite);
        EngineSprite = other.EngineSprite is null ? null : new SpriteComponentData(other.EngineSprite);
        Animations = other.Animations.Select(item => new SpriteAnimationData(item)).ToArray();
        Faction = other.Faction;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="ShipData"/> class.
    /// </summary>
    [JsonConstructor]
    public ShipData()
    {
    }
}
