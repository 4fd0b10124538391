/*
 * Checks DamageComponent and the code around it. A fired bullet that reaches the defender is
 * removed and takes one gun's damage off the hull, and shields soak damage before the hull. A low
 * hull cuts speed, acceleration and turn rate; repair recharges shields and patches the hull over
 * time; and a ship at zero hull explodes and leaves the map. Damage comes either from a real
 * bullet or from DoDamage called directly with a gun's settings and a factor. Every test stops the
 * AI first so only the code under test changes hull and shields.
 */
using System.Numerics;
using Gorgon.Timing;
using SpacePewPew.Components;
using SpacePewPew.Components.Code;
using SpacePewPew.Entities;

namespace SpacePewPew.Tests;

public class DamageTests
{
    [Fact]
    public void ABulletThatHitsAShipDamagesItAndIsRemoved()
    {
        using var host = EngineHost.Start();
        host.StopAi();
        Ship defender = host.Ship("Defender");
        // A long bullet lifetime keeps the shot alive until it reaches the defender.
        host.Ship("Player").ShipConfiguration.Guns[0].BulletLifeTime = 10;
        host.Code<ShipGunComponent>("Player").PewPew();
        // Single throws unless the shot made exactly one bullet named after the player.
        SpriteEntity bullet = host.Map.Sprites.Single(item => item.Name.StartsWith("Bullet_Player_"));
        host.RunUntil(() => true, 1);
        // Two frames give two positions; their difference is the bullet's heading.
        Vector3 from = bullet.Transform.LocalPosition;
        host.RunUntil(() => true, 1);
        Vector3 way = Vector3.Normalize(bullet.Transform.LocalPosition - from);
        // Puts the defender 0.2 ahead of the bullet on its heading, so the shot must fly into it.
        defender.Transform.LocalPosition = bullet.Transform.LocalPosition + way * 0.2f;

        Assert.True(host.RunUntil(() => !host.Map.Sprites.Contains(bullet), 100));

        // The hull drops by exactly one gun's damage, so the bullet hit once.
        Assert.Equal(defender.ShipConfiguration.MaxHull - host.Ship("Player").ShipConfiguration.Guns[0].Damage, defender.Status.HullStrength);
        Assert.True(host.Map.Sprites.Any(item => item.Name.StartsWith("SmallImpact_")));
    }

    [Fact]
    public void ShieldsTakeTheHitFirstThenTheHull()
    {
        using var host = EngineHost.Start();
        host.StopAi();
        Ship player = host.Ship("Player");
        DamageComponent damage = player.GetCode<DamageComponent>()!;
        ShipGun gun = host.Ship("Defender").ShipConfiguration.Guns[0];
        gun.Damage = 12;
        // Sprite count before any hit; each hit that lands adds an impact sprite.
        int impacts = host.Map.Sprites.Count;

        // Human bonuses: +50 hull, +20 shields, +0.25 recharge.
        Assert.Equal(150, player.Status.HullStrength);
        Assert.Equal(70, player.Shields!.CurrentShieldStrength);
        Assert.Equal(1.25f, player.Shields.RechargeRate);

        damage.DoDamage(Vector2.Zero, gun, 1);
        // 70 - 12 = 58 comes off the shields, and the hull is untouched.
        Assert.Equal(58, player.Shields.CurrentShieldStrength);
        Assert.Equal(150, player.Status.HullStrength);
        Assert.Equal(impacts + 1, host.Map.Sprites.Count);

        player.Shields.CurrentShieldStrength = 5;
        // With 5 shield left, the 12 damage outruns it: the hull loses the other 7 (150 to 143)
        // and the shield value ends below zero, at -2.5.
        damage.DoDamage(Vector2.Zero, gun, 1);
        Assert.Equal(-2.5f, player.Shields.CurrentShieldStrength);
        Assert.Equal(143, player.Status.HullStrength);

        // A factor of 0.5 halves the damage: 12 * 0.5 = 6, so the hull goes from 143 to 137.
        damage.DoDamage(Vector2.Zero, gun, 0.5f);
        Assert.Equal(137, player.Status.HullStrength);

        damage.IsIndestructible = true;
        // An indestructible ship keeps its hull.
        damage.DoDamage(Vector2.Zero, gun, 1);
        Assert.Equal(137, player.Status.HullStrength);

        damage.IsIndestructible = false;
        damage.IsEnabled = false;
        // A disabled component applies no damage either.
        damage.DoDamage(Vector2.Zero, gun, 1);
        Assert.Equal(137, player.Status.HullStrength);
        Assert.Equal(impacts + 4, host.Map.Sprites.Count);
    }

    [Fact]
    public void LowHullCutsPerformanceWithinItsBands()
    {
        using var host = EngineHost.Start();
        host.StopAi();
        Ship ship = host.Ship("Defender");
        DamageComponent damage = ship.GetCode<DamageComponent>()!;
        ShipConfigurationComponent config = ship.ShipConfiguration;

        // At 30% hull, speed stays between 35% and 100% of its spec, and acceleration between 50%
        // and 100%.
        ship.Status.HullStrength = config.MaxHull * 0.3f;
        damage.UpdateDamageSections();
        Assert.InRange(config.MaxVelocity, config.MaxVelocitySpec * 0.35f, config.MaxVelocitySpec);
        Assert.InRange(config.MaxAccel, config.MaxAccelSpec * 0.5f, config.MaxAccelSpec);

        float velocity = config.MaxVelocity;
        ship.Status.HullStrength = config.MaxHull * 0.2f;
        // At 20% hull, speed falls to between an eighth and a half of its value at 30%, and turn
        // rate to between 0.05 × 0.75 and 0.75 of its spec.
        damage.UpdateDamageSections();
        Assert.InRange(config.MaxVelocity, velocity * 0.125f, velocity * 0.5f);
        Assert.InRange(config.MaxTurnRate, config.MaxTurnRateSpec * 0.05f * 0.75f, config.MaxTurnRateSpec * 0.75f);
    }

    [Fact]
    public void RepairRechargesShieldsAndPatchesOnlyALowHull()
    {
        using var host = EngineHost.Start();
        host.StopAi();
        Ship player = host.Ship("Player"), defender = host.Ship("Defender");
        // The player and the defender both start with damaged hulls, so the test can tell which
        // one is repaired.
        player.Status.HullStrength = 60;
        defender.Status.HullStrength = 50;
        player.Shields!.CurrentShieldStrength = 10;
        float start = GorgonTiming.SecondsSinceStart;

        // Waits up to 300 frames for the player's hull to gain half a point.
        Assert.True(host.RunUntil(() => player.Status.HullStrength >= 60.5f, 300));

        // The repair took at least one second of engine time.
        Assert.True(GorgonTiming.SecondsSinceStart - start >= 1);
        // The hull rises in a step of exactly 0.5.
        Assert.Equal(60.5f, player.Status.HullStrength);
        // In the same time the defender's hull did not change.
        Assert.Equal(50, defender.Status.HullStrength);
        // Shields rose above 10, but by no more than the 1.25 recharge rate per elapsed second,
        // with 0.01 of slack.
        Assert.InRange(player.Shields.CurrentShieldStrength, 10.01f, 10 + 1.25f * (GorgonTiming.SecondsSinceStart - start) + 0.01f);
    }

    [Fact]
    public void AShipAtZeroHullExplodesAndIsRemoved()
    {
        using var host = EngineHost.Start();
        host.StopAi();
        Ship defender = host.Ship("Defender");
        ShipGun gun = host.Ship("Player").ShipConfiguration.Guns[0];
        gun.Damage = 1000;
        bool exploded = false;
        // The handler sets the flag once an added sprite is the defender's large explosion; the |=
        // keeps it set after later changes.
        host.Map.Sprites.CollectionChanged += (_, e) => exploded |= e.NewItems?.OfType<SpriteEntity>().Any(item => item.Name.StartsWith("LargeExplosion_Defender_")) == true;

        defender.GetCode<DamageComponent>()!.DoDamage(Vector2.Zero, gun, 1);
        // 1000 damage leaves the hull at 0, not below.
        Assert.Equal(0, defender.Status.HullStrength);
        Assert.True(host.RunUntil(() => exploded, 200));
        // Once the explosion appears the ship is already disabled and its collider off.
        Assert.False(defender.IsEnabled);
        Assert.False(defender.Collider!.IsActive);

        // Removal from Ships and Entities comes later, so it gets its own wait.
        Assert.True(host.RunUntil(() => !host.Map.Ships.Contains(defender), 200));
        Assert.False(host.Map.Entities.Contains(defender));
    }
}
