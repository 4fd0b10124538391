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
    /// <summary>
    /// Property to return the main visible sprite for the ship.
    /// </summary>
    [JsonProperty(Required = Required.Always)]
    public LitSpriteComponentData ShipSprite
    {
        get;
        set;
    } = new();

    /// <summary>
    /// Property to return the configuration for the ship.
    /// </summary>
    [JsonProperty(Required = Required.Always)]
    public ShipConfigData ShipConfiguration
    {
        get;
        set;
    } = new();

    /// <summary>
    /// Property to return the optional shields for the ship.
    /// </summary>
    [JsonProperty]
    public ShieldComponentData? Shields
    {
        get;
        set;
    }

    /// <summary>
    /// Property to return the optional lighting sprite for the ship.
    /// </summary>
    [JsonProperty]
    public SpriteComponentData? LightsSprite
    {
        get;
        set;
    }

    /// <summary>
    /// Property to return the optional displacement sprite for the ship.
    /// </summary>
    [JsonProperty]
    public DisplacementSpriteComponentData? DisplaceSprite
    {
        get;
        set;
    }

    /// <summary>
    /// Property to return the optional engine sprite for the ship.
    /// </summary>
    [JsonProperty]
    public SpriteComponentData? EngineSprite
    {
        get;
        set;
    }

    /// <summary>
    /// Property to return the animations attached to the sprites of the ship.
    /// </summary>
    [JsonProperty(Required = Required.DisallowNull)]
    public SpriteAnimationData[] Animations
    {
        get;
        set;
    } = [];

    /// <summary>
    /// Property to return the faction the ship belongs to.
    /// </summary>
    [JsonProperty(Required = Required.DisallowNull)]
    public ShipFaction Faction
    {
        get;
        set;
    }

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
