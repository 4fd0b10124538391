using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using Gorgon.Core;
using Gorgon.Graphics;
using Gorgon.Math;
using Gorgon.Timing;
using SpacePewPew.Entities;
using SpacePewPew.Mapping.Data;

namespace SpacePewPew.Components.Code;

/// <summary>
/// Applies hits to a Ship: shields take damage first, the rest reduces the hull, performance drops
/// at low hull, repairs run slowly, and the ship explodes once the hull reaches zero.
/// </summary>
public class DamageComponent
    : CodeBehindComponent
{
    #region Variables.
    // The sprite entity to use for a large explosion.
    private SpriteEntity _largeExplosion;
    /// <summary>
    /// Impact sprites created by this component, oldest first; capped in DoDamage and pruned of
    /// dead entries on every update.
    /// </summary>
    private readonly List<SpriteEntity> _smallImpacts = new();
    /// <summary>
    /// -1 means idle, 0 means fading the shield in, 1 means fading it out.
    /// </summary>
    private int _shieldAnimState = -1;
    private bool _shieldAnimating = true;
    private readonly Ship _ship;
    // The last time a repair step was applied.
    private float _lastRepairTime;
    private float _shieldAlpha;
    private GorgonColor _shieldColor;
    #endregion

    #region Properties.
    /// <summary>
    /// Property to set or return whether the ship is indestructible or not.
    /// </summary>
    public bool IsIndestructible
    {
        get;
        set;
    }

    /// <summary>
    /// Property to return whether the ship is still functional or not.
    /// </summary>
    public bool IsActive
    {
        get;
        private set;
    }
    #endregion

    #region Methods.
    /// <summary>
    /// A method to run a repair cycle.
    /// </summary>
    /// <param name="deltaTime">The time between frame updates.</param>
    /// <remarks>
    /// Shields recharge continuously. The hull and ship capabilities are repaired in steps, once per second, while the hull is at or below roughly half strength.
    /// </remarks>
    private void Repair(float deltaTime)
    {
        if (_ship.Shields is not null)
        {
            // Increase the shield strength.
            if ((_ship.Shields.CurrentShieldStrength < _ship.Shields.MaxShieldStrength)
                && (_ship.Shields.RechargeRate > 0))
            {
                _ship.Shields.CurrentShieldStrength += (_ship.Shields.RechargeRate * deltaTime);
            }
            else if (_ship.Shields.CurrentShieldStrength > _ship.Shields.MaxShieldStrength)
            {
                _ship.Shields.CurrentShieldStrength = _ship.Shields.MaxShieldStrength;
            }
        }

        // Repairs run only while the hull is above zero and at or below 51% of MaxHull; a
        // destroyed ship never repairs. With MaxHull 100, repairs stop once the hull passes 51.
        if ((_ship.Status.HullStrength > _ship.ShipConfiguration.MaxHull * 0.51f)
            || (_ship.Status.HullStrength <= 0))
        {
            return;
        }

        // Wait a second between repair steps.
        if (GorgonTiming.SecondsSinceStart - _lastRepairTime < 1)
        {
            return;
        }

        // Increase hull strength.
        _ship.Status.HullStrength += 0.25f;

        // Return weapon specifications (if they were reduced).
        for (int i = 0; i < _ship.ShipConfiguration.Guns.Count; ++i)
        {
            ShipGun gun = _ship.ShipConfiguration.Guns[i];
            // Each value rises by a fixed amount and is capped at its spec, so values already at
            // their maximum stay there.
            _ship.ShipConfiguration.Guns[i].Damage = GorgonMathExtensions.Min(gun.Damage + 0.15f, gun.MaxDamage);
            _ship.ShipConfiguration.Guns[i].FireRate = GorgonMathExtensions.Min(gun.FireRate + 0.1f, gun.MaxFireRate);
        }

        _ship.ShipConfiguration.MaxVelocity = GorgonMathExtensions.Min(_ship.ShipConfiguration.MaxVelocity + 0.3f,
                                                _ship.ShipConfiguration.MaxVelocitySpec);
        _ship.ShipConfiguration.MaxTurnRate = GorgonMathExtensions.Min(_ship.ShipConfiguration.MaxTurnRate + 0.2f,
                                                _ship.ShipConfiguration.MaxTurnRateSpec);
        _ship.ShipConfiguration.MaxAccel = GorgonMathExtensions.Min(_ship.ShipConfiguration.MaxAccel + 0.3f,
                                                _ship.ShipConfiguration.MaxAccelSpec);

        if (_ship.Shields is not null)
        {
            _ship.Shields.MaxShieldStrength = GorgonMathExtensions.Min(_ship.Shields.MaxShieldStrength + 0.25f,
                                                _ship.Shields.MaxShieldStrengthSpec);
            _ship.Shields.RechargeRate = GorgonMathExtensions.Min(_ship.Shields.RechargeRate + 0.1f,
                                                _ship.Shields.RechargeRateSpec);
        }

        _lastRepairTime = GorgonTiming.SecondsSinceStart;
    }

    /// <summary>
    /// A method to evaluate the health of the entity and reduce its capabilities if the health is low enough.
    /// </summary>
    public void UpdateDamageSections()
    {
        // With MaxHull 100 the bands are: hull between 25 and 35 gives mild random loss, and hull
        // at or below 25 gives severe loss.
        float damagedHull = _ship.ShipConfiguration.MaxHull * 0.35f;
        float criticalHull = _ship.ShipConfiguration.MaxHull * 0.25f;

        // We're below 35% health, randomly reduce performance.

        if ((_ship.Status.HullStrength < damagedHull) && (_ship.Status.HullStrength > criticalHull))
        {
            for (int i = 0; i < _ship.ShipConfiguration.Guns.Count; ++i)
            {
                // Each call scales values down from their current numbers rather than from the
                // spec, so repeated hits in the same band keep wearing performance down.
                _ship.ShipConfiguration.Guns[i].Damage = GorgonRandom.RandomSingle(_ship.ShipConfiguration.Guns[i].Damage * 0.45f,
                                                            _ship.ShipConfiguration.Guns[i].Damage);
                _ship.ShipConfiguration.Guns[i].FireRate = GorgonRandom.RandomSingle(_ship.ShipConfiguration.Guns[i].FireRate,
                                                            _ship.ShipConfiguration.Guns[i].FireRate * 1.25f);
            }

            _ship.ShipConfiguration.MaxVelocity = GorgonRandom.RandomSingle(_ship.ShipConfiguration.MaxVelocity * 0.35f, _ship.ShipConfiguration.MaxVelocity);
            _ship.ShipConfiguration.MaxTurnRate = GorgonRandom.RandomSingle(_ship.ShipConfiguration.MaxTurnRate * 0.75f, _ship.ShipConfiguration.MaxTurnRate);
            _ship.ShipConfiguration.MaxAccel = GorgonRandom.RandomSingle(_ship.ShipConfiguration.MaxAccel * 0.5f, _ship.ShipConfiguration.MaxAccel);

            if (_ship.Shields is not null)
            {
                _ship.Shields.MaxShieldStrength = GorgonRandom.RandomSingle(_ship.Shields.MaxShieldStrength * 0.65f,
                                                    _ship.Shields.MaxShieldStrength);
                _ship.Shields.RechargeRate = GorgonRandom.RandomSingle(_ship.Shields.RechargeRate * 0.5f,
                                                    _ship.Shields.RechargeRate).Max(0.01f);
            }
        }
        else if (_ship.Status.HullStrength <= criticalHull)
        {
            for (int i = 0; i < _ship.ShipConfiguration.Guns.Count; ++i)
            {
                // Each gun has about a 49% chance of having its damage set to zero on this call.
                _ship.ShipConfiguration.Guns[i].Damage = GorgonRandom.RandomInt32(0, 99) > 50 ? 0 : _ship.ShipConfiguration.Guns[i].Damage;
                _ship.ShipConfiguration.Guns[i].FireRate = GorgonRandom.RandomSingle(_ship.ShipConfiguration.Guns[i].FireRate * 1.25f,
                                                            _ship.ShipConfiguration.Guns[i].FireRate * 4);
            }

            _ship.ShipConfiguration.MaxVelocity = GorgonRandom.RandomSingle(_ship.ShipConfiguration.MaxVelocity * 0.125f,
                                                    _ship.ShipConfiguration.MaxVelocity * 0.5f);
            _ship.ShipConfiguration.MaxTurnRate = GorgonRandom.RandomSingle(_ship.ShipConfiguration.MaxTurnRate * 0.05f,
                                                    _ship.ShipConfiguration.MaxTurnRate * 0.75f);
            _ship.ShipConfiguration.MaxAccel = GorgonRandom.RandomSingle(_ship.ShipConfiguration.MaxAccel * 0.1f,
                                                    _ship.ShipConfiguration.MaxAccel * 0.5f);
            if (_ship.Shields is not null)
            {
                // The maximum can fall as low as zero; Repair raises it again in 0.25 steps.
                _ship.Shields.MaxShieldStrength = GorgonRandom.RandomSingle(0, _ship.Shields.MaxShieldStrength * 0.50f);
                _ship.Shields.RechargeRate = GorgonRandom.RandomSingle(0, _ship.Shields.RechargeRate * 0.5f).Max(0.01f);
            }
        }
    }

    /// <summary>
    /// A method called when the entity update joins is ready to synchronize its variable frame data with its parent.
    /// </summary>
    /// <param name="frameDelta">The time taken between frames, in seconds.</param>
    protected override void OnVariableUpdate(float frameDelta)
    {
        // Impacts without a SmallImpactComponent count as dead, so they are removed as well.
        static bool FilterDeadImpacts(SpriteEntity s) => GetCode<SmallImpactComponent>(s)?.IsDead ?? true;

        Repair(frameDelta);

        // Clean up any dead impacts.
        _smallImpacts.RemoveAll(FilterDeadImpacts);

        // Animate the shields.
        if ((_ship.Shields is not null) && (_shieldAnimating))
        {
            switch (_shieldAnimState)
            {
                case 0:
                    // Fading in at 4 per second reaches 0.8 in 0.2 seconds; fading out at 1.6 per
                    // second takes 0.5 seconds.
                    _shieldAlpha += 4.0f * frameDelta;
                    if (_shieldAlpha >= 0.8f)
                    {
                        _shieldAlpha = 0.8f;
                        ++_shieldAnimState;
                    }
                    break;
                case 1:
                    _shieldAlpha -= 1.6f * frameDelta;
                    if (_shieldAlpha <= 0)
                    {
                        _shieldAlpha = 0;
                        _shieldAnimState = -1;
                        _shieldAnimating = false;
                    }
                    break;
            }

            // The color is scaled by alpha, so the shield tint fades toward black as it fades out.
            _ship.Shields.Tint = new GorgonColor(_shieldColor * _shieldAlpha, _shieldAlpha);
        }

        // IsActive is set by the first DoDamage, so a ship that was never hit never runs the
        // explosion check.
        if ((!IsActive)
            || (IsIndestructible)
            || (_smallImpacts.Count == 0))
        {
            return;
        }

        // Wait until the latest impact has run its course.
        if (GetCode<SmallImpactComponent>(_smallImpacts[^1]) is { AnimationTime: < 0.75f })
        {
            return;
        }

        if (_ship.Status.HullStrength <= 0)
        {
            // Placed 0.1 in front of the ship on Z; IsActive is cleared after this so the
            // explosion is created only once.
            GetCode<BigExplosionComponent>(CreateInstance(_largeExplosion, $"LargeExplosion_{Entity.Name}_{Guid.NewGuid():N}",
                    new Vector3(Entity.Transform.Position.X, Entity.Transform.Position.Y, Entity.Transform.Position.Z - 0.1f))).Explode(Entity);

            if (Entity.Collider is not null)
            {
                Entity.Collider.IsActive = false;
            }

            Entity.IsEnabled = false;
            IsActive = false;
        }
    }

    /// <summary>
    /// A method called when the game is initialized.
    /// </summary>
    protected override void OnInitialize()
    {
        // Throws if the map holds no sprite with this name; Initialize turns that into an
        // OperationCanceledException.
        _largeExplosion = CurrentMap.Sprites.First(item => string.Equals(item.Name, "/BigExplosion.ppMapSprite", StringComparison.OrdinalIgnoreCase));

        if (_ship.Shields is not null)
        {
            _shieldColor = new GorgonColor(GorgonColor.White, 0);
        }
    }

    /// <summary>
    /// A method called when the game is shut down.
    /// </summary>
    protected override void OnShutdown()
    {
    }

    /// <summary>
    /// A method called to cause damage to the entity.
    /// </summary>
    /// <param name="location">Location of the impact.</param>
    /// <param name="gun">The gun that caused the impact.</param>
    /// <param name="damageReduction">The multiplier applied to the gun damage.</param>
    /// <remarks>
    /// Shields absorb the damage first, and any remaining damage is applied to the hull.<para>If the entity is indestructible, then the impact animation will
    /// play, but no damage will actually be done.</para>
    /// </remarks>
    public void DoDamage(Vector2 location, ShipGun gun, float damageReduction)
    {
        // If this component has been disabled, then just do nothing.
        if (!IsEnabled)
        {
            return;
        }

        Vector3 impactPos = new(location.X, location.Y, Entity.Transform.Position.Z - 0.1f);

        // Create the impact effect.
        SpriteEntity impact = CurrentMap.Sprites.First(item => string.Equals(item.Name, "/SmallImpact.ppMapSprite", StringComparison.OrdinalIgnoreCase));
        SpriteEntity newImpact = CreateInstance(impact, $"SmallImpact_{Guid.NewGuid():N}", impactPos);

        // Make the impact visible.
        newImpact.IsVisible = true;
        newImpact.IsEnabled = true;

        // Once more than 25 impacts are held, the oldest is dropped; it is deleted from the map
        // only when it is still alive.
        if (_smallImpacts.Count > 25)
        {
            if (GetCode<SmallImpactComponent>(_smallImpacts[0]) is { IsDead: false })
            {
                DeleteInstance(_smallImpacts[0]);
            }
            _smallImpacts.RemoveAt(0);
        }

        _smallImpacts.Add(newImpact);

        // Reset the shield animation if it is not running.
        if (!_shieldAnimating)
        {
            _shieldAnimState = -1;
        }

        // If we're indestructible, then just animate the shields.
        // Otherwise, do some damage.
        if (!IsIndestructible)
        {

            if (gun is not null)
            {

                float damage = gun.Damage * damageReduction;
                if ((_ship.Shields is not null) && (_ship.Shields.CurrentShieldStrength > 0))
                {
                    float shieldStrength = _ship.Shields.CurrentShieldStrength - damage;
                    // Negative shield strength stops at minus twice the recharge rate. The hull
                    // takes the full overflow anyway: with shields at 5 and 12 damage, the hull
                    // loses 7.
                    _ship.Shields.CurrentShieldStrength = shieldStrength.Max(-_ship.Shields.RechargeRate * 2.0f);
                    damage = -shieldStrength;
                    _shieldAnimState = 0;
                    _shieldAnimating = true;
                }
                // A hit that the shields absorb fully gives negative damage here, so the hull is
                // unchanged.
                if (damage > 0)
                {
                    _ship.Status.HullStrength = (_ship.Status.HullStrength - damage).Max(0);
                }
            }

            // Runs on every hit that is not blocked by indestructibility, even without a gun, so
            // performance can drop repeatedly while the hull is low.
            UpdateDamageSections();
        }
        else
        {
            _shieldAnimState = 0;
            _shieldAnimating = true;
        }

        IsActive = true;
    }

    /// <summary>Initializes a new instance of the <see cref="DamageComponent"/> class.</summary>
    /// <param name="entity">The entity that owns this component.</param>
    /// <param name="data">The data used to construct the component.</param>
    public DamageComponent(Ship entity, CodeBehindData data)
        : base(entity, data)
    {
        _ship = entity;
    }
    #endregion
}
