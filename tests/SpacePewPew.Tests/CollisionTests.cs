/*
 * Checks the collision system's two scan passes on the map's player and defender ships. The pass
 * with the flag set reports pairs whose boxes overlap. The other reports pairs whose shapes
 * overlap, each with a minimum separation vector. Place moves and turns the ships, runs one frame
 * so their bounds are measured, and returns the box pairs as "collider-collidee" names. It also
 * returns the shape hits that involve the defender, each with its vector and the offset from
 * collidee to collider. The AI is stopped first so no other ship moves the pair.
 */
using System.Numerics;
using Gorgon.Renderers;
using SpacePewPew.Components.Code;
using SpacePewPew.Entities;

namespace SpacePewPew.Tests;

public class CollisionTests
{
    // Moves the defender beside the player (both at the angle given) and scans after a frame has measured them.
    private static (string[] Broad, (Vector2 Mtv, Vector2 Apart)[] Narrow) Place(EngineHost host, float x, float y, float angle)
    {
        Ship player = host.Ship("Player"), defender = host.Ship("Defender");
        defender.Transform.LocalPosition = new Vector3(x, y, 0);
        // The angle goes to the defender's steering and straight onto its transform, so the
        // measured frame already sees it turned.
        defender.GetCode<SteeringComponent>()!.SetAngle(angle);
        defender.Transform.LocalAngle = angle;
        player.GetCode<SteeringComponent>()!.SetAngle(angle);
        // One frame so the axis-aligned colliders take on the new position and angle before
        // scanning.
        host.RunUntil(() => true, 1);

        var view = new Vector2(host.Map.MainCamera.ViewSize.Width, host.Map.MainCamera.ViewSize.Height);
        // Each touching pair appears once in each order, written as collider name, dash, collidee
        // name.
        string[] broad = host.PewPew.CollisionSystem.Scan(host.Map.AabbColliders, view, true).Select(item => $"{item.colliderEntity.Name}-{item.collideeEntity.Name}").ToArray();
        (Vector2, Vector2)[] narrow = host.PewPew.CollisionSystem.Scan(host.Map.AabbColliders, view, false)
                                          .Where(item => item.colliderEntity == defender || item.collideeEntity == defender)
                                          .Select(item => (item.minSeparationVector, (item.colliderEntity.Transform.Position - item.collideeEntity.Transform.Position).ToVector2()))
                                          .ToArray();
        return (broad, narrow);
    }

    /// <summary>
    /// Rows cover, in turn: overlap on the right, overlap on the left, a diagonal placement at 45°
    /// whose boxes meet but whose shapes do not (no shape hits), and a placement above where
    /// nothing touches.
    /// </summary>
    [Theory]
    [InlineData(0.05f, 0.01f, 0f, true, 0.04375f)]
    [InlineData(-0.05f, 0f, 0f, true, 0.04375f)]
    [InlineData(-0.066f, 0.066f, 45f, true, 0f)]
    [InlineData(0f, 0.12f, 0f, false, 0f)]
    public void ScanFindsTouchingShipsBothWaysByBoxThenByShape(float x, float y, float angle, bool boxes, float overlap)
    {
        using var host = EngineHost.Start();
        host.StopAi();
        (string[] broad, (Vector2 Mtv, Vector2 Apart)[] narrow) = Place(host, x, y, angle);

        // Sorting in descending order puts "Player-Defender" before "Defender-Player", since 'P'
        // sorts after 'D'.
        Assert.Equal(boxes ? ["Player-Defender", "Defender-Player"] : [], broad.Where(item => item.Contains("Defender")).OrderByDescending(item => item));
        // A shape overlap yields two hits, one per order of the pair.
        Assert.Equal(overlap > 0 ? 2 : 0, narrow.Length);
        // The vector moves the collider out of the collidee, whichever side it touches from.
        Assert.All(narrow, hit => Assert.Equal(overlap, hit.Mtv.Length(), 4));
        // A positive dot product with the collidee-to-collider offset means the vector pushes the
        // ships apart.
        Assert.All(narrow, hit => Assert.True(Vector2.Dot(hit.Mtv, hit.Apart) > 0, $"{hit.Mtv} points into the other ship."));
    }

    [Fact]
    public void DisabledShipsInactiveCollidersAndIgnoredTypesAreSkipped()
    {
        using var host = EngineHost.Start();
        host.StopAi();
        Ship defender = host.Ship("Defender");
        // Baseline: this placement gives two shape hits before anything is switched off.
        Assert.Equal(2, Place(host, 0.05f, 0.01f, 0).Narrow.Length);

        // Each switch is undone before the next one, so every empty result has a single cause.
        defender.Collider!.IsActive = false;
        Assert.Empty(Place(host, 0.05f, 0.01f, 0).Broad.Where(item => item.Contains("Defender")));
        defender.Collider.IsActive = true;

        // Ignoring the Ship type drops the pair even while the collider is active.
        defender.Collider.IgnoreCollisionsWith.Add(typeof(Ship));
        Assert.Empty(Place(host, 0.05f, 0.01f, 0).Broad.Where(item => item.Contains("Defender")));
        defender.Collider.IgnoreCollisionsWith.Clear();

        defender.IsEnabled = false;
        Assert.Empty(Place(host, 0.05f, 0.01f, 0).Broad.Where(item => item.Contains("Defender")));
    }
}
