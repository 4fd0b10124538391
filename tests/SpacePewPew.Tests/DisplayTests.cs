/*
 * Checks how the engine reacts to display changes and runs in design-time mode. Covered:
 * letterboxing the camera image on resize, sizing the GUI target, raising resize events, and
 * rebuilding targets when a camera's view size or queue list changes. Also covered: projection
 * round trips, effects chosen by display quality or switched off, and letting go of an old swap
 * chain. Letterbox computes where the camera image should land in a window. DrawCounter, inserted
 * first in the HUD's code, snapshots the graphics draw-call count when GUI rendering begins, so
 * tests compare how much scene work a frame did. Pixels reads named textures back as bitmaps.
 * Tests that set TimeScale to 0 rely on the host's Dispose to set it back to 1.
 */
using System.Drawing;
using System.Numerics;
using Gorgon.Graphics;
using Gorgon.Graphics.Core;
using Gorgon.Renderers;
using Gorgon.Timing;
using SpacePewPew.Components;
using SpacePewPew.Components.Code;
using SpacePewPew.Entities;
using SpacePewPew.Mapping.Data;
using DX = SharpDX;
using Rectangle = System.Drawing.Rectangle;

namespace SpacePewPew.Tests;

// Display changes (J17: resize, letterbox, camera view size, quality) and design-time mode (J16).
public class DisplayTests
{
    // The letterbox of a camera aspect inside a window, as the engine must place it.
    private static DX.Rectangle Letterbox(float aspect, int width, int height)
    {
        // Fits the width first; if the resulting height is too tall, fits the height instead.
        // Example: aspect 4/3 in 1024x512 gives h = 768 > 512, so w = 682.67 and h = 512, and the
        // rectangle is (170, 0, 682, 512), since 512 - 341.33 truncates to 170.
        float w = width, h = width / aspect;
        if (h > height)
        {
            (w, h) = (height * aspect, height);
        }
        return new DX.Rectangle((int)((width * 0.5f) - (w * 0.5f)), (int)((height * 0.5f) - (h * 0.5f)), (int)w, (int)h);
    }

    /// <summary>
    /// Last picks the final match in the located list when several textures share a name.
    /// </summary>
    private static GorgonTexture2D Texture(EngineHost host, string name) => host.Graphics.LocateResourcesByType<GorgonTexture2D>().Last(item => item.Name == name);

    [Fact]
    public void ResizingTheWindowLetterboxesTheCameraImage()
    {
        using var host = EngineHost.Start();
        IEngine engine = host.PewPew;
        Assert.True(host.RunUntil(() => true, 1));
        // Before any resize the output fills the whole client area.
        Assert.Equal(new DX.Rectangle(0, 0, host.Form.ClientSize.Width, host.Form.ClientSize.Height), engine.OutputRegion);

        host.Form.ClientSize = new Size(1024, 512);
        Assert.True(host.RunUntil(() => true, 2));

        DX.Rectangle region = Letterbox(4 / 3f, 1024, 512);
        Assert.Equal(region, engine.OutputRegion);
        // Reads back the swap chain's back buffer, whose size follows the form.
        Bitmap screen = Pixels.Of(Texture(host, "PewPew SwapChain back buffer"));
        Assert.Equal(new Size(1024, 512), screen.Size);
        // The left and right bars outside the letterbox must be pure black.
        Assert.Equal(0, Pixels.Count(screen, new Rectangle(0, 0, region.X, 512), c => c.ToArgb() != Color.Black.ToArgb()));
        Assert.Equal(0, Pixels.Count(screen, new Rectangle(region.Right, 0, 1024 - region.Right, 512), c => c.ToArgb() != Color.Black.ToArgb()));
        // In a 100-row band inside the letterbox, more than half of the pixels (width × 50) must
        // be lit.
        Assert.True(Pixels.Count(screen, new Rectangle(region.X, 200, region.Width, 100), c => c.ToArgb() != Color.Black.ToArgb()) > region.Width * 50);
    }

    [Fact]
    public void EveryResizeRecomputesTheLetterboxAndTheGuiTargetAndTellsTheScripts()
    {
        using var host = EngineHost.Start();
        IEngine engine = host.PewPew;
        // Counts each event so the test can check one firing per resize.
        int resizing = 0, resized = 0;
        engine.WindowResizing += (_, _) => ++resizing;
        engine.WindowResized += (_, _) => ++resized;

        // A wide size, a tall one and an exact 4:3 one. For 600x700, h = 450 fits, so the region
        // is (0, 125, 600, 450).
        foreach (Size size in new[] { new Size(1024, 512), new Size(600, 700), new Size(1024, 768) })
        {
            host.Form.ClientSize = size;
            Assert.True(host.RunUntil(() => true, 1));
            DX.Rectangle region = Letterbox(4 / 3f, size.Width, size.Height);
            Assert.Equal(region, engine.OutputRegion);
            GorgonTexture2D gui = Texture(host, Pixels.Gui);
            // The GUI target takes the letterbox size, not the window size.
            Assert.Equal((region.Width, region.Height), (gui.Width, gui.Height));
        }
        // Three resizes raise each event three times, once per resize.
        Assert.Equal((3, 3), (resizing, resized));
    }

    [Fact]
    public void ChangingTheCameraViewSizeRebuildsItsTargets()
    {
        using var host = EngineHost.Start();
        Assert.True(host.RunUntil(() => true, 1));

        host.Map.MainCamera.ViewSize = new DX.Size2(512, 512);
        Assert.True(host.RunUntil(() => true, 1));

        // A square view in 1024x768 gives h = 1024 > 768, so the region is 768x768 at x = 128.
        Assert.Equal(Letterbox(1, 1024, 768), ((IEngine)host.PewPew).OutputRegion);
        GorgonTexture2D scene = Texture(host, Pixels.Scene);
        // The scene target follows the camera's view size, while the GUI target follows the
        // letterbox.
        Assert.Equal((512, 512), (scene.Width, scene.Height));
        GorgonTexture2D gui = Texture(host, Pixels.Gui);
        Assert.Equal((768, 768), (gui.Width, gui.Height));
    }

    [Fact]
    public void UnprojectAndUntransformUndoProjectAndTransformOnAWideMovedCamera()
    {
        // Only camera math is used, so the engine is never attached.
        using var host = EngineHost.Start(attach: false);
        Camera pan = host.Map.Cameras.First(item => item.Name == "Pan Camera");
        pan.Transform.LocalPosition = new Vector3(0.5f, -0.3f, 0);
        var world = new Vector3(-0.6f, 0.4f, 0);

        // Project then Unproject with the same second argument returns the world point to four
        // decimals.
        Vector4 back = pan.Unproject(pan.Project(world, 4).ToVector3(), 4);
        Assert.Equal(world.X, back.X, 4);
        Assert.Equal(world.Y, back.Y, 4);
        // TransformVector and UntransformVector undo each other exactly for this vector.
        Assert.Equal(new Vector2(24), pan.UntransformVector(pan.TransformVector(new Vector2(24))));
    }

    // Counts the draw calls made before the GUI is drawn: the cameras, their queues and their effects.
    private sealed class DrawCounter(Entity entity, GorgonGraphics graphics) : CodeBehindComponent(entity, new CodeBehindData())
    {
        /// <summary>
        /// Holds the statistic read at the moment OnGuiRender runs, not a difference.
        /// </summary>
        public long Draws { get; private set; }

        protected override void OnGuiRender(GuiCanvasComponent canvas, GorgonTexture2DView scene, GorgonRenderTarget2DView output, IGorgon2DFluent renderer) => Draws = graphics.Statistics.DrawCallCount;

        /// <summary>
        /// Nothing to set up or tear down; the overrides exist because the base class needs them.
        /// </summary>
        protected override void OnInitialize()
        {
        }

        protected override void OnShutdown()
        {
        }
    }

    [Fact]
    public void DisplayQualityPicksTheCameraEffectsAndTheHudGlowForThatQuality()
    {
        using var host = EngineHost.Start(attach: false);
        Camera main = host.Map.MainCamera;
        // The glow exists at High only: the Low and Medium chains go without it.
        main.PostProcessEffects = [.. main.PostProcessEffects, "SpacePewPew.Effects.GlowEffect"];
        // The glow effect is appended to the main camera's chain above, before attaching, so the
        // engine builds it in.
        GuiItem hud = host.Map.GuiItems[0];
        // The counter goes first in the HUD's code list, which the cast takes to be a List, so its
        // reading is taken before the HUD's own code draws.
        var counter = new DrawCounter(hud, host.Graphics);
        ((List<CodeBehindComponent>)hud.Code).Insert(0, counter);
        host.Attach();
        // Frozen time makes frames differ only by the quality setting.
        GorgonTiming.TimeScale = 0;

        (long Draws, Color Gui) Frame(Quality quality)
        {
            // Two frames after each change let the new effect chain take over before the reading.
            host.PewPew.DisplayQuality = quality;
            Assert.True(host.RunUntil(() => true, 2));
            return (counter.Draws, Pixels.Of(host, Pixels.Gui).GetPixel(100, 300));
        }

        (long Draws, Color Gui) high = Frame(Quality.High), medium = Frame(Quality.Medium), low = Frame(Quality.Low);

        // Low and Medium draw the same amount; High draws more. Each Frame call runs in turn for
        // High, Medium and Low.
        Assert.Equal(low.Draws, medium.Draws);
        Assert.True(low.Draws < high.Draws);
        // Only at High does the HUD lay the scene under its glow.
        Assert.Equal(255, high.Gui.A);
        // The GUI pixel at (100, 300) is opaque only at High; at the other qualities it stays
        // fully transparent.
        Assert.Equal(0, low.Gui.A);
        Assert.Equal(0, medium.Gui.A);
    }

    [Fact]
    public void SwitchingACameraEffectOffSkipsItsPass()
    {
        using var host = EngineHost.Start(attach: false);
        GuiItem hud = host.Map.GuiItems[0];
        // Inserted at the head of the HUD's code for the same reason as in the quality test.
        var counter = new DrawCounter(hud, host.Graphics);
        ((List<CodeBehindComponent>)hud.Code).Insert(0, counter);
        host.Attach();
        GorgonTiming.TimeScale = 0;
        // LayerMover would switch the effect by warp state; here the test does.
        host.Map.Layers[0].GetCode<TestApp.LayerMover>()!.IsEnabled = false;
        // Looks up the High-quality instance of the effect; the null-forgiving operator assumes
        // the cache holds one.
        var directional = host.Resources.ShaderCache.FindEffect<Effects.DirectionalChromaticAberrationEffect>(Quality.High, typeof(Effects.DirectionalChromaticAberrationEffect).FullName!)!;

        // C# evaluates the left operand first, so the enabled count is taken before the disabled
        // one.
        long Draws(Quality quality, bool enabled)
        {
            host.PewPew.DisplayQuality = quality;
            directional.IsEnabled = enabled;
            Assert.True(host.RunUntil(() => true, 2));
            return counter.Draws;
        }

        // The map's aberration effects exist at High only.
        Assert.True(Draws(Quality.High, true) > Draws(Quality.High, false), "The switched off effect still runs.");
    }

    [Fact]
    public void ChangingACameraQueueListRelinksItsQueuesAndRendersThem()
    {
        using var host = EngineHost.Start(attach: false);
        Camera pan = host.Map.Cameras.First(item => item.Name == "Pan Camera");
        GuiItem hud = host.Map.GuiItems[0];
        var counter = new DrawCounter(hud, host.Graphics);
        ((List<CodeBehindComponent>)hud.Code).Insert(0, counter);
        host.Attach();
        GorgonTiming.TimeScale = 0;
        // One frame first so the camera has its original queues before the list changes.
        Assert.True(host.RunUntil(() => true, 1));

        // Each call sets the names, runs two frames and checks that RenderQueues now matches them
        // in order.
        long Draws(params string[] names)
        {
            pan.QueueNames = names;
            Assert.True(host.RunUntil(() => true, 2));
            Assert.Equal(names, pan.RenderQueues.Select(item => item.Name));
            return counter.Draws;
        }

        // A dropped name rebuilds the camera's targets in the middle of its frame.
        long planets = Draws("Planets");
        // A name added for a queue of the map brings that queue into the camera's picture.
        Assert.True(Draws("Planets", "Ships") > planets, "The added queue is not drawn.");
    }

    [Fact]
    public void SettingTheModeAgainLetsGoOfTheOldSwapChain()
    {
        using var host = EngineHost.Start();
        IEngine engine = host.PewPew;
        int resized = 0;
        engine.WindowResized += (_, _) => ++resized;
        var mode = new GorgonVideoMode(800, 600, BufferFormat.R8G8B8A8_UNorm);
        // The engine makes its own swap chain from the mode; the count is reset after the first
        // frame so only the later resize is counted.
        host.PewPew.SetMode(ref mode, false);
        Assert.True(host.RunUntil(() => true, 1));
        resized = 0;

        host.Form.ClientSize = new Size(1024, 512);
        Assert.True(host.RunUntil(() => true, 1));

        Assert.Equal(1, resized);
        // Only one back buffer with the engine's name remains, so the earlier one was released.
        Assert.Single(host.Graphics.LocateResourcesByType<GorgonTexture2D>(), item => item.Name == "PewPew SwapChain back buffer");

        // A host's swap chain handed over twice tells of each resize once.
        using var swapChain = new GorgonSwapChain(host.Graphics, host.Form, new GorgonSwapChainInfo(1024, 512, BufferFormat.R8G8B8A8_UNorm));
        // Hands the same host-owned swap chain over twice; the count is reset afterward and then
        // checked after one resize.
        host.PewPew.SetMode(swapChain);
        host.PewPew.SetMode(swapChain);
        resized = 0;
        host.Form.ClientSize = new Size(800, 600);
        Assert.True(host.RunUntil(() => true, 1));
        Assert.Equal(1, resized);
    }

    [Fact]
    public void DesignTimeDrawsNoGuiOnlyTaggedCamerasAndKeepsHiddenSprites()
    {
        using var host = EngineHost.Start(attach: false);
        Camera pan = host.Map.Cameras.First(item => item.Name == "Pan Camera");
        SpriteEntity bullet = host.Map.Sprites.First(item => item.Name == "/Bullet.ppMapSprite");
        // The template bullet starts hidden.
        Assert.False(bullet.IsVisible);
        var swapChain = new GorgonSwapChain(host.Graphics, host.Form, new GorgonSwapChainInfo(640, 480, BufferFormat.R8G8B8A8_UNorm));
        // DesignTime is set before SetMode and SetMap and reset in finally, so later tests run in
        // normal mode.
        PewPew.DesignTime = true;
        try
        {
            host.PewPew.SetMode(swapChain);
            host.PewPew.SetMap(host.Map, host.Resources);
            // In design time the engine does not present on its own; frames come one at a time
            // from AdvanceFrame.
            Assert.True(host.PewPew.ManualPresentation);

            long Frame()
            {
                // The draw-call count is read before and after one AdvanceFrame, and the
                // difference is that frame's draws.
                long before = host.Graphics.Statistics.DrawCallCount;
                Assert.True(host.PewPew.AdvanceFrame());
                return host.Graphics.Statistics.DrawCallCount - before;
            }

            // The hidden, disabled bullet template is drawn where it stands, here blown up over empty space.
            bullet.Transform.LocalPosition = new System.Numerics.Vector3(-0.45f, 0.3f, 0);
            // An eightfold scale makes the bullet cover many pixels.
            bullet.Transform.LocalScale = new System.Numerics.Vector2(8, 8);
            long untagged = Frame();
            Bitmap scene = Pixels.Of(host, Pixels.Scene);
            // The bounds are kept from the first frame, so the second sample reads the same pixel
            // after the bullet has moved away.
            DX.RectangleF bounds = bullet.Aabb.Bounds;
            Color shown = scene.GetPixel((int)bounds.Center.X, (int)bounds.Center.Y);
            bullet.Transform.LocalPosition = new System.Numerics.Vector3(50, 50, 0);
            Frame();
            Color empty = Pixels.Of(host, Pixels.Scene).GetPixel((int)bounds.Center.X, (int)bounds.Center.Y);
            // The pixel differs between the two frames, so the hidden bullet was drawn.
            Assert.NotEqual(empty, shown);

            // The GUI target stays fully zero: no GUI is drawn in design time.
            Assert.Equal(0, Pixels.Argb(Pixels.Of(Texture(host, Pixels.Gui))).Count(argb => argb != 0));

            pan.Data.Add(("String", PewPew.DesignTimeCameraTag));
            // Tagging the pan camera adds its draws to the frame.
            Assert.True(Frame() > untagged, "The tagged camera was not drawn.");
        }
        finally
        {
            PewPew.DesignTime = false;
            // Detaching the map before the swap chain is disposed.
            host.PewPew.SetMap(null!, null!);
            swapChain.Dispose();
        }
    }
}
