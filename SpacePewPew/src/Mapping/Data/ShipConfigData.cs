using Newtonsoft.Json;

namespace SpacePewPew.Mapping.Data;

/// <summary>
/// Serialized performance specification for a ship.
/// </summary>
[JsonObject(MemberSerialization.OptIn)]
public class ShipConfigData
{
    /// <summary>
    /// Property to return the maximum velocity for the ship.
    /// </summary>
    [JsonProperty(Required = Required.DisallowNull)]
    public float MaxVel
    {
        get;
        set;
    }

    /// <summary>
    /// Property to return the acceleration for the ship.
    /// </summary>
    [JsonProperty(Required = Required.DisallowNull)]
    public float Accel
    {
        get;
        set;
    }

    /// <summary>
    /// Property to return the maximum turn rate for the ship.
    /// </summary>
    [JsonProperty(Required = Required.DisallowNull)]
    public float TurnRate
    {
        get;
        set;
    }

    /// <summary>
    /// Property to return the maximum hull strength for the ship.
    /// </summary>
    [JsonProperty(Required = Required.DisallowNull)]
    public float MaxHull
    {
        get;
        set;
    }

    /// <summary>
    /// Property to return the name of the engine animation.
    /// </summary>
    [JsonProperty(Required = Required.DisallowNull)]
    public string EngineAnim
    {
        get;
        set;
    } = string.Empty;

    /// <summary>
    /// Property to return whether this ship is the human ship or not.
    /// </summary>
    [JsonProperty(Required = Required.DisallowNull)]
    public bool IsHuman
    {
        get;
        set;
    }

    /// <summary>
    /// Property to return the guns of the ship.
    /// </summary>
    [JsonProperty(Required = Required.DisallowNull)]
    public ShipGunData[] Guns
    {
        get;
        set;
    } = [];

    /// <summary>
    /// Initializes a new instance of the <see cref="ShipConfigData"/> class.
    /// </summary>
    /// <param name="other">The data to clone.</param>
    public ShipConfigData(ShipConfigData other)
    {
        MaxVel = other.MaxVel;
        Accel = other.Accel;
        TurnRate = other.TurnRate;
        MaxHull = other.MaxHull;
        EngineAnim = other.EngineAnim;
        IsHuman = other.IsHuman;
        Guns = other.Guns.Select(item => new ShipGunData(item)).ToArray();
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="ShipConfigData"/> class.
    /// </summary>
    [JsonConstructor]
    public ShipConfigData()
    {
    }
}
