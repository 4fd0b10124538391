using System.Numerics;
using SpacePewPew.Mapping;
using SpacePewPew.Mapping.Data;

// ReSharper disable once CheckNamespace
namespace SpacePewPew.Components;

/// <summary>
/// A gun mounted on a ship.
/// </summary>
public class ShipGun
{
    #region Variables.
    // Backing data for the gun.
    private readonly ShipGunData _data;
    #endregion

    #region Properties.
    /// <summary>
    /// Property to set or return the bullet entity for this gun.
    /// </summary>
    public string Bullet
    {
        get => _data.BulletEntity;
        set => _data.BulletEntity = value;
    }

    /// <summary>
    /// Property to set or return whether this gun is active or inactive.
    /// </summary>
    public bool IsActive
    {
        get => _data.IsActive;
        set => _data.IsActive = value;
    }

    /// <summary>
    /// Property to set or return the offset for the gun.
    /// </summary>
    public Vector2 Offset
    {
        get => _data.MountPointOffset;
        set => _data.MountPointOffset = value;
    }

    /// <summary>
    /// Property to set or return the maximum bullet lifetime for this gun.
    /// </summary>
    public float BulletLifeTime
    {
        get => _data.BulletLifeTime;
        set => _data.BulletLifeTime = value;
    }

    /// <summary>
    /// Property to set or return the damage the bullet will cause.
    /// </summary>
    public float Damage
    {
        get => _data.Damage;
        set => _data.Damage = value;
    }

    /// <summary>
    /// Property to return the original value for the damage.
    /// </summary>
    public float MaxDamage
    {
        get;
        private set;
    }

    /// <summary>
    /// Property to set or return the firing rate for the gun.
    /// </summary>
    public float FireRate
    {
        get => _data.FireRate;
        set => _data.FireRate = value;
    }

    /// <summary>
    /// Property to return the original value for the fire rate.
    /// </summary>
    public float MaxFireRate
    {
        get;
        private set;
    }

    /// <summary>
    /// Property to set or return the minimum arc angle.
    /// </summary>
    public float MinAngle
    {
        get => _data.MinAngle;
        set => _data.MinAngle = value;
    }

    /// <summary>
    /// Property to set or return the maximum arc angle.
    /// </summary>
    public float MaxAngle
    {
        get => _data.MaxAngle;
        set => _data.MaxAngle = value;
    }

    /// <summary>
    /// Property to return the gun angle.
    /// </summary>
    public float Angle
    {
        get;
        set;
    }
    #endregion

    #region Methods.
    /// <summary>
    /// Function to update this instance using a template.
    /// </summary>
    /// <param name="data">The data to populate this instance with.</param>
    internal void UpdateFromTemplate(ShipGunData data)
    {
        _data.IsActive = data.IsActive;
        _data.MountPointOffset = data.MountPointOffset;
        _data.BulletEntity = data.BulletEntity;
        _data.BulletLifeTime = data.BulletLifeTime;
        _data.FireRate = data.FireRate;
        _data.Damage = data.Damage;
        _data.MinAngle = data.MinAngle;
        _data.MaxAngle = data.MaxAngle;

        // float.MinValue as the last shot time lets the gun fire straight away whatever its fire
        // rate.
        LastShotTime = float.MinValue;
        Angle = 0;

        // The values are captured as the new unmodified reference after the template copy.
        MaxFireRate = _data.FireRate;
        MaxDamage = _data.Damage;
    }
    #endregion

    #region Properties.
    /// <summary>
    /// Property to set or return the last time this gun was shot.
    /// </summary>
    public float LastShotTime
    {
        get;
        set;
    } = float.MinValue;

    #endregion

    #region Constructor/Finalizer.
    /// <summary>
    /// Initializes a new instance of the <see cref="ShipGun"/> class.
    /// </summary>
    /// <param name="data">The raw data for the gun.</param>
    internal ShipGun(ShipGunData data)
    {
        _data = data;
        // Captured before any bonus that the owner adds to Damage afterwards.
        MaxFireRate = _data.FireRate;
        MaxDamage = _data.Damage;
    }
    #endregion
}
