using Newtonsoft.Json;

namespace SpacePewPew.Mapping.Data;

/// <summary>
/// Serialized data for a ship gun.
/// </summary>
[JsonObject(MemberSerialization.OptIn)]
public class ShipGunData
{
    /// <summary>
    /// Property to return whether the gun is active or not.
    /// </summary>
    [JsonProperty(Required = Required.DisallowNull)]
    public bool IsActive
    {
        get;
        set;
    } = true;

    /// <summary>
    /// Property to return the mount point offset, in pixels.
    /// </summary>
    [JsonProperty(Required = Required.DisallowNull)]
    public Vector2 MountPointOffset
    {
        get;
        set;
    }

    /// <summary>
    /// Property to return the name of the bullet sprite template.
    /// </summary>
    [JsonProperty(Required = Required.DisallowNull)]
    public string BulletEntity
    {
        get;
        set;
    } = string.Empty;

    /// <summary>
    /// Property to return the life time of a bullet, in seconds.
    /// </summary>
    [JsonProperty(Required = Required.DisallowNull)]
    public float BulletLifeTime
    {
        get;
        set;
    }

    /// <summary>
    /// Property to return the firing rate for the gun.
    /// </summary>
    [JsonProperty(Required = Required.DisallowNull)]
    public float FireRate
    {
        get;
        set;
    }

    /// <summary>
    /// Property to return the damage a bullet causes.
    /// </summary>
    [JsonProperty(Required = Required.DisallowNull)]
    public float Damage
    {
        get;
        set;
    }

    /// <summary>
    /// Property to return the lower limit of the firing arc, in degrees.
    /// </summary>
    [JsonProperty(Required = Required.DisallowNull)]
    public float MinAngle
    {
        get;
        set;
    }

    /// <summary>
    /// Property to return the upper limit of the firing arc, in degrees.
    /// </summary>
    [JsonProperty(Required = Required.DisallowNull)]
    public float MaxAngle
    {
        get;
        set;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="ShipGunData"/> class.
    /// </summary>
    /// <param name="other">The data to clone.</param>
    public ShipGunData(ShipGunData other)
    {
        IsActive = other.IsActive;
        MountPointOffset = other.MountPointOffset;
        BulletEntity = other.BulletEntity;
        BulletLifeTime = other.BulletLifeTime;
        FireRate = other.FireRate;
        Damage = other.Damage;
        MinAngle = other.MinAngle;
        MaxAngle = other.MaxAngle;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="ShipGunData"/> class.
    /// </summary>
    [JsonConstructor]
    public ShipGunData()
    {
    }
}
