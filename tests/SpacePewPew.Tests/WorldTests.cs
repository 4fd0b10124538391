/*
 * Checks planets, stars and lights loaded from the test map, both as data and as drawn pixels.
 * Rendering tests take the scene through Pixels.Of and sample the pixel at the center of an
 * entity's bounds. Other tests run frames after changing templates, parallax, angles or parents
 * and compare the resulting bounds with sizes worked out from rotation and parallax. Light
 * internals are reached through reflection, and a directional light's position is checked against
 * its direction.
 */
using System.Drawing;
using System.Numerics;
using System.Reflection;
using Gorgon.Graphics;
using Gorgon.Renderers.Lights;
using SpacePewPew.Entities;
using SpacePewPew.Mapping.Data;
using RectangleF = SharpDX.RectangleF;

namespace SpacePewPew.Tests;

// Planets, stars and lights (J15).
public class WorldTests
{
    /// <summary>
    /// Samples the pixel at the center of the bounds, with its coordinates truncated to int.
    /// </summary>
    private static Color At(Bitmap scene, RectangleF bounds) => scene.GetPixel((int)bounds.Center.X, (int)bounds.Center.Y);

    [Fact]
    public void PlanetsStarsAndTheLightComeFromTheMapAndPlanetsAndStarsAreDrawn()
    {
        using var host = EngineHost.Start();
        Assert.True(host.RunUntil(() => true, 1));
        Bitmap scene = Pixels.Of(host, Pixels.Scene);
        Planet earf = host.Map.Planets.First(item => item.Name == "Earf");
        Planet luna = host.Map.Planets.First(item => item.Name == "Luna");

        foreach (Planet planet in new[] { earf, luna })
        {
            // A planet's Coordinates are its world X and Y.
            Assert.Equal(new Vector2(planet.Transform.Position.X, planet.Transform.Position.Y), planet.Coordinates);
            Assert.Equal(12, planet.Radar.IconSize);
            Assert.Equal(new GorgonColor(0.2f, 0.5f, 1, 1), planet.Radar.Color);
            Assert.True(At(scene, planet.Aabb.Bounds).Is(40, 120, 200), $"{planet.Name} is not drawn with its texture.");
        }
        // Luna is drawn half as wide as Earf, within one pixel.
        Assert.Equal(earf.Aabb.Bounds.Width / 2, luna.Aabb.Bounds.Width, 1);
        Ship player = host.Ship("Player");
        Assert.True(At(scene, player.Aabb.ComponentBounds[player.ShipSprite]).R > 150, $"The lit ship is not drawn: {At(scene, player.Aabb.ComponentBounds[player.ShipSprite])}.");

        Star sun = Assert.Single(host.Map.Stars);
        Color star = At(scene, sun.Aabb.Bounds);
        Assert.True(star.R > 200 && star.G > 120, $"The star is not drawn: {star}.");

        Light light = Assert.Single(host.Map.Lights);
        Assert.Equal(LightType.Point, light.LightType);
        // The light affects exactly the Planets and Ships queues, in this order.
        Assert.Equal(["Planets", "Ships"], light.Queues);
    }

    [Fact]
    public void PlanetPartsAreSizedFromThePlanetAndFollowItsTemplate()
    {
        using var host = EngineHost.Start();
        Planet earf = host.Map.Planets.First(item => item.Name == "Earf");
        Assert.True(host.RunUntil(() => true, 1));
        RectangleF plain = earf.Aabb.ComponentBounds[earf.PlanetSprite];
        float turn = earf.PlanetaryRing!.Angle * MathF.PI / 180;

        Assert.Equal(plain.Width * 1.25f, earf.Aabb.ComponentBounds[earf.AtmosphereSprite!].Width, 1);
        // A box rotated by θ, between 0 and 90 degrees, is w(cos θ + sin θ) wide; the ring is
        // twice the planet's width, so θ = 0 gives 2w.
        Assert.Equal(plain.Width * 2 * (MathF.Cos(turn) + MathF.Sin(turn)), earf.Aabb.ComponentBounds[earf.PlanetaryRing].Width, 1);
        // The planet's box takes in the ring; the glow map is drawn at its strength.
        Assert.Equal(earf.Aabb.ComponentBounds[earf.PlanetaryRing], earf.Aabb.Bounds);
        Assert.Equal(plain.Center, earf.Aabb.Bounds.Center);
        Assert.Equal(GorgonColor.White * 0.5f, earf.PlanetGlowMap!.Tint);

        PlanetData data = host.Loader.GetMapData<PlanetData>("/Planets/Earth.ppMapPlanet");
        // Keeps the current position, so applying the template only removes the optional parts.
        data.Transform.Position = earf.Transform.Position;
        data.Radar.IconSize = 20;
        data.AtmosphereSprite = null;
        data.PlanetRingSprite = null;
        data.PlanetGlowMap = null;
        earf.UpdateFromTemplate(data);
        Assert.True(host.RunUntil(() => true, 1));
        Assert.Equal(20, earf.Radar.IconSize);
        Assert.Null(earf.AtmosphereSprite);
        Assert.Null(earf.PlanetaryRing);
        Assert.Null(earf.PlanetGlowMap);
        // Without the ring the bounds shrink back to the plain planet sprite.
        Assert.Equal(plain, earf.Aabb.Bounds);
    }

    [Fact]
    public void StarIsPlacedByItsParallaxAndTurnedByItsAngle()
    {
        using var host = EngineHost.Start();
        Star sun = host.Map.Stars[0];
        SharpDX.Size2 view = host.Map.MainCamera.ViewSize;
        // The view center plus the position scaled by half the view width divided by the parallax;
        // for example, width 800, X 0.5 and parallax 2 give 400 + 0.5 × 200 = 500.
        Vector2 Expected(int parallax) => new Vector2(view.Width / 2f, view.Height / 2f) + (new Vector2(sun.Transform.Position.X, sun.Transform.Position.Y) * (view.Width / 2f / parallax));

        Assert.True(host.RunUntil(() => true, 1));
        Assert.Equal(Expected(sun.Transform.Parallax), new Vector2(sun.Aabb.Bounds.Center.X, sun.Aabb.Bounds.Center.Y));

        sun.Transform.LocalParallax = 1;
        sun.Transform.LocalAngle = 30;
        Assert.True(host.RunUntil(() => true, 1));
        Assert.Equal(Expected(1), new Vector2(sun.Aabb.Bounds.Center.X, sun.Aabb.Bounds.Center.Y));
        Assert.True(sun.Aabb.Bounds.Width > 96 * 1.3f);
        // The angle is applied once, not again on every frame.
        float turned = 96 * (MathF.Cos(MathF.PI / 6) + MathF.Sin(MathF.PI / 6));
        for (int i = 0; i < 3; ++i)
        {
            Assert.True(host.RunUntil(() => true, 1));
            Assert.Equal(turned, sun.Aabb.Bounds.Width, 1);
        }

        // A child that ignores its parent's rotation keeps its own angle, as it keeps its place.
        Planet earf = host.Map.Planets.First(item => item.Name == "Earf");
        // With IgnoreParentRotation set, a parent turned 45 degrees leaves the sun's width as it
        // was.
        sun.Transform.Parent = earf.Transform;
        sun.Transform.IgnoreParentRotation = true;
        earf.Transform.LocalAngle = 45;
        Assert.True(host.RunUntil(() => true, 1));
        Assert.Equal(turned, sun.Aabb.Bounds.Width, 1);
    }

    [Fact]
    public void DirectionalLightSitsOneUnitBackAlongItsDirection()
    {
        using var host = EngineHost.Start(attach: false);
        Light light = Assert.Single(host.Map.Lights);
        // The point light handed to the renderer takes a new range.
        light.Range = 9;
        // Calls the private GetGpuLight to check that the renderer's point light takes the new
        // range.
        var gpu = (GorgonPointLight)typeof(Light).GetMethod("GetGpuLight", BindingFlags.NonPublic | BindingFlags.Instance)!.Invoke(light, null)!;
        Assert.Equal(9, gpu.Range);

        Vector3 placed = light.Transform.LocalPosition;
        light.Direction = new Vector3(1, 0, 0);
        // For a point light, setting the direction leaves its position as it was.
        Assert.Equal(placed, light.Transform.LocalPosition);

        light.LightType = LightType.Directional;
        light.Direction = new Vector3(0, 0, 5);
        // A directional light sits at the negated unit direction: (0, 0, 5) gives (0, 0, -1), and
        // (3, 4, 0), with length 5, gives (-0.6, -0.8, 0).
        Assert.Equal(new Vector3(0, 0, -1), light.Transform.LocalPosition);
        light.Direction = new Vector3(3, 4, 0);
        Assert.Equal(new Vector3(-0.6f, -0.8f, 0), light.Transform.LocalPosition);

        string[] queues = ["Ships"];
        light.Queues = queues;
        // Changing the caller's array afterwards leaves the light's queues unchanged.
        queues[0] = "Planets";
        Assert.Equal(["Ships"], light.Queues);
    }
}
