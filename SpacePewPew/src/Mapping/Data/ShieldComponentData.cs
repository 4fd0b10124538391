using Newtonsoft.Json;

namespace SpacePewPew.Mapping.Data;

/// <summary>
/// Serialized data for a ship's shields.
/// </summary>
[JsonObject(MemberSerialization.OptIn)]
public class ShieldComponentData
    : SpriteComponentData
{
    /// <summary>
    /// Property to return the maximum strength of the shield.
    /// </summary>
    [JsonProperty(Required = Required.DisallowNull)]
    public float MaxShieldStrength
    {
        get;
        set;
    }

    /// <summary>
    /// Property to return the initial shield strength.
    /// </summary>
    [JsonProperty(Required = Required.DisallowNull)]
    public float ShieldStrength
    {
        get;
        set;
    }

    /// <summary>
    /// Property to return the recharge rate, per second.
    /// </summary>
    [JsonProperty(Required = Required.DisallowNull)]
    public float RechargeRate
    {
        get;
        set;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="ShieldComponentData"/> class.
    /// </summary>
    /// <param name="other">The data to clone.</param>
    public ShieldComponentData(ShieldComponentData other)
        : base(other)
    {
        MaxShieldStrength = other.MaxShieldStrength;
        ShieldStrength = other.ShieldStrength;
        RechargeRate = other.RechargeRate;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="ShieldComponentData"/> class.
    /// </summary>
    [JsonConstructor]
    public ShieldComponentData()
    {
    }
}
