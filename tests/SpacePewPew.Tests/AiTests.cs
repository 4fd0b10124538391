/*
 * Tests of the ship AI: each test starts its own EngineHost, finds ships and their code components
 * by name, and checks what the AI decides as target angles, target speeds, AI states and shots.
 * Some tests let the engine run the ships' own AiShipTest scripts through RunUntil. Others call
 * StandardShipBehaviors, CombatShipBehavior and MissionState directly, or go through the Mission
 * helper, which switches the defender's script off so only the test drives that ship. Directions
 * are compared as steering bearings with Bearing and AngleOff. GorgonTiming is static, so a
 * changed TimeScale holds for every host until it is set back.
 */
using System.Numerics;
using Gorgon.Timing;
using SpacePewPew.Ai;
using SpacePewPew.Components;
using SpacePewPew.Components.Code;
using SpacePewPew.Entities;
using SpacePewPew.Mission;
using TestApp;
using RectangleF = SharpDX.RectangleF;

namespace SpacePewPew.Tests;

// AI ships (J9): AiShipTest, AiShipTest2 and the toolkit under them (StandardShipBehaviors, CombatShipBehavior, MissionState).
public class AiTests
{
    // The steering angle of a direction: 0 is up, 90 is right.
    private static float Bearing(Vector2 from, Vector2 to) => ((MathF.Atan2(to.Y - from.Y, to.X - from.X) * 180 / MathF.PI) + 450) % 360;

    /// <summary>
    /// Smallest angle between two bearings, from 0 to 180, for angles in 0 to 360. For 350 and 10:
    /// ((340 + 540) % 360) - 180 = -20, so 20. For 10 and 350: 200 - 180 = 20. The + 540 keeps the
    /// left operand of % positive, since C#'s % takes the sign of the dividend.
    /// </summary>
    private static float AngleOff(float a, float b) => MathF.Abs(((a - b + 540) % 360) - 180);

    /// <summary>
    /// Bundles one named ship with its steering, engine and gun components. Standard and Combat are
    /// created on first use and then reused, so every call through one Ai shares the same behavior
    /// objects and whatever state they keep. Tests that need a fresh behavior construct their own.
    /// </summary>
    private sealed class Ai(EngineHost host, string name)
    {
        public Ship Ship { get; } = host.Ship(name);
        public SteeringComponent Steering { get; } = host.Code<SteeringComponent>(name);
        public EngineComponent Engine { get; } = host.Code<EngineComponent>(name);
        public ShipGunComponent Guns { get; } = host.Code<ShipGunComponent>(name);
        public StandardShipBehaviors Standard => field ??= new(Ship, Steering, Engine);
        public CombatShipBehavior Combat => field ??= new(Standard);

        /// <summary>
        /// Sets the steering target, not the ship's angle, to the bearing of the point; a point
        /// straight to the right of the ship gives 90.
        /// </summary>
        public void Face(Vector2 target) => Steering.SetAngle(Bearing(Ship.Status.Position, target));
    }

    [Fact]
    public void DefenderShotByThePlayerEvadesThenTurnsOnItAndFires()
    {
        using var host = EngineHost.Start();
        var player = new Ai(host, "Player");
        var defender = new Ai(host, "Defender");
        ShipGun gun = defender.Ship.ShipConfiguration.Guns[0];
        float hull = defender.Ship.Status.HullStrength;

        player.Face(defender.Ship.Status.Position);
        Assert.True(host.RunUntil(() => true, 1));
        Vector2 aim = defender.Ship.Status.Position - player.Ship.Status.Position;
        // Gun angles are the plain atan2 angle in degrees, 0 along +X, not the steering bearing:
        // an aim of (0, -1) gives -90 here, where Bearing gives 0.
        player.Ship.ShipConfiguration.Guns[0].Angle = MathF.Atan2(aim.Y, aim.X) * 180 / MathF.PI;
        player.Guns.PewPew();

        // Being shot first makes the defender evade rather than attack: its script is not yet
        // under attack, but its engine is already asked for speed.
        Assert.True(host.RunUntil(() => defender.Ship.Status.HullStrength < hull, 90), "The player's shot never hit the defender.");
        Assert.False(host.Code<AiShipTest>("Defender").IsUnderAttack);
        Assert.True(defender.Engine.TargetSpeed > 0, "The defender did not evade.");

        // What the defender saw as it fired (its heading, the player's bearing, its aim), taken when its first bullet is made.
        (Vector2 Heading, Vector2 ToPlayer, float Aim)? shot = null;
        // Bullets are recognised by the sprite name prefix. The ??= keeps only the first one, so
        // later shots cannot overwrite what the defender saw when it opened fire.
        host.Map.Sprites.CollectionChanged += (_, e) =>
        {
            if (e.NewItems?.OfType<SpriteEntity>().Any(item => item.Name.StartsWith("Bullet_Defender_")) == true)
            {
                shot ??= (defender.Steering.Heading, Vector2.Normalize(player.Ship.Status.Position - defender.Ship.Status.Position), gun.Angle);
            }
        };

        // The evasion runs on scaled time; the defender's attack ends after a random 5 to 30 seconds of it.
        GorgonTiming.TimeScale = 8;
        Assert.True(host.RunUntil(() => host.Code<AiShipTest>("Defender").IsUnderAttack, 200), "The defender never turned on the player.");
        // TimeScale is static and shared by every host, so it is put back to 1 and the rest of the
        // test runs at normal speed.
        GorgonTiming.TimeScale = 1;
        Assert.True(host.RunUntil(() => shot is not null, 150), "The defender never fired back.");
        (Vector2 heading, Vector2 toPlayer, float aimed) = shot!.Value;
        // A dot product of at least 0.7 allows about 45.6 degrees between the heading and the
        // direction to the player (acos 0.7 ≈ 45.6), when the heading is a unit vector.
        Assert.True(Vector2.Dot(heading, toPlayer) >= 0.7f, "The defender fired without facing the player.");
        // The direction to the player is turned into a gun angle the same way as the player's aim
        // above, so it compares directly with the gun's angle. AngleOff also copes with inputs
        // between -180 and 180, because a - b + 540 stays positive.
        Assert.True(AngleOff(MathF.Atan2(toPlayer.Y, toPlayer.X) * 180 / MathF.PI, aimed) < 1, "The gun was not aimed at the player.");
        // At least one live bullet component belongs to the defender's ship.
        Assert.True(host.Modules<BulletBehaviorComponent>().Any(bullet => bullet.Ship == defender.Ship));
    }

    [Fact]
    public void BadlyDamagedDefenderFleesAtTopSpeed()
    {
        using var host = EngineHost.Start();
        var defender = new Ai(host, "Defender");
        // With the hull at 20% of its maximum, the defender flees without ever being attacked.
        defender.Ship.Status.HullStrength = defender.Ship.ShipConfiguration.MaxHull * 0.2f;

        Assert.True(host.RunUntil(() => true, 2));

        // Fleeing means top speed and a target bearing of 180, which is straight down in steering
        // terms.
        Assert.Equal(defender.Ship.ShipConfiguration.MaxVelocitySpec, defender.Engine.TargetSpeed);
        Assert.Equal(180, defender.Steering.TargetAngle, 1);
        Assert.False(host.Code<AiShipTest>("Defender").IsUnderAttack);
    }

    [Fact]
    public void BigShipTurnsTowardEarfAndEvadesTheFirstShipItHits()
    {
        using var host = EngineHost.Start();
        var big = new Ai(host, "BigShip");
        Planet earf = host.Map.Planets.First(item => item.Name == "Earf");
        float start = big.Steering.CurrentAngle;

        Assert.True(host.RunUntil(() => true, 3));

        // Close to the planet and facing away: it brakes and turns toward it first.
        float bearing = Bearing(big.Ship.Status.Position, earf.Coordinates);
        Assert.Equal(bearing, big.Steering.TargetAngle, 1);
        Assert.Equal(0, big.Engine.TargetSpeed);
        // The current angle only has to be closer to the bearing than at the start, because the
        // turn need not finish within the short run.
        Assert.True(AngleOff(big.Steering.CurrentAngle, bearing) < AngleOff(start, bearing));

        Ship defender = host.Ship("Defender");
        // Putting the defender on BigShip's position makes the two ships meet. The evasion is then
        // recognised by the engine asking for at least 85% of top speed.
        defender.Transform.LocalPosition = big.Ship.Transform.LocalPosition;
        Assert.True(host.RunUntil(() => big.Engine.TargetSpeed >= big.Ship.ShipConfiguration.MaxVelocitySpec * 0.85f, 30), "BigShip never evaded.");
        Vector2 away = defender.Status.Position - big.Ship.Status.Position;
        // BigShip evades sideways: its target bearing is 90 degrees, within 1, off the bearing of
        // the vector from BigShip to the defender, the one named away.
        Assert.Equal(90, AngleOff(big.Steering.TargetAngle, Bearing(Vector2.Zero, away)), 1);
    }

    [Fact]
    public void CombatScanTakesTheClosestOpposingShipInRange()
    {
        using var host = EngineHost.Start();
        var defender = new Ai(host, "Defender");
        Ship player = host.Ship("Player");
        Ship big = host.Ship("BigShip");
        IReadOnlyList<Ship> ships = host.Map.Ships;

        // The defender itself is not returned, even though it is at distance 0: a range of 0.1
        // finds nothing.
        Assert.Same(player, defender.Combat.ScanForEnemies(16, ships, null));
        Assert.Null(defender.Combat.ScanForEnemies(0.1f, ships, null));

        // Seen within the scan range but farther than 16: the previous target stays.
        player.Status.Position = defender.Ship.Status.Position + new Vector2(17, 0);
        Assert.Same(big, defender.Combat.ScanForEnemies(20, ships, big));
        // With no previous target, a range of 16 misses the player at 17, so the result is null.
        Assert.Null(defender.Combat.ScanForEnemies(16, ships, null));

        player.Status.Position = defender.Ship.Status.Position + new Vector2(0.5f, 0);
        // Once the player is in the Bad faction, it no longer counts as opposing, even 0.5 away.
        player.Status.Faction = ShipFaction.Bad;
        Assert.Null(defender.Combat.ScanForEnemies(16, ships, null));
    }

    [Fact]
    public void EvasionTurnsIntoFleeingWhenTheHullIsLow()
    {
        using var host = EngineHost.Start();
        var defender = new Ai(host, "Defender");
        Ship player = host.Ship("Player");
        float maxHull = defender.Ship.ShipConfiguration.MaxHull;

        defender.Combat.BeginEvade(1, player, true);
        Assert.Equal(AiState.Evading, defender.Combat.AiState);
        // A second BeginEvade while already evading still switches between evading with shooting
        // (true) and evading without it (false).
        defender.Combat.BeginEvade(1, player, false);
        Assert.Equal(AiState.EvadingNoShooting, defender.Combat.AiState);

        // Already evading: a low hull does not turn it into a flight.
        defender.Ship.Status.HullStrength = maxHull * 0.25f;
        defender.Combat.BeginEvade(1, player, false);
        Assert.Equal(AiState.EvadingNoShooting, defender.Combat.AiState);

        // A new CombatShipBehavior over the same Standard is not evading, so UpdateEvade sees the
        // 25% hull, switches it to fleeing and returns null.
        var fresh = new CombatShipBehavior(defender.Standard);
        Assert.Null(fresh.UpdateEvade());
        Assert.Equal(AiState.Fleeing, fresh.AiState);

        // The flight turns the ship around at top speed and ends after the range, or once the hull is back.
        defender.Steering.SetAngle(30);
        // Both the steering target and the ship's own angle are set to 30, so the flight's 210 is
        // 30 + 180 whichever of the two it reads.
        defender.Ship.Transform.LocalAngle = 30;
        // Flee(2) returns false before the ship has moved, and true once the ship has moved
        // exactly 2 units; at that point the AI state goes back to Nothing.
        Assert.False(fresh.Flee(2));
        Assert.Equal(210, defender.Steering.TargetAngle, 3);
        Assert.Equal(defender.Ship.ShipConfiguration.MaxVelocitySpec, defender.Engine.TargetSpeed);
        defender.Ship.Status.Position += new Vector2(2, 0);
        Assert.True(fresh.Flee(2));
        Assert.Equal(AiState.Nothing, fresh.AiState);
        defender.Ship.Status.HullStrength = maxHull * 0.5f;
        Assert.True(fresh.Flee(2));
    }

    [Fact]
    public void AttackShootsOnlyWhenFacingAClearTargetInRange()
    {
        using var host = EngineHost.Start();
        Assert.True(host.RunUntil(() => true, 1));
        var defender = new Ai(host, "Defender");
        Ship player = host.Ship("Player");
        EngineComponent playerEngine = host.Code<EngineComponent>("Player");
        ShipGun gun = defender.Ship.ShipConfiguration.Guns[0];
        IReadOnlyList<Ship> ships = host.Map.Ships;

        // Reads and resets the gun's LastShotTime, with float.MinValue as the never-fired mark, so
        // each call reports only shots made since the previous call.
        bool Fired()
        {
            bool fired = gun.LastShotTime > float.MinValue;
            gun.LastShotTime = float.MinValue;
            return fired;
        }

        void Attack() => defender.Combat.AttackEnemies(player, playerEngine, ships, defender.Guns);

        // -p + 2d is the player's position mirrored through the defender, d + (d - p), so the
        // defender faces straight away from the player and has to turn before it can shoot.
        defender.Face(-player.Status.Position + (2 * defender.Ship.Status.Position));
        Attack();
        Assert.Equal(AiState.FaceTarget, defender.Combat.AiState);
        Assert.Equal(Bearing(defender.Ship.Status.Position, player.Status.Position), defender.Steering.TargetAngle, 1);
        Assert.False(Fired());

        defender.Face(player.Status.Position);
        Attack();
        Attack();
        Assert.Equal(AiState.GotoTarget, defender.Combat.AiState);
        Assert.True(Fired());

        // Too far to shoot.
        Vector2 near = player.Status.Position;
        // The player is moved to 1.3 units away along the same line, beyond the gun's reach, and
        // put back afterwards.
        player.Status.Position = defender.Ship.Status.Position + (Vector2.Normalize(near - defender.Ship.Status.Position) * 1.3f);
        Attack();
        Assert.False(Fired());
        player.Status.Position = near;

        // A friendly ship in the line of fire: it evades instead of shooting.
        host.Ship("BigShip").Status.Position = Vector2.Lerp(defender.Ship.Status.Position, near, 0.5f);
        Attack();
        Assert.Equal(AiState.EvadingNoShooting, defender.Combat.AiState);
        Assert.False(Fired());
        Attack();
        Assert.False(Fired());

        // A dead target ends the attack and stops the ship.
        defender.Engine.TargetSpeed = 50;
        player.Status.HullStrength = 0;
        Attack();
        Assert.Equal(AiState.Nothing, defender.Combat.AiState);
        Assert.Equal(0, defender.Engine.TargetSpeed);
    }

    [Fact]
    public void LosingTheTargetEndsAnAttackButNotAFlight()
    {
        using var host = EngineHost.Start();
        var defender = new Ai(host, "Defender");
        Ship player = host.Ship("Player");
        // No target engine is passed here, and a null target stands for a lost target.
        void Attack(Ship? target) => defender.Combat.AttackEnemies(target, null, host.Map.Ships, defender.Guns);

        defender.Face(-player.Status.Position + (2 * defender.Ship.Status.Position));
        Attack(player);
        Assert.Equal(AiState.FaceTarget, defender.Combat.AiState);
        Attack(null);
        Assert.Equal(AiState.Nothing, defender.Combat.AiState);

        defender.Ship.Status.HullStrength = defender.Ship.ShipConfiguration.MaxHull * 0.2f;
        // At 20% hull, UpdateEvade starts a flight, and the attack step with no target that
        // follows leaves the ship fleeing instead of dropping to Nothing.
        Assert.Null(defender.Combat.UpdateEvade());
        Attack(null);
        Assert.Equal(AiState.Fleeing, defender.Combat.AiState);
    }

    [Fact]
    public void StandardBehaviorsPickShipsFaceTargetsAndPaceTheApproach()
    {
        using var host = EngineHost.Start();
        var defender = new Ai(host, "Defender");
        StandardShipBehaviors std = defender.Standard;
        Ship player = host.Ship("Player");
        Ship big = host.Ship("BigShip");
        Vector2 here = defender.Ship.Status.Position;

        // The player and BigShip are both exactly 1 away. The filter argument can exclude the
        // player, which leaves BigShip, and the search with range 0.5 does not return the defender
        // itself.
        player.Status.Position = here + new Vector2(1, 0);
        big.Status.Position = here + new Vector2(0, 1);
        Assert.Same(player, std.FindClosestShip(host.Map.Ships, 2));
        Assert.Same(big, std.FindClosestShip(host.Map.Ships, 2, ship => ship != player));
        Assert.Null(std.FindClosestShip(host.Map.Ships, 0.5f));
        big.Status.Position = here + new Vector2(-1, 0);
        // With BigShip moved to the opposite side at the same distance, the player is still the
        // ship returned.
        Assert.Same(player, std.FindClosestShip(host.Map.Ships, 2));

        defender.Steering.SetAngle(90);
        // Facing +X, the target at (1, 0.9) has a unit direction with x = 1 / √1.81 ≈ 0.743, which
        // passes 0.7. The target at (1, 1.1) gives 1 / √2.21 ≈ 0.673, which does not.
        Assert.True(std.IsFacingTarget(here + new Vector2(1, 0.9f), 0.7f));
        Assert.False(std.IsFacingTarget(here + new Vector2(1, 1.1f), 0.7f));
        // A target at the ship's own position is not faced, even with a threshold of -1 that every
        // real direction would pass.
        Assert.False(std.IsFacingTarget(here, -1));

        // A wait of 0 is already over on the first call; a wait of 1000 is not.
        Assert.True(std.WaitForSeconds(0));
        Assert.False(std.WaitForSeconds(1000));

        // Far from the region it creeps at speed 1; near it, the speed that stops it there (at most top speed).
        Assert.False(std.GotoRegion(new RectangleF(here.X + 2, here.Y, 0.001f, 0.001f)));
        Assert.Equal(1, defender.Engine.TargetSpeed);
        var nearStd = new StandardShipBehaviors(defender.Ship, defender.Steering, defender.Engine);
        Assert.False(nearStd.GotoRegion(new RectangleF(here.X + 0.25f, here.Y, 0.001f, 0.001f)));
        // The expected speed is the stopping speed √(2·a·s), with a = MaxAccel and s = 25, capped
        // at top speed, for the region 0.25 away. Precision 0 compares the two values rounded to
        // whole numbers.
        float expected = MathF.Min(MathF.Sqrt(2 * defender.Ship.ShipConfiguration.MaxAccel * 25), defender.Ship.ShipConfiguration.MaxVelocitySpec);
        Assert.Equal(expected, defender.Engine.TargetSpeed, 0);
        // An offset moves the point picked in the region.
        new StandardShipBehaviors(defender.Ship, defender.Steering, defender.Engine).GotoRegion(new RectangleF(here.X + 0.25f, here.Y, 0.001f, 0.001f), new Vector2(0, 0.25f));
        // The offset (0, 0.25) moves the point to here + (0.25, 0.25), whose bearing is (45 + 450)
        // % 360 = 135 degrees.
        Assert.True(AngleOff(defender.Steering.TargetAngle, Bearing(here, here + new Vector2(0.25f, 0.25f))) < 1);

        // No escort for a dead ship, nor while the attacker is next to it.
        player.Status.Position = here + new Vector2(3, 0);
        // null! passes null as the attacker: with no attacker, a living ship 3 away and within
        // range 10 can be escorted.
        Assert.True(std.ProtectShip(player, 10, null!));
        big.Status.Position = player.Status.Position + new Vector2(1, 0);
        Assert.False(std.ProtectShip(player, 10, big));
        player.Status.HullStrength = 0;
        Assert.False(std.ProtectShip(player, 10, null!));
    }

    // The test drives the defender itself: its AiShipTest is switched off.
    private static (Ai Ship, MissionState Mission, Func<bool> Progress) Mission(EngineHost host)
    {
        var ai = new Ai(host, "Defender");
        host.Code<AiShipTest>("Defender").IsEnabled = false;
        var mission = new MissionState(ai.Ship);
        var combat = new CombatShipBehavior(ai.Standard);
        // The closure always returns false. In each RunUntil condition below, progress() only
        // advances the mission, and the right side of || decides when the run stops.
        return (ai, mission, () =>
        {
            mission.Progress(ai.Standard, combat);
            return false;
        });
    }

    /// <summary>
    /// A 0.2 by 0.2 region centred on the point.
    /// </summary>
    private static RectangleF Around(Vector2 centre) => new(centre.X - 0.1f, centre.Y - 0.1f, 0.2f, 0.2f);

    [Fact]
    public void MissionRunsItsStepsInOrder()
    {
        using var host = EngineHost.Start();
        (Ai ai, MissionState mission, Func<bool> progress) = Mission(host);
        Vector2 here = ai.Ship.Status.Position;
        RectangleF east = Around(here + new Vector2(1, 0));
        RectangleF west = Around(here + new Vector2(-1, 0));
        // Three steps: wait 1 second, go to a point 1 to the east, then go to a point 1 to the
        // west.
        mission.AddWait(1);
        mission.AddGoto(east);
        mission.AddGoto(west);
        Assert.Equal(3, mission.StepCount);

        float angle = ai.Steering.TargetAngle;
        float started = 0;
        // started records SecondsSinceStart at the first check, with 0 meaning not yet set. The
        // run ends when the target angle moves more than 1 degree from its first value, which is
        // when the first goto begins.
        Assert.True(host.RunUntil(() =>
        {
            progress();
            started = started == 0 ? GorgonTiming.SecondsSinceStart : started;
            return AngleOff(ai.Steering.TargetAngle, angle) > 1;
        }, 120), "The mission never left its wait.");
        Assert.True(GorgonTiming.SecondsSinceStart - started >= 0.95f, "The wait ended early.");
        // The first goto steers east, toward bearing 90, within 10 degrees.
        Assert.True(AngleOff(ai.Steering.TargetAngle, 90) < 10);

        // Nothing moves the ship here: it is put in each region by hand.
        Assert.False(host.RunUntil(() => progress() || AngleOff(ai.Steering.TargetAngle, 270) < 10, 20));
        ai.Ship.Status.Position = new Vector2(east.Center.X, east.Center.Y);
        Assert.True(host.RunUntil(() => progress() || AngleOff(ai.Steering.TargetAngle, 270) < 10, 120), "The second goto never started.");
        ai.Ship.Status.Position = new Vector2(west.Center.X, west.Center.Y);
        // In the last region, the engine's target speed drops to 0.
        Assert.True(host.RunUntil(() => progress() || ai.Engine.TargetSpeed == 0, 120));

        // Past the last step, progress does nothing.
        ai.Engine.TargetSpeed = 5;
        ai.Ship.Status.Position = here;
        // With speed 5 and the ship back at its start, a goto that was still active would steer or
        // change speed; instead the speed stays at 5.
        Assert.False(host.RunUntil(() => progress() || ai.Engine.TargetSpeed != 5, 10));
    }

    [Fact]
    public void MissionGoesOnAfterAStopWaitingStep()
    {
        using var host = EngineHost.Start();
        (Ai ai, MissionState mission, Func<bool> progress) = Mission(host);
        mission.AddStopWaiting();
        mission.AddGoto(Around(ai.Ship.Status.Position + new Vector2(1, 0)));

        // A StopWaiting step does not hold the mission up: the goto after it starts within the
        // short run and steers east.
        Assert.True(host.RunUntil(() => progress() || AngleOff(ai.Steering.TargetAngle, 90) < 10, 10), "The mission stays on its StopWaiting step.");
    }
}
