using System.Numerics;
using Gorgon.Timing;
using SpacePewPew.Entities;
using SpacePewPew.Mapping.Data;

namespace SpacePewPew.Components.Code;

/// <summary>
/// A component that fires a ship's guns.
/// </summary>
public class ShipGunComponent
    : CodeBehindComponent
{
    #region Variables.
    // The ship that owns the guns.
    private readonly Ship _ship;
    #endregion

    #region Methods.
    /// <summary>
    /// Function to fire every active gun that is ready, along the gun's <see cref="ShipGun.Angle"/>.
    /// </summary>
    /// <remarks>
    /// A gun's <see cref="ShipGun.FireRate"/> is the least time, in seconds, between two of its shots.
    /// </remarks>
    public void PewPew()
    {
        float now = GorgonTiming.SecondsSinceStart;

        for (int i = 0; i < _ship.ShipConfiguration.Guns.Count; ++i)
        {
            ShipGun gun = _ship.ShipConfiguration.Guns[i];

            if ((!gun.IsActive) || (now - gun.LastShotTime < gun.FireRate))
            {
                continue;
            }

            SpriteEntity template = CurrentMap.Sprites.First(item => string.Equals(item.Name, gun.Bullet, StringComparison.OrdinalIgnoreCase));
            Vector3 position = _ship.Transform.Position;
            // Just behind the ship, so the ship is drawn over its own shots.
            SpriteEntity bullet = CreateInstance(template, $"Bullet_{_ship.Name}_{Guid.NewGuid():N}", new Vector3(position.X, position.Y, position.Z + 0.1f));

            GetCode<BulletBehaviorComponent>(bullet).Shoot(_ship, gun);
            gun.LastShotTime = now;
        }
    }

    /// <inheritdoc/>
    protected override void OnInitialize()
    {
    }

    /// <inheritdoc/>
    protected override void OnShutdown()
    {
    }
    #endregion

    #region Constructor.
    /// <summary>Initializes a new instance of the <see cref="ShipGunComponent"/> class.</summary>
    /// <param name="entity">The ship that owns this component.</param>
    /// <param name="data">The data used to construct the component.</param>
    public ShipGunComponent(Ship entity, CodeBehindData data)
        : base(entity, data) => _ship = entity;
    #endregion
}
