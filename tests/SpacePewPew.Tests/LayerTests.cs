using System.Drawing;
using System.Numerics;
using System.Reflection;
using Gorgon.Graphics;
using Gorgon.Graphics.Core;
using Gorgon.Renderers;
using SpacePewPew.Components;
using SpacePewPew.Components.Code;
using SpacePewPew.Effects;
using SpacePewPew.Entities;
using Rectangle = System.Drawing.Rectangle;

namespace SpacePewPew.Tests;

// Background layers (J10): LayerMover scrolls the sub-layers and drives the warp colour effects; LayerRenderer draws them.
public class LayerTests
{
    private static EngineComponent Warp(EngineHost host)
    {
        EngineComponent engine = host.Code<EngineComponent>("Player");
        engine.TargetWarpFactor = 30000;
        Assert.True(host.RunUntil(() => engine.Warp == WarpState.AtWarp && engine.CurrentSpeed > 2000, 120), "The player never reached warp.");
        return engine;
    }

    [Fact]
    public void LayerMoverScrollsTheSubLayersAgainstTheShipAndWrapsThem()
    {
        using var host = EngineHost.Start();
        IReadOnlyList<MapSubLayerComponent> subLayers = host.Map.Layers[0].SubLayers;
        Warp(host);
        subLayers[0].Offset = new Vector2(0, 0.02f);

        // The ship heads up (0, -1), so the layers run down: Y falls, wrapping from below 0 to 1.
        int steps = 0, wraps = 0;
        Vector2[] last = [subLayers[0].Offset, subLayers[1].Offset];
        Assert.False(host.RunUntil(() =>
        {
            Vector2 a = subLayers[0].Offset, b = subLayers[1].Offset;
            Assert.InRange(a.Y, 0, 1);
            Assert.InRange(b.Y, 0, 1);
            Assert.Equal(0, a.X);
            if (a.Y < last[0].Y && b.Y < last[1].Y)
            {
                // The second layer has speed 4, the first 2: half the step.
                Assert.InRange((last[0].Y - a.Y) / (last[1].Y - b.Y), 1.99f, 2.01f);
                ++steps;
            }
            if (a.Y > last[0].Y)
            {
                Assert.Equal(1, a.Y);
                ++wraps;
            }
            last = [a, b];
            return false;
        }, 60));
        Assert.True(steps > 20, $"Only {steps} scroll steps.");
        Assert.True(wraps > 0, "The first layer never wrapped.");
    }

    [Fact]
    public void WarpDrivesTheChromaEffectsAndLeavingWarpRestoresThem()
    {
        using var host = EngineHost.Start();
        var chroma = host.Resources.ShaderCache.FindEffect<ChromaticAberrationEffect>(Quality.High, typeof(ChromaticAberrationEffect).FullName!)!;
        var directional = host.Resources.ShaderCache.FindEffect<DirectionalChromaticAberrationEffect>(Quality.High, typeof(DirectionalChromaticAberrationEffect).FullName!)!;
        float baseIntensity = chroma.Intensity;
        Assert.True(host.RunUntil(() => true, 1));
        Assert.False(directional.IsEnabled);

        // The layer's code runs before the ship's engine: it sees the speed of the frame before.
        EngineComponent engine = Warp(host);
        float speed = engine.CurrentSpeed;
        Assert.True(host.RunUntil(() =>
        {
            Assert.Equal(MathF.Min(MathF.Pow(MathF.Log(speed, 30000), 3) * 1.1f, 3.5f), chroma.Intensity, 3);
            speed = engine.CurrentSpeed;
            return directional.Intensity > 0;
        }, 60), "The directional aberration never ramped up.");
        Assert.True(directional.IsEnabled);
        Vector2 heading = host.Code<SteeringComponent>("Player").Heading;
        Assert.Equal(1, Vector2.Dot(Vector2.Normalize(directional.Direction), heading), 3);

        engine.TargetWarpFactor = 0;
        Assert.True(host.RunUntil(() => engine.Warp != WarpState.AtWarp, 10));
        Assert.True(host.RunUntil(() => true, 1));
        Assert.False(directional.IsEnabled);
        Assert.Equal(Vector2.Zero, directional.Direction);
        Assert.Equal(baseIntensity, chroma.Intensity);
        Assert.Equal(baseIntensity, directional.Intensity);

        // The next warp ramps the directional aberration up from nothing again.
        engine.TargetWarpFactor = 30000;
        Assert.True(host.RunUntil(() => directional.IsEnabled, 200), "The second warp never began.");
        Assert.Equal(0, directional.Intensity);
    }

    [Fact]
    public void LayerMoverFollowsTheShipTheCameraIsParentedTo()
    {
        using var host = EngineHost.Start();
        IReadOnlyList<MapSubLayerComponent> subLayers = host.Map.Layers[0].SubLayers;
        host.Code<EngineComponent>("Player").TargetWarpFactor = 30000;
        host.Map.MainCamera.Transform.Parent = host.Ship("BigShip").Transform;
        host.Code<EngineComponent>("BigShip").TargetWarpFactor = 0;

        // The player warps, but the camera now follows BigShip, which does not move.
        Assert.False(host.RunUntil(() => subLayers[0].Offset != Vector2.Zero, 30));
    }

    [Fact]
    public void LayerRendererSkipsHiddenLayersAndFillsClearColours()
    {
        using var host = EngineHost.Start();
        MapLayer layer = host.Map.Layers[0];
        var spot = new Rectangle(10, ((IEngine)host.PewPew).OutputRegion.Height / 2, 4, 4);
        Color Background()
        {
            Assert.True(host.RunUntil(() => true, 1));
            return Pixels.Of(host, Pixels.Scene).GetPixel(spot.X, spot.Y);
        }

        Color shown = Background();
        Assert.Equal(255, shown.A);

        layer.IsVisible = false;
        Assert.Equal(0, Background().A);

        // A clear colour fills the target under the (half transparent) second sub-layer, hiding the first.
        layer.IsVisible = true;
        layer.SubLayers[1].ClearColor = GorgonColor.RedPure;
        Color cleared = Background();
        Assert.True(cleared.R > cleared.G + 60 && cleared.R > cleared.B + 60, $"Clear colour not shown: {cleared}.");

        layer.SubLayers[1].ClearColor = null;
        Assert.Equal(shown, Background());
    }

    // Sprites are drawn in the order of their sort keys (SpriteComponent.Id): Z order, texture, blend, depth, position.
    [Fact]
    public void SpriteSortKeysSeparateTexturesAndPutNearerSpritesLast()
    {
        using var host = EngineHost.Start(attach: false);
        Ship player = host.Ship("Player");
        SpriteComponent lights = player.LightsSprite, engine = player.EngineSprite;
        engine.BlendingMode = lights.BlendingMode;
        engine.ZOrder = lights.ZOrder;
        engine.RenderDepth = lights.RenderDepth;

        // Two textures whose IDs differ only in the lowest bit.
        GorgonTexture2DView Texture() => GorgonRenderTarget2DView.CreateRenderTarget(host.Graphics, new GorgonTexture2DInfo(1, 1, Gorgon.Graphics.BufferFormat.R8G8B8A8_UNorm)).GetShaderResourceView();
        GorgonTexture2DView first = Texture();
        while (first.Texture.TextureID % 4 != 0)
        {
            first = Texture();
        }
        FieldInfo sprite = typeof(SpriteComponent).GetField("Sprite", BindingFlags.NonPublic | BindingFlags.Instance)!;
        ((GorgonSprite)sprite.GetValue(lights)).Texture = first;
        ((GorgonSprite)sprite.GetValue(engine)).Texture = Texture();

        Assert.True(lights.Id < engine.Id, $"Sort keys {lights.Id:x} and {engine.Id:x}.");

        // With the same texture, the farther sprite (larger Z) is drawn first; the Defender stays at Z 0.
        SpriteComponent near = host.Ship("Defender").EngineSprite;
        near.ZOrder = engine.ZOrder;
        near.BlendingMode = engine.BlendingMode;
        ((GorgonSprite)sprite.GetValue(near)).Texture = ((GorgonSprite)sprite.GetValue(engine)).Texture;
        player.Transform.LocalPosition = new Vector3(0, 0, 100);
        Assert.True(engine.Id < near.Id, $"Sort keys {engine.Id:x} and {near.Id:x}.");
    }
}
