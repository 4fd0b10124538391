using System.Numerics;
using Gorgon.Timing;
using SpacePewPew.Components.Code;
using SpacePewPew.Entities;

namespace SpacePewPew.Tests;

public class LoopTests
{
    [Fact]
    public void FixedStepsOfASixtiethFollowTheCappedFrameTime()
    {
        using var host = EngineHost.Start();
        host.StopAi();
        // A lifetime of 10 s keeps the bullet alive for the whole measurement.
        host.Ship("Player").ShipConfiguration.Guns[0].BulletLifeTime = 10;
        host.Code<ShipGunComponent>("Player").PewPew();
        SpriteEntity bullet = host.Map.Sprites.Single(item => item.Name.StartsWith("Bullet_Player_"));
        // One frame runs before the start position is read, so the distance counts only the frames
        // after it.
        host.RunUntil(() => true, 1);
        Vector3 start = bullet.Transform.LocalPosition;

        // A bullet from a ship at rest moves 1.25 units a second, in fixed steps only.
        float capped = 0;
        // This sums each frame's delta, capped at 1/30 s as the engine caps it, until one second
        // of capped time has passed. It allows at most 200 frames.
        host.RunUntil(() => (capped += Math.Min(GorgonTiming.Delta, 1 / 30.0f)) >= 1.0f, 200);
        float moved = (bullet.Transform.LocalPosition - start).Length() / 1.25f;

        // Fixed 1/60 s steps can trail or lead the capped time by up to one step. For example,
        // with capped 1.02 the range is about 1.002 to 1.038.
        Assert.InRange(moved, capped - 1 / 60.0f - 0.001f, capped + 1 / 60.0f + 0.001f);
    }

    [Fact]
    public void TimeScaleZeroStopsScaledTimeAndTheUpdatesOnIt()
    {
        using var host = EngineHost.Start();
        host.StopAi();
        EngineComponent engine = host.Code<EngineComponent>("Player");
        host.Ship("Player").ShipConfiguration.Guns[0].BulletLifeTime = 10;
        host.Code<ShipGunComponent>("Player").PewPew();
        SpriteEntity bullet = host.Map.Sprites.Single(item => item.Name.StartsWith("Bullet_Player_"));
        Planet earf = host.Map.Planets[0];
        engine.TargetSpeed = 50;
        // The engine gets a target above its speed, so a speed that holds still under a zero time
        // scale shows its update was skipped.
        host.RunUntil(() => false, 5);

        // Frames keep running while scaled time stops. Clock, speed and planet position must stay
        // exactly as they were.
        GorgonTiming.TimeScale = 0;
        (float, float, Vector3) Snapshot() => (GorgonTiming.SecondsSinceStart, engine.CurrentSpeed, earf.Transform.LocalPosition);
        var before = Snapshot();
        int frames = host.Frames;
        host.RunUntil(() => false, 10);

        Assert.True(host.PewPew.IsPaused);
        Assert.Equal(frames + 10, host.Frames);
        Assert.Equal(0, GorgonTiming.Delta);
        Assert.Equal(before, Snapshot());
        Assert.True(host.Map.Sprites.Contains(bullet));

        GorgonTiming.TimeScale = 1;
        host.RunUntil(() => false, 3);
        // With the scale back at 1 the same updates move again, so the frozen values came from the
        // scale and not from a stall.
        Assert.True(engine.CurrentSpeed > before.Item2);
        Assert.True(GorgonTiming.SecondsSinceStart > before.Item1);
    }
}
