/*
 * Exercises ship behavior in a running engine, frame by frame. Each test starts an EngineHost and
 * mostly calls StopAi first. It feeds keys or mouse events, or sets component values directly, and
 * then advances frames with RunUntil while checking EngineComponent, SteeringComponent,
 * ShipGunComponent and CloakComponent. Step repeats the engine's capped frame delta, so tests can
 * compute what each frame should do and compare it with the component's state inside the RunUntil
 * callbacks.
 */
using System.Numerics;
using System.Windows.Forms;
using Gorgon.Timing;
using SpacePewPew.Components.Code;
using SpacePewPew.Entities;
using SpacePewPew.Mapping.Data;

namespace SpacePewPew.Tests;

public class ShipTests
{
    // The frame delta the engine's updates see (capped at 1/30 s).
    private static float Step => Math.Min(GorgonTiming.Delta, 1 / 30.0f);

    [Fact]
    public void HoldingWThrottlesUpAndTheWorldScrollsPastTheShip()
    {
        using var host = EngineHost.Start();
        host.StopAi();
        Ship player = host.Ship("Player");
        Planet earf = host.Map.Planets.First(item => item.Name == "Earf");
        Vector3 earfStart = earf.Transform.LocalPosition;
        EngineComponent engine = player.GetCode<EngineComponent>()!;

        // W is held for 30 frames: the target climbs 8 (300 / 40, rounded up) a second of the time it was seen down.
        float held = 0;
        host.Key("keydown w", Keys.W);
        host.RunUntil(() =>
        {
            // Adds up the same delta the engine uses, so held is the time the engine saw W down;
            // returning false uses every one of the 30 frames.
            held += Step;
            return false;
        }, 30);
        host.Key("keyup w", Keys.W);
        float target = engine.TargetSpeed;
        // For example, 30 frames at 1/60 s make held 0.5 and the target 4, to three decimals.
        Assert.Equal(8 * held, target, 3);
        // Waits up to 300 frames for the speed to reach the target, then runs 5 more so the
        // positions settle.
        Assert.True(host.RunUntil(() => engine.CurrentSpeed >= engine.TargetSpeed, 300));
        host.RunUntil(() => false, 5);

        // Releasing W leaves the target where it was.
        Assert.Equal(target, engine.TargetSpeed);
        // The player stays at the origin while the world moves the other way.
        Assert.Equal(Vector3.Zero, player.Transform.LocalPosition);
        Vector2 moved = new(earf.Transform.LocalPosition.X - earfStart.X, earf.Transform.LocalPosition.Y - earfStart.Y);
        Assert.True(moved.Length() > 0);
        // Earf's displacement is the exact negation of the player's Status.Position, to four
        // decimals.
        Assert.Equal(-player.Status.Position.X, moved.X, 4);
        Assert.Equal(-player.Status.Position.Y, moved.Y, 4);
    }

    [Fact]
    public void HoldingSpaceFiresAtMostOncePerSecond()
    {
        using var host = EngineHost.Start();
        host.StopAi();
        var shots = new List<float>();
        // Records the game time whenever a sprite named Bullet_Player_ enters the sprite
        // collection, using the event's NewItems.
        host.Map.Sprites.CollectionChanged += (_, e) =>
        {
            if (e.NewItems?.OfType<SpriteEntity>().Any(item => item.Name.StartsWith("Bullet_Player_")) == true)
            {
                shots.Add(GorgonTiming.SecondsSinceStart);
            }
        };

        host.Key("keydown space", Keys.Space);
        // Space stays held until three shots are counted, within 3000 frames.
        Assert.True(host.RunUntil(() => shots.Count == 3, 3000));
        host.Key("keyup space", Keys.Space);

        // Zip with Skip(1) pairs each shot with the next, so three shots give two gaps, each
        // checked against 0.99 s.
        Assert.All(shots.Zip(shots.Skip(1), (a, b) => b - a), gap => Assert.True(gap >= 0.99f, $"gap {gap}"));
    }

    [Fact]
    public void PauseKeyTogglesScaledTime()
    {
        using var host = EngineHost.Start();
        host.Key("keydown Pause", Keys.Pause);
        Assert.True(host.RunUntil(() => host.PewPew.IsPaused, 5));
        host.Key("keyup Pause", Keys.Pause);
        // Once paused, SecondsSinceStart must not move across 10 frames.
        float paused = GorgonTiming.SecondsSinceStart;
        host.RunUntil(() => false, 10);
        Assert.Equal(paused, GorgonTiming.SecondsSinceStart);

        host.Key("keydown Pause", Keys.Pause);
        Assert.True(host.RunUntil(() => !host.PewPew.IsPaused, 5));
        host.Key("keyup Pause", Keys.Pause);
        // Unpausing brings the time scale back to 1.
        Assert.Equal(1.0f, GorgonTiming.TimeScale);
    }

    [Fact]
    public void HAndPeriodJumpTheFloatingOrigin()
    {
        using var host = EngineHost.Start();
        host.StopAi();
        Ship player = host.Ship("Player");
        Planet earf = host.Map.Planets.First(item => item.Name == "Earf");
        Planet luna = host.Map.Planets.First(item => item.Name == "Luna");
        // Luna's offset from Earf is taken before the jump, so the jump can be shown to move both
        // planets together.
        Vector3 lunaFromEarf = luna.Transform.LocalPosition - earf.Transform.LocalPosition;

        host.Key("keydown h", Keys.H);
        // The exact check of 0 means H puts Earf exactly at the origin.
        Assert.True(host.RunUntil(() => earf.Transform.LocalPosition.X == 0 && earf.Transform.LocalPosition.Y == 0, 5));
        host.Key("keyup h", Keys.H);
        Assert.Equal(lunaFromEarf.Y, (luna.Transform.LocalPosition - earf.Transform.LocalPosition).Y, 4);
        // The player and the main camera stay at the origin; only the world moves.
        Assert.Equal(Vector3.Zero, player.Transform.LocalPosition);
        Assert.Equal(Vector3.Zero, host.Map.MainCamera.Transform.LocalPosition);

        host.Key("keydown period", Keys.OemPeriod);
        Assert.True(host.RunUntil(() => earf.Transform.LocalPosition.X != 0, 5));
        host.Key("keyup period", Keys.OemPeriod);
        // Period moves the origin away from Earf to these coordinates, while Luna's X offset from
        // Earf stays the same.
        Assert.Equal(-10.25f, earf.Transform.LocalPosition.X, 4);
        Assert.Equal(-5f, earf.Transform.LocalPosition.Y, 4);
        Assert.Equal(lunaFromEarf.X, (luna.Transform.LocalPosition - earf.Transform.LocalPosition).X, 4);
    }

    [Fact]
    public void EngineAcceleratesAtMaxAccelToTheTargetAndKeepsToTheSpec()
    {
        using var host = EngineHost.Start();
        host.StopAi();
        Ship ship = host.Ship("Player");
        EngineComponent engine = ship.GetCode<EngineComponent>()!;
        // The expected values below rely on these two configured numbers.
        Assert.Equal(305, ship.ShipConfiguration.MaxVelocitySpec);
        Assert.Equal(40.125f, ship.ShipConfiguration.MaxAccel);

        // Each frame moves the speed by MaxAccel * delta toward the target, and never past it.
        float expected = 0;
        // Accelerates from 0 to 3 and then slows to 1. At 1/60 s a step is about 0.669, so 3 is
        // reached on the fifth frame (4 × 0.669 = 2.675, then the step is cut off at 3), and 1 on
        // the third frame down.
        foreach (float target in new[] { 3.0f, 1.0f })
        {
            engine.TargetSpeed = target;
            Assert.True(host.RunUntil(() =>
            {
                float step = ship.ShipConfiguration.MaxAccel * Step;
                expected = expected < target ? Math.Min(expected + step, target) : Math.Max(expected - step, target);
                Assert.Equal(expected, engine.CurrentSpeed, 3);
                // Velocity is the per-frame distance; for example, speed 3 at 1/60 s gives 0.0005.
                Assert.Equal(engine.CurrentSpeed * 0.01f * Step, engine.Velocity, 5);
                return engine.CurrentSpeed == target;
            }, 100));
        }

        // Damage that drops the top speed below the target holds the ship at the top speed, frame after frame.
        engine.TargetSpeed = 3;
        // The top speed falls below the target of 3, so the speed must stay at 2 or below.
        ship.ShipConfiguration.MaxVelocity = 2;
        int atTop = 0;
        Assert.True(host.RunUntil(() =>
        {
            Assert.True(engine.CurrentSpeed <= 2, $"speed {engine.CurrentSpeed}");
            // The && only counts frames spent exactly at 2, so success needs ten of them.
            return (engine.CurrentSpeed == 2) && (++atTop == 10);
        }, 100));

        engine.TargetSpeed = 100000;
        host.RunUntil(() => true, 1);
        // One frame is enough to clamp an oversized target to MaxVelocitySpec, which is 305.
        Assert.Equal(ship.ShipConfiguration.MaxVelocitySpec, engine.TargetSpeed);

        // Stop zeroes both speeds at once, without running a frame.
        engine.Stop();
        Assert.Equal(0, engine.CurrentSpeed);
        Assert.Equal(0, engine.TargetSpeed);
    }

    [Fact]
    public void EngineNozzleBrightensAndStretchesWithTheSpeed()
    {
        using var host = EngineHost.Start();
        host.StopAi();
        Ship ship = host.Ship("Player");
        EngineComponent engine = ship.GetCode<EngineComponent>()!;
        engine.TargetSpeed = ship.ShipConfiguration.MaxVelocity * 0.25f;
        Assert.True(host.RunUntil(() => engine.CurrentSpeed == engine.TargetSpeed, 2000));
        // Five more frames after reaching the speed, so the sprite values are checked in a steady
        // state.
        host.RunUntil(() => false, 5);

        // A quarter of top speed gives 0.25^0.57 (about 0.45) of the tint, and the nozzle twice that in height, frame after frame.
        float tint = MathF.Pow(0.25f, 0.57f) + (0.25f * 0.001f);
        Assert.Equal(tint, ship.EngineSprite!.Tint.Alpha, 3);
        // Only the height follows the speed; the width stays 1.
        Assert.Equal(1, ship.EngineSprite.Scale.X);
        Assert.Equal(tint * 2, ship.EngineSprite.Scale.Y, 3);
    }

    [Fact]
    public void WarpStretchesInClimbsAndComesBackToTheSpeedBeforeIt()
    {
        using var host = EngineHost.Start();
        host.StopAi();
        Ship ship = host.Ship("Player");
        EngineComponent engine = ship.GetCode<EngineComponent>()!;
        // The speed before warp, which must come back after it.
        engine.TargetSpeed = 2;
        Assert.True(host.RunUntil(() => engine.CurrentSpeed == 2, 100));

        var states = new List<WarpState> { engine.Warp };
        float maxScale = 0;
        // Records each change of warp state without repeats and the largest Y scale seen; it
        // returns false so the || goes on to the real stop condition.
        bool Track()
        {
            if (states[^1] != engine.Warp)
            {
                states.Add(engine.Warp);
            }
            maxScale = Math.Max(maxScale, ship.Transform.LocalScale.Y);
            return false;
        }

        engine.TargetWarpFactor = 30000;
        Assert.True(host.RunUntil(() => Track() || engine.CurrentSpeed == 30000, 300));
        // At warp the ship's Y scale settles at 1.25, after peaking at 2.5 while entering.
        Assert.Equal(1.25f, ship.Transform.LocalScale.Y);
        Assert.Equal(2.5f, maxScale);

        engine.TargetWarpFactor = 0;
        Assert.True(host.RunUntil(() => Track() || engine.Warp == WarpState.NotAtWarp, 200));

        // The states must follow this exact order, with no step skipped or repeated.
        Assert.Equal([WarpState.NotAtWarp, WarpState.EnteringWarp, WarpState.EnteringWarp2, WarpState.AtWarp, WarpState.ExitingWarp, WarpState.NotAtWarp], states);
        Assert.Equal(2, engine.CurrentSpeed);
        Assert.Equal(2, engine.TargetSpeed);
        Assert.Equal(1.0f, ship.Transform.LocalScale.Y);
    }

    [Fact]
    public void SteeringTurnsTheShortWayAtTheTurnRate()
    {
        using var host = EngineHost.Start();
        host.StopAi();
        Ship ship = host.Ship("Player");
        SteeringComponent steering = ship.GetCode<SteeringComponent>()!;
        // Starting at 10 degrees, the target of 350 is 20 degrees away through 0, not 340 the
        // other way.
        steering.SetAngle(10);

        foreach ((float target, Vector2? heading) in new (float, Vector2?)[] { (350, null), (90, new Vector2(1, 0)) })
        {
            float last = steering.CurrentAngle;
            if (heading is null)
            {
                steering.TargetAngle = target;
            }
            else
            {
                // SetHeading with (1, 0) returns 90 degrees, which is 100 degrees from 350 when
                // passing through 0.
                Assert.Equal(target, steering.SetHeading(heading.Value), 3);
            }

            Assert.True(host.RunUntil(() =>
            {
                // Maps the raw difference into -180 to 180 before taking its size; for example,
                // 359 to 1 gives ((-358 + 540) % 360) - 180 = 2.
                float turned = Math.Abs(((steering.CurrentAngle - last + 540) % 360) - 180);
                Assert.True(turned <= ship.ShipConfiguration.MaxTurnRate * Step + 0.01f, $"turned {turned}");
                // Staying between 350 and 90 through 0 proves both turns take the short way.
                Assert.True(steering.CurrentAngle is >= 350 or <= 90, $"angle {steering.CurrentAngle}");
                // The steering angle is applied to the ship's transform in the same frame.
                Assert.Equal(steering.CurrentAngle, ship.Transform.LocalAngle);
                last = steering.CurrentAngle;
                return Math.Abs(steering.CurrentAngle - target) < 0.001f;
            }, 200));
        }

        // At 90 degrees the heading is (1, 0).
        Assert.Equal(1, steering.Heading.X, 3);
        Assert.Equal(0, steering.Heading.Y, 3);
    }

    [Fact]
    public void GunsFireAtTheirRateAndBulletsFadeAndDieAfterTheirLifetime()
    {
        using var host = EngineHost.Start();
        host.StopAi();
        ShipGunComponent guns = host.Code<ShipGunComponent>("Player");
        Components.ShipGun gun = host.Ship("Player").ShipConfiguration.Guns[0];
        IEnumerable<SpriteEntity> Bullets() => host.Map.Sprites.Where(item => item.Name.StartsWith("Bullet_Player_")).ToArray();

        guns.PewPew();
        // The second shot comes before the fire rate has passed, so only one bullet exists.
        guns.PewPew();
        SpriteEntity bullet = Assert.Single(Bullets());
        Assert.True(bullet.IsEnabled && bullet.IsVisible);
        float shot = gun.LastShotTime;
        Vector3 start = bullet.Transform.LocalPosition;

        // Once FireRate seconds have passed since the last shot, the next PewPew must fire a
        // second bullet.
        Assert.True(host.RunUntil(() => GorgonTiming.SecondsSinceStart - shot >= gun.FireRate, 100));
        guns.PewPew();
        Assert.Equal(2, Bullets().Count());
        // The first bullet has moved since it was fired.
        Assert.NotEqual(start, bullet.Transform.LocalPosition);

        Assert.True(host.RunUntil(() =>
        {
            float age = GorgonTiming.SecondsSinceStart - shot;
            if (host.Map.Sprites.Contains(bullet))
            {
                // The alpha fades in a straight line with age; for example, a lifetime of 2 and an
                // age of 0.5 give 0.75.
                Assert.Equal(1 - age / gun.BulletLifeTime, bullet.Sprite.Tint.Alpha, 3);
            }
            return !host.Map.Sprites.Contains(bullet);
        }, 300));
        // The bullet is removed no earlier than its lifetime and no more than 0.5 s after it, from
        // both the sprites and the entities.
        Assert.InRange(GorgonTiming.SecondsSinceStart - shot, gun.BulletLifeTime, gun.BulletLifeTime + 0.5f);
        Assert.False(host.Map.Entities.Contains(bullet));
    }

    [Fact]
    public void AShotAimedPastTheGunArcLeavesAlongItsNearerEdge()
    {
        using var host = EngineHost.Start();
        host.StopAi();
        // The ship faces up; an aim of 170 degrees (left, a little down) is 100 degrees left of its nose, past the -45 edge.
        host.Ship("Player").ShipConfiguration.Guns[0].Angle = 170;
        host.Code<ShipGunComponent>("Player").PewPew();
        SpriteEntity bullet = host.Map.Sprites.Single(item => item.Name.StartsWith("Bullet_Player_"));

        // One frame applies the gun arc limit to the bullet.
        Assert.True(host.RunUntil(() => true, 1));
        Assert.Equal(-45, bullet.Transform.LocalAngle, 3);
    }

    [Fact]
    public void CloakShimmersTheDisplacementSpriteOfTheShipThatHasIt()
    {
        using var host = EngineHost.Start();
        host.StopAi();
        Ship big = host.Ship("BigShip");
        Ship player = host.Ship("Player");
        CloakComponent cloak = big.GetCode<CloakComponent>()!;

        float first = cloak.CloakAmount;
        // Waits for the cloak value to change, then runs five more frames before checking.
        Assert.True(host.RunUntil(() => cloak.CloakAmount != first, 100));
        host.RunUntil(() => false, 5);

        Assert.InRange(cloak.CloakAmount, -0.125f, 0.125f);
        Assert.Equal(cloak.CloakAmount, big.DisplaceSprite!.Strength);
        float angle = big.Transform.Angle * MathF.PI / 180;
        // Cosine and sine of the world angle are mapped from -1..1 to 0..1; for example, an angle
        // of 0 gives (1, 0.5).
        Assert.Equal((MathF.Cos(angle) + 1) * 0.5f, big.DisplaceSprite.ChromaticAberrationScale.X, 2);
        Assert.Equal((MathF.Sin(angle) + 1) * 0.5f, big.DisplaceSprite.ChromaticAberrationScale.Y, 2);

        Assert.False(big.Status.IsCloaked);
        big.IsVisible = false;
        player.IsVisible = false;
        // IsCloaked follows visibility only for the ship that has a cloak.
        Assert.True(big.Status.IsCloaked);
        Assert.False(player.Status.IsCloaked);

        // Unloading the map clears the cloak flag.
        host.PewPew.UnloadMap();
        Assert.False(big.ShipConfiguration.HasCloak);
    }

    [Fact]
    public void CloakOnAShipWithoutADisplacementSpriteLetsTheFramesRun()
    {
        // The host is not attached yet, so the template change comes before the cloak component
        // runs.
        using var host = EngineHost.Start(attach: false);
        // The big ship's template, less its displacement sprite, is applied before its cloak starts.
        Ship big = host.Ship("BigShip");
        ShipData data = host.Loader.GetMapData<ShipData>("/Ships/Big.ppMapShip");
        data.DisplaceSprite = null;
        big.UpdateFromTemplate(data);
        host.Attach();

        int frames = host.Frames;
        host.RunUntil(() => false, 10);
        // All ten frames ran, so a cloak without its sprite does not stop the loop.
        Assert.Equal(frames + 10, host.Frames);
        Assert.False(big.ShipConfiguration.HasCloak);
    }

    [Fact]
    public void LeftClickSteersToTheCursorAndItsReleaseIsReportedAfterTheFrame()
    {
        using var host = EngineHost.Start();
        host.StopAi();
        SteeringComponent steering = host.Code<SteeringComponent>("Player");
        // One frame runs first, so TargetAngle holds its value before the click.
        Assert.True(host.RunUntil(() => true, 1));
        float start = steering.TargetAngle;
        var size = host.Form.ClientSize;

        // Up and left of the ship at the middle of the view.
        host.Mouse("mousedown 1", MouseButtons.Left, new System.Drawing.Point(size.Width / 4, size.Height / 4));
        Assert.True(host.RunUntil(() => steering.TargetAngle != start, 5));
        // A target between 270 and 360 degrees points up and to the left.
        Assert.InRange(steering.TargetAngle, 270, 360);

        // Released between frames, after the frame that read the click: the next frame still reports it, once.
        host.Mouse("mouseup 1", MouseButtons.Left, new System.Drawing.Point(size.Width / 4, size.Height / 4));
        Assert.True(host.RunUntil(() => true, 1));
        Assert.True(host.Input.IsMouseButtonUp(MouseButtons.Left));
        // The first query reports the release and the second does not, so it is seen only once.
        Assert.False(host.Input.IsMouseButtonUp(MouseButtons.Left));
    }
}
