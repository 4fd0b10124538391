using System.Collections.Specialized;
using System.Text.Json;
using Gorgon.Animation;
using Gorgon.Core;
using Gorgon.Diagnostics;
using Gorgon.Graphics;
using Gorgon.Graphics.Core;
using Gorgon.Graphics.Fonts;
using Gorgon.Graphics.Imaging.Codecs;
using Gorgon.Input;
using Gorgon.IO;
using Gorgon.IO.Providers;
using Gorgon.Math;
using Gorgon.Renderers;
using Gorgon.Renderers.Cameras;
using Gorgon.Timing;
using Gorgon.UI;
using SharpDX.DXGI;
using SpacePewPew.Collision;
using SpacePewPew.Components;
using SpacePewPew.Components.Code;
using SpacePewPew.Mapping;
using SpacePewPew.Renderers;

namespace SpacePewPew;

/// <summary>Instance information for the pew pew engine subsystem.</summary>
public sealed partial class PewPew
    : IEngine, IDisposable
{
    #region Constants.
    // Ratio of time at which to clamp physics simulation.
    private const float MaxSimulationFPS = 1 / 60.0f;

    // Ratio of time at which to simulate physics.
    private const float MinSimulationFPS = 1 / 30.0f;

    /// <summary>
    /// A tag attributed to a camera to distinguish it from a camera used for the game preview.
    /// </summary>
    public const string DesignTimeCameraTag = "__DESIGN_TIME_CAMERA_$$$";
    #endregion

    #region Variables.
    // Event handler for when the swap chain is about to be resized.
    private event EventHandler<SwapChainResizingEventArgs>? WindowResizingEvent;

    // Event handler for when the swap chain has been resized.
    private event EventHandler<SwapChainResizedEventArgs>? WindowResizedEvent;

    // Timer accumulator for updating.
    private float _accumulator;

    // The control used for display.
    private Control _displayControl;

    // The graphics interface for the application.
    private readonly GorgonGraphics _graphics;

    // The swap chain used for rendering to the screen.
    private GorgonSwapChain? _screen;

    // A flag that will tell us if we're the ones to destroy the swap chain.
    // If the user provided the swap chain, then we shouldn't destroy that.
    private bool _swapOwner;

    // The main renderer.
    private readonly Gorgon2D _renderer;

    // The post process renderer for the map.
    private PostProcessor? _postProcessor;

    // The GBuffer used for the primary camera.
    private Gorgon2DGBuffer? _gbuffer;

    // The font factory.
    private readonly GorgonFontFactory _fontFactory;

    // The queue for GUI rendering.
    private (GorgonRenderTarget2DView Output, GorgonTexture2DView Texture, GuiRenderQueue Queue) _guiQueue;

    // Texture info for our post process targets.
    private GorgonTexture2DInfo? _postProcessTextureInfo;

    // The current screen resolution.
    private DXRectangle _outputResolution;

    // Culling system.
    private SpriteCuller _culler;

    // The current loaded map data.
    private MapController? _currentMap;

    // Renders map layers.
    private LayerRenderer? _layerRenderer;

    // Renders sprites.
    private SpriteRenderer? _spriteRenderer;

    // Renders GUI elements.
    private GuiRenderer? _guiRenderer;

    // A fallback camera if no data is available.
    private readonly Entities.Camera _fallbackCamera;

    // The current camera used for rendering.
    private Entities.Camera _currentCamera;

    // The list of render queues sorted by camera.
    private readonly Dictionary<Entities.Camera, List<RenderQueueTarget>> _renderQueues = [];

    // The list of render targets for respective cameras.
    private readonly Dictionary<Entities.Camera, CameraTarget> _cameraTargets = [];

    // The list of camera targets allocated for the current frame.
    private readonly List<CameraTarget> _allocatedCameraTargets = [];

    // The list of render targets allocated for the current frame.
    private readonly List<RenderQueueTarget> _allocatedRenderTargets = [];

    // The input system.
    private readonly Input _input;

    // Sprite animation player.
    private readonly SpriteAnimationPlayer _spriteAnimPlayer;

    // Lighting system.
    private readonly Gorgon2DLightingEffect _lighting;
    #endregion

    #region Events.
    /// <summary>
    /// Event triggered when the window is about to be resized.
    /// </summary>
    public event EventHandler<SwapChainResizingEventArgs>? WindowResizing
    {
        add
        {
            // Adding a null handler clears every subscriber instead of being ignored.
            if (value is null)
            {
                WindowResizingEvent = null;
                return;
            }

            WindowResizingEvent += value;
        }
        remove
        {
            // Removing null is ignored.
            if (value is null)
            {
                return;
            }

            WindowResizingEvent -= value;
        }
    }

    /// <summary>
    /// Event triggered when the window has been resized.
    /// </summary>
    public event EventHandler<SwapChainResizedEventArgs>? WindowResized
    {
        add
        {
            // Adding a null handler clears every subscriber instead of being ignored.
            if (value is null)
            {
                WindowResizedEvent = null;
                return;
            }

            WindowResizedEvent += value;
        }
        remove
        {
            if (value is null)
            {
                return;
            }

            WindowResizedEvent -= value;
        }
    }
    #endregion

    #region Properties.
    /// <summary>
    /// Property to set or return whether we're running in design-mode.
    /// </summary>
    /// <remarks>
    /// This is not normally required, but the design-time map editor does have a special use case.
    /// <para>If this property is enabled, then the GUI will not render.</para>
    /// </remarks>
    public static bool DesignTime
    {
        get;
        set;
    }

    /// <summary>
    /// Property to set the rendering quality level for the application.
    /// </summary>
    public Quality DisplayQuality
    {
        get;
        set;
    } = Quality.High;

    /// <summary>
    /// Property to set or return whether to draw the debugging information.
    /// </summary>
    public bool DrawDebug
    {
        get;
        set;
    }

    /// <summary>
    /// Property to return the collision detection system for the instance.
    /// </summary>
    public CollisionSystem CollisionSystem
    {
        get;
    } = new CollisionSystem();

    /// <summary>
    /// Property to return whether the application is handling the presentation of the swap chain.
    /// </summary>
    /// <remarks>
    /// If the application is set up normally (where <see cref="PewPew(Control, Gorgon2D, Input)"/> constructor is used), then the application will take
    /// care of swap chain presentation. If, however, the host program uses the <see cref="SetMode(GorgonSwapChain)"/> method to assign the display target, then 
    /// it is the host program's responsibility to present the swap chain (by using the <see cref="AdvanceFrame"/> method).
    /// </remarks>
    public bool ManualPresentation
    {
        get;
        private set;
    }

    /// <summary>
    /// Property to return the screen region to display on the screen.
    /// </summary>
    DXRectangle IEngine.OutputRegion => _outputResolution;

    /// <summary>
    /// Property to return the resolution of the current screen in pixels.
    /// </summary>
    SharpDX.Size2F IEngine.ScreenResolution => _screen is null ? SharpDX.Size2F.Zero : new SharpDX.Size2F(_screen.Width, _screen.Height);

    /// <summary>
    /// Property to return the sprite animation player.
    /// </summary>
    ISpriteAnimationPlayer IEngine.AnimationPlayer => _spriteAnimPlayer;

    /// <summary>
    /// Property to access the current camera that the game is using to render.
    /// </summary>
    public Entities.Camera CurrentCamera
    {
        // When no camera is set, the fallback camera is used, so this never returns null.
        get => _currentCamera ?? _fallbackCamera;
        private set => _currentCamera = value;
    }

    /// <summary>
    /// Property to return whether the display is fullscreen or not.
    /// </summary>
    public bool FullScreen => _screen is not null && !_screen.IsWindowed;

    /// <summary>Property to return whether the current map simulation is paused.</summary>
    public bool IsPaused => GorgonTiming.TimeScale.EqualsEpsilon(0.0f);
    #endregion

    #region Methods.
    /// <summary>Function to calculate the output resolution based on the aspect ratio of the current camera.</summary>
    private void CalculateResolution()
    {
        // The output keeps the camera aspect ratio and letterboxes it inside the swap chain. For
        // example, a 1920x1080 screen with a 4:3 camera first tries width 1920 and height 1440.
        // That is too tall, so it uses 1440x1080 centred at x=240.
        float cameraRatio = CurrentCamera.ViewSize.Width / (float)CurrentCamera.ViewSize.Height;

        var outputResolution = new SharpDX.Size2F(_screen.Width, _screen.Width / cameraRatio);

        if (outputResolution.Height > _screen.Height)
        {
            outputResolution = new SharpDX.Size2F(_screen.Height * cameraRatio, _screen.Height);
        }

        // The offsets centre the output rectangle. The int casts truncate, which can lose up to a
        // pixel on odd remainders.
        _outputResolution = new DXRectangle((int)((_screen.Width * 0.5f) - (outputResolution.Width * 0.5f)),
                                        (int)((_screen.Height * 0.5f) - (outputResolution.Height * 0.5f)),
                                        (int)outputResolution.Width,
                                        (int)outputResolution.Height);
    }

    /// <summary>Function to handle when no map is loaded.</summary>
    private void NoMapLoaded()
    {
        if (_screen is null)
        {
            GorgonDialogs.ErrorBox(GorgonApplication.MainForm, "No swap chain configured.", caption: string.Empty);
            GorgonApplication.Quit();
            return;
        }

        _screen.RenderTargetView.Clear(GorgonColor.Black);
        _graphics.SetRenderTarget(_screen.RenderTargetView);

        _renderer.Begin();
        _renderer.DrawString("There is no map loaded into the engine.", Vector2.One);
        _renderer.End();

        _screen.Present(1);
    }

    /// <summary>
    /// Function to render all the depth buffer objects.
    /// </summary>
    /// <param name="currentMap">The map currently loaded.</param>
    /// <param name="camTarget">The camera to render with.</param>
    /// <remarks>
    /// This function assumes that the 3D Depth buffer is already enabled. Callers should check to ensure that HasDepth is true before calling this
    /// method.
    /// </remarks>
    private void RenderDepthOnly(Mapping.Map currentMap, CameraTarget camTarget)
    {
        // A missing depth buffer or map skips everything. When both exist, the depth is always
        // cleared, even if the depth queue is disabled.
        if ((camTarget.DepthBuffer is null) || (_currentMap is null))
        {
            return;
        }

        camTarget.DepthBuffer.ClearDepth();

        if ((!_currentMap.Map.DepthQueue.IsEnabled) || (!_currentMap.Map.DepthQueue.HasData))
        {
            return;
        }
        
        // Don't render anything if there's no data.
        if ((currentMap.Layers.Count > 0) && (_currentMap.Map.DepthQueue.LayerRenderables.Count > 0))
        {
            _layerRenderer!.RenderDepthOnly(_currentMap.Map.DepthQueue.LayerRenderables, camTarget.DepthBuffer);
        }

        if (_currentMap.Map.DepthQueue.SpriteRenderables.Count > 0)
        {
            _spriteRenderer!.RenderDepthOnly(camTarget.GBuffer, _currentMap.Map.DepthQueue.SpriteRenderables, camTarget.DepthBuffer);
        }
    }

    /// <summary>
    /// Function to perform the post-process step for an individual queue.
    /// </summary>
    /// <param name="postProcessTarget">The final target for the queue composite texture.</param>
    /// <param name="workingTarget">The intermediate target used while applying the effects.</param>
    /// <param name="queue">The queue to render and apply post-processing for.</param>
    /// <param name="deferred">
    /// <b>true</b> to only process deferred queues, <b>false</b> to process only forward processed queues.
    /// </param>
    /// <returns><b>true</b> if post-processing was applied, <b>false</b> if not.</returns>
    private bool RenderQueuePostProcessing(GorgonRenderTarget2DView postProcessTarget,
                                            GorgonRenderTarget2DView workingTarget,
                                            RenderQueueTarget queue,
                                            bool deferred)
    {
        var outputRect = new SharpDX.RectangleF(0,
                                                0,
                                                CurrentCamera.ViewSize.Width,
                                                CurrentCamera.ViewSize.Height);
        var inputCoords = new SharpDX.RectangleF(0, 0, 1, 1);                                
        GorgonTexture2DView workingTexture = workingTarget.GetShaderResourceView();

        // The GUI and depth queues are never post-processed here. Names are compared
        // case-insensitively.
        if ((string.Equals(queue.Queue.Name, "__GUI_QUEUE", StringComparison.OrdinalIgnoreCase))
                || (string.Equals(queue.Queue.Name, "__DEPTH_QUEUE", StringComparison.OrdinalIgnoreCase)))
        {
            return false;
        }

        // The working target is cleared before the skip checks. Every call therefore leaves it
        // transparent, even when it returns false.
        workingTarget.Clear(GorgonColor.BlackTransparent);

        // Post-processing is skipped for missing textures, queues with no effects, disabled or
        // empty queues, and queues whose Deferred flag does not match the pass requested.
        if ((queue.Texture is null) || (queue.Queue.PostProcessEffects.Count == 0)
                || (!queue.Queue.IsEnabled) || (queue.Queue.RenderCount == 0)
                || (!queue.Queue.HasData) || (queue.Queue.Deferred != deferred))
        {
            return false;
        }

        _postProcessor!.Render(DisplayQuality, queue.Queue, queue.Texture, workingTarget);

        // Copy back from our working render target into the post process target.
        _graphics.SetRenderTarget(postProcessTarget);
        // The effect output is added onto the shared post-process target. Several queues' results
        // therefore accumulate until ApplyPostProcessing flushes them.
        _renderer!.Begin(Gorgon2DBatchState.AdditiveBlend);
        _renderer!.DrawFilledRectangle(outputRect,
                                        GorgonColor.White,
                                        workingTexture,
                                        inputCoords);
        _renderer.End();


        return true;
    }

    /// <summary>
    /// Function to provide presentation to the swap chain.
    /// </summary>
    /// <param name="screen">The screen output to present.</param>
    /// <param name="cameraTexture">The texture containing the camera render output.</param>
    private void Present(GorgonSwapChain screen, GorgonTexture2DView cameraTexture)
    {
        // The GUI is rendered over the camera texture into its own target. This is skipped in
        // design mode.
        if (!DesignTime)
        {
            _guiRenderer!.Render(_guiQueue.Queue.Canvas, cameraTexture, _guiQueue.Output);
        }

        GorgonRenderTarget2DView output = screen.RenderTargetView;
        _graphics.SetRenderTarget(output);

        output.Clear(GorgonColor.Black);
        // The camera image is drawn without blending into the letterboxed region. The black clear
        // fills the bars.
        _renderer.Begin(Gorgon2DBatchState.NoBlend);
        _renderer.DrawFilledRectangle(_outputResolution.ToRectangleF(), GorgonColor.White, cameraTexture, new SharpDX.RectangleF(0, 0, 1, 1));
        _renderer.End();

        if (!DesignTime)
        {
            // The GUI target is composited with premultiplied blending over the camera image.
            _renderer.Begin(Gorgon2DBatchState.PremultipliedBlend);
            _renderer.DrawFilledRectangle(_outputResolution.ToRectangleF(), GorgonColor.White, _guiQueue.Texture, new SharpDX.RectangleF(0, 0, 1, 1));
            _renderer.End();
        }

        _renderer.Begin();
        long texSize = 0;
        // The total texture memory is summed on every frame for the overlay.
        foreach (GorgonTexture2D tex in _graphics.LocateResourcesByType<GorgonTexture2D>())
        {
            texSize += tex.SizeInBytes;
        }
        // The stats overlay is drawn on every frame, not only when DrawDebug is set.
        _renderer.DrawString($"""
                                FPS: {GorgonTiming.FPS:0.0}
                                Delta: {GorgonTiming.Delta * 1000f:0.0#####} msec.
                                Draw Count: {_graphics.Statistics.DrawCallCount}
                                Texture Mem: {texSize.FormatMemory()}
                                """, new Vector2(_outputResolution.X, _outputResolution.Y));
        _renderer.End();
        int count;

        // Camera targets are ended in reverse order of Begin, after all drawing to the screen.
        for (count = _allocatedCameraTargets.Count - 1; count >= 0; count--)
        {
            _allocatedCameraTargets[count].End();
        }
        _allocatedCameraTargets.Clear();

        // With a host-provided swap chain, presentation is left to the host.
        if (!ManualPresentation)
        {
            screen.Present();
        }
    }

    /// <summary>
    /// Function to render the "late" queue.
    /// </summary>
    /// <param name="queue">The render queue that houses the objects to render.</param>
    /// <param name="composite">The composite target for the camera.</param>
    /// <param name="camTarget">The camera render target.</param>
    /// <remarks>
    /// <para>
    /// Late queue rendering is different than the normal rendering process. In this process, we intend to take the current composite target 
    /// (i.e. the composited render queue target) and texture and render it into the specified queue's target and then after that, render
    /// the queue's normally sorted sprites as if it were another camera output. This allows us to use the results of the 
    /// current frame's composite operation as an input for another render queue.
    /// </para>
    /// <para>
    /// In the case of the above paragraph, we take the screen composite target and texture, and render that into our dynamic lighting render target. 
    /// Then we render all the dynamic light sprites on that lighting target, and then composite that lighting target back out and onto the current 
    /// composite target. This is effectively an intermediate post process.
    /// </para>
    /// </remarks>
    private void LateRenderQueue(RenderQueueTarget queue, GorgonTexture2DView composite, CameraTarget camTarget)
    {
        queue.Begin();
        // The target is recorded so CompositeQueues ends it with the other queue targets.
        _allocatedRenderTargets.Add(queue);

        // Nothing to render.
        if ((queue.Target is null) || (!queue.Queue.HasData) || (!queue.Queue.IsEnabled))
        {
            return;
        }

        // The target is cleared before the sprite-count check. A queue with no sprites therefore
        // composites as transparent rather than showing stale content.
        queue.Target.Clear(GorgonColor.BlackTransparent);

        // Don't render anything if there's no sprite data.
        if (queue.Queue.SpriteRenderables.Count == 0)
        {
            return;
        }
        
        // The camera composite is passed as the input texture, so late queues draw on top of this
        // frame's result so far.
        _spriteRenderer!.Render(queue.Queue.SpriteRenderables, camTarget, composite, queue);
        queue.Queue.RenderCount += queue.Queue.SpriteRenderables.Count;
    }

    /// <summary>
    /// Function to composite all queue targets into one render target.
    /// </summary>
    /// <param name="camTarget">The camera target component.</param>
    /// <param name="composite">The composite texture used by the camera.</param>
    /// <remarks>
    /// This will render all the render targets into a single composite target that will be used by the output renderer.
    /// </remarks>
    private void CompositeQueues(CameraTarget camTarget, GorgonTexture2DView composite)
    {
        if ((camTarget?.Target is null) || (!_renderQueues.TryGetValue(camTarget.Camera, out List<RenderQueueTarget>? queueTargets))
            || (queueTargets is null))
        {
            return;
        }

        // Copy all the layers back to the output all at once.
        // We're just doing whole renders here.
        var outputRect = new SharpDX.RectangleF(0,
                                                0,
                                                camTarget.Camera.ViewSize.Width,
                                                camTarget.Camera.ViewSize.Height);
        var inputCoords = new SharpDX.RectangleF(0, 0, 1, 1);
        bool hasPostProcessing = false;

        // This adds the accumulated post-process texture onto the camera target, then clears it
        // and resets the pending flag. Calling it twice without new work only adds transparent
        // black.
        void ApplyPostProcessing(GorgonRenderTarget2DView postProcessTarget, GorgonTexture2DView postProcessTexture)
        {
            _graphics.SetRenderTarget(camTarget.Target);
            _renderer!.Begin(Gorgon2DBatchState.AdditiveBlend);
            _renderer!.DrawFilledRectangle(outputRect,
                                            GorgonColor.White,
                                            postProcessTexture,
                                            inputCoords);
            _renderer.End();

            postProcessTarget.Clear(GorgonColor.BlackTransparent);
            hasPostProcessing = false;
        }

        // The texture description is built lazily and rebuilt only when the camera view size
        // changes. Rented temporary targets then match the camera resolution.
        if (_postProcessTextureInfo is null)
        {
            _postProcessTextureInfo = new GorgonTexture2DInfo(camTarget.Camera.ViewSize.Width,
                                                              camTarget.Camera.ViewSize.Height,
                                                              BufferFormat.R16G16B16A16_Float)
            {
                Binding = TextureBinding.RenderTarget | TextureBinding.ShaderResource,
                Usage = ResourceUsage.Default,
                Name = "Temp Post Process Target #1"
            };
        }
        else if ((_postProcessTextureInfo.Width != camTarget.Camera.ViewSize.Width) || (_postProcessTextureInfo.Height != camTarget.Camera.ViewSize.Height))
        {
            _postProcessTextureInfo = _postProcessTextureInfo with
            {
                Width = camTarget.Camera.ViewSize.Width,
                Height = camTarget.Camera.ViewSize.Height
            };
        }

        GorgonRenderTarget2DView queueTarget = _graphics.TemporaryTargets.Rent(_postProcessTextureInfo, _postProcessTextureInfo.Name);
        GorgonTexture2DView queueTexture = queueTarget.GetShaderResourceView();
        GorgonRenderTarget2DView workingTarget = _graphics.TemporaryTargets.Rent(_postProcessTextureInfo, "Temp Post Process Target #2");

        camTarget.Target.Clear(GorgonColor.BlackTransparent);

        for (int i = 0; i < queueTargets.Count; ++i)
        {
            RenderQueueTarget item = queueTargets[i];

            if (!item.Queue.IsEnabled)
            {
                continue;
            }
            
            // Non-deferred queues that drew nothing are skipped. Deferred queues always go on,
            // because their draw count is only filled by LateRenderQueue below.
            if ((item.Queue.RenderCount == 0) && (!item.Queue.Deferred))
            {
                continue;
            }

            if (RenderQueuePostProcessing(queueTarget, workingTarget, item, false))
            {
                hasPostProcessing = true;
            }

            if (item.Queue.Deferred)
            {
                // Pending post-processing is flushed into the camera target before a deferred
                // queue runs. This way the late queue reads a composite that already holds earlier
                // effects.
                if (hasPostProcessing)
                {
                    ApplyPostProcessing(queueTarget, queueTexture);
                }

                LateRenderQueue(item, composite, camTarget);

                // The deferred queue is checked again after the late render, because only then is
                // its RenderCount known.
                if (item.Queue.RenderCount == 0)
                {
                    continue;
                }

                if (RenderQueuePostProcessing(queueTarget, workingTarget, item, true))
                {
                    hasPostProcessing = true;
                }
            }

            _graphics.SetRenderTarget(camTarget.Target);
            // Each queue is blended onto the camera target using its own blending mode.
            Gorgon2DBatchState state = item.Queue.BlendingMode.Get2DBatchState();

            // Using the _renderer to write to the final texture to avoid unnecessary binding changes.
            _renderer.Begin(state);
            _renderer.DrawFilledRectangle(outputRect,
                                          GorgonColor.White,
                                          item.Texture!,
                                          inputCoords);

            _renderer.End();
        }
        // This extra End follows the per-queue Begin/End pairs inside the loop.
        _renderer!.End();

        // If post processing is still pending, then render it.
        if (hasPostProcessing)
        {
            ApplyPostProcessing(queueTarget, queueTexture);
        }

        // The camera-wide effects run after all queues are composited, reading the composite
        // texture and writing to the camera target.
        if (camTarget.Camera.PostProcessEffects.Count > 0)
        {
            _postProcessor?.Render(DisplayQuality, camTarget.Camera, composite, camTarget.Target);
        }

        // Camera render code runs after compositing and camera effects, so it draws on top of the
        // finished camera image.
        ProcessOnRenderUpdate(camTarget.Camera, camTarget.Target, camTarget.DepthBuffer!, _currentMap!.Map);

        int count;
        // Targets are ended in reverse order of allocation. The list is then emptied for the next
        // camera.
        for (count = _allocatedRenderTargets.Count - 1; count >= 0; count--)
        {
            _allocatedRenderTargets[count]?.End();
        }

        _allocatedRenderTargets.Clear();
        // Both temporary targets are rented per call and must be returned before the next camera
        // rents the same description.
        _graphics.TemporaryTargets.Return(workingTarget);
        _graphics.TemporaryTargets.Return(queueTarget);
    }

    /// <summary>
    /// Function to render the sprites for a render queue.
    /// </summary>
    /// <param name="queue">The render queue target to render into.</param>
    /// <param name="camTarget">Current camera render target.</param>
    /// <param name="sprites">The sprites to render.</param>
    private void RenderSprites(RenderQueueTarget queue, CameraTarget camTarget, IReadOnlyList<SpriteComponent> sprites)
    {
        // Don't render anything if there's no data.
        if ((queue.Queue.SpriteRenderables.Count == 0) || (queue.Target is null) || (sprites.Count == 0))
        {
            return;
        }

        // The G-buffer is cleared before every sprite pass, so lighting data never carries over
        // between queues.
        camTarget.GBuffer.ClearGBuffer();
        _spriteRenderer!.Render(sprites, camTarget, camTarget.Texture, queue);
        queue.Queue.RenderCount += sprites.Count;
    }

    /// <summary>
    /// Function to render the layers.
    /// </summary>
    /// <param name="camTarget">Current camera render target.</param>
    /// <param name="currentMap">The map that houses the components.</param>
    /// <param name="queueTargets">Current render queues.</param>
    private void Render(CameraTarget camTarget, Mapping.Map currentMap, IReadOnlyList<RenderQueueTarget> queueTargets)
    {
        for (int i = 0; i < queueTargets.Count; ++i)
        {
            RenderQueueTarget item = queueTargets[i];
            // RenderCount is zeroed for every queue, including skipped ones, so stale counts never
            // reach CompositeQueues.
            item.Queue.RenderCount = 0;

            if ((!item.Queue.HasData) || (!item.Queue.IsEnabled) || (item.Queue.Deferred))
            {
                continue;
            }

            // Our camera queue won't deal with lights on its own, as it's rendering based on whatever light component is already drawn on the target.
            _lighting.Lights.Clear();
            if (item.Queue.Lights.Count > 0)
            {
                for (int j = 0; j < item.Queue.Lights.Count; ++j)
                {
                    var lightComp = item.Queue.Lights[j];

                    if (!lightComp.IsEnabled)
                    {
                        continue;
                    }

                    _lighting.Lights.Add(lightComp.GetGpuLight());
                }
            }

            item.Begin();
            // The target is recorded so CompositeQueues can end it after compositing.
            _allocatedRenderTargets.Add(item);
            item.Target!.Clear(GorgonColor.BlackTransparent);

            // Render base layer first.
            // Don't render anything if there's no data.
            if ((currentMap.Layers.Count > 0) && (item.Queue.LayerRenderables.Count > 0))
            {
                _layerRenderer!.Render(item.Queue.LayerRenderables, item.Target, camTarget.DepthBuffer);
                item.Queue.RenderCount += item.Queue.LayerRenderables.Count;
            }

            RenderSprites(item, camTarget, item.Queue.SpriteRenderables);
        }
    }

    /// <summary>
    /// Function execute fixed update code on components.
    /// </summary>
    /// <param name="deltaTime">Time since last frame.</param>
    /// <param name="currentMap">The map that houses the components.</param>
    private void ProcessFixedUpdate(float deltaTime, Mapping.Map currentMap)
    {
        // The incoming delta is capped at MinSimulationFPS (1/30 s), so after a long stall at most
        // two fixed steps of 1/60 s run this frame. Without the cap, a half-second hitch would
        // queue 30 steps and the simulation would fall further behind.
        deltaTime = deltaTime < MinSimulationFPS ? deltaTime : MinSimulationFPS;

        // Add time to our accumulator.
        _accumulator += deltaTime;

        // Fixed steps are always exactly MaxSimulationFPS (1/60 s), whatever the frame rate.
        // Leftover time stays in _accumulator for the next frame. For example, a delta of 0.025 s
        // runs one step and carries about 0.0083 s forward.
        while (_accumulator >= MaxSimulationFPS)
        {
            for (int i = 0; i < currentMap.CodeModules.Count; ++i)
            {
                CodeBehindComponent item = currentMap.CodeModules[i];

                if (!item.Entity.IsEnabled)
                {
                    continue;
                }

                item.FixedUpdate(MaxSimulationFPS);
            }

            // Run any collisions.
            var collidedObjects = CollisionSystem.Scan(currentMap.AabbColliders, CurrentCamera.ViewSize.ToVector2(), false);

            if (collidedObjects.Count > 0)
            {
                for (int i = 0; i < collidedObjects.Count; ++i)
                {
                    (Entities.Entity source, Entities.Entity target, Vector2 response) = collidedObjects[i];

                    // Only the source entity's code receives the collision callback. Any reply to
                    // the target has to come from the pair the scan reports.
                    for (int j = 0; j < source.Code.Count; ++j)
                    {
                        CodeBehindComponent item = source.Code[j];

                        if (!item.Entity.IsEnabled)
                        {
                            continue;
                        }

                        item.Collision(source, target, response);
                    }
                }
            }

            // Only one step is subtracted per pass, so the loop ends once less than 1/60 s
            // remains. Subtracting the whole accumulator here would drop that leftover time.
            _accumulator -= MaxSimulationFPS;
        }
    }

    /// <summary>
    /// Function to execute the code-behind for camera rendering.
    /// </summary>
    /// <param name="camera">The current camera being processed.</param>
    /// <param name="cameraTarget">The render target being used for rendering. This is part of the <paramref name="camera"/> object.</param>
    /// <param name="cameraDepthBuffer">The depth buffer being used for rendering. This is part of the <paramref name="camera"/> object.</param>
    /// <param name="currentMap">The map that houses the components.</param>
    private void ProcessOnRenderUpdate(Entities.Camera camera, GorgonRenderTarget2DView cameraTarget, GorgonDepthStencil2DView cameraDepthBuffer, Mapping.Map currentMap)
    {
        for (int i = 0; i < currentMap.CodeModules.Count; ++i)
        {
            CodeBehindComponent item = currentMap.CodeModules[i];

            if (!item.Entity.IsEnabled)
            {
                continue;
            }

            item.CameraRender(camera, cameraTarget, cameraDepthBuffer, _renderer);
        }
    }

    /// <summary>
    /// Function execute variable updates on the components.
    /// </summary>
    /// <param name="deltaTime">Time since last frame.</param>
    /// <param name="currentMap">The map that houses the components.</param>
    private static void ProcessVariableUpdate(float deltaTime, Mapping.Map currentMap)
    {
        for (int i = 0; i < currentMap.CodeModules.Count; ++i)
        {
            CodeBehindComponent item = currentMap.CodeModules[i];

            if (!item.Entity.IsEnabled)
            {
                continue;
            }

            item.VariableUpdate(deltaTime);
        }
    }

    /// <summary>
    /// Function execute final updates on the components.
    /// </summary>
    /// <param name="deltaTime">Time since last frame.</param>
    /// <param name="currentMap">The map that houses the components.</param>
    private static void ProcessFinalUpdate(float deltaTime, Mapping.Map currentMap)
    {
        for (int i = 0; i < currentMap.CodeModules.Count; ++i)
        {
            CodeBehindComponent item = currentMap.CodeModules[i];

            if (!item.Entity.IsEnabled)
            {
                continue;
            }

            item.FinalUpdate(deltaTime);
        }
    }

    /// <summary>
    /// Function to process the transforms attached to the entities attached to the specified map.
    /// </summary>
    /// <param name="camera">The camera that the transforms are being calculated for.</param>
    /// <param name="currentMap">The map to operate with.</param>
    private void ProcessEntityTransforms(Entities.Camera camera, Mapping.Map currentMap)
    {
        for (int i = 0; i < currentMap.Entities.Count; ++i)
        {
            Entities.Entity item = currentMap.Entities[i];

            if (item == camera)
            {
                continue;
            }

            item.ApplyTransform(_renderer, camera);
        }
    }

    /// <summary>
    /// Function to retrieve the list of queue targets for a given camera.
    /// </summary>
    /// <param name="camTarget">The camera target being used to render with. When the queues are rebuilt, this is replaced with the camera's new target.</param>
    /// <param name="currentMap">The current map being rendered.</param>
    private IReadOnlyList<RenderQueueTarget> GetQueueTargets(ref CameraTarget camTarget, Mapping.Map currentMap)
    {
        // Cameras without registered queues get an empty list, so nothing is rendered for them.
        if ((!_renderQueues.TryGetValue(camTarget.Camera, out List<RenderQueueTarget>? queueTargets))
            || (queueTargets is null))
        {
            return [];
        }

        if (!RenderQueueUpdater.CameraRenderQueuesNeedUpdate(camTarget.Camera, queueTargets, currentMap.RenderQueues))
        {
            return queueTargets;
        }

        // The render queues needs to be updated because the camera's render queues has changed.
        // Re-create the queues and continue.

        camTarget.End();
        RenderQueueUpdater.LinkCameraRenderQueues(camTarget.Camera, currentMap.RenderQueues);
        CreateCameraQueueTarget(camTarget.Camera);

        queueTargets = _renderQueues[camTarget.Camera];
        // The old camera target was disposed above, so the caller renders into its replacement,
        // which is ended with the other camera targets after presenting.
        camTarget = _cameraTargets[camTarget.Camera];
        _allocatedCameraTargets.Add(camTarget);
        camTarget.Begin();

        return queueTargets;
    }

    /// <summary>
    /// Function to handle the case where the view size of the camera has changed.
    /// </summary>
    private void HandleViewSizeChange()
    {
        // This does nothing while the G-buffer already matches the current camera view size.
        if ((_gbuffer!.Diffuse.Width == CurrentCamera.ViewSize.Width) && (_gbuffer.Diffuse.Height == CurrentCamera.ViewSize.Height))
        {
            return;
        }

        // The order matters here. Effects are unloaded and targets freed before the G-buffer
        // resize and target rebuild. Effects are reloaded last, only if the camera has any.
        _postProcessor!.Unload(CurrentCamera);
        CleanupTargets();
        _graphics.TemporaryTargets.ExpireTargets(true);
        RenderQueueUpdater.LinkCameraRenderQueues(CurrentCamera, _currentMap!.Map.RenderQueues);
        CalculateResolution();
        _gbuffer.Resize(CurrentCamera.ViewSize.Width, CurrentCamera.ViewSize.Height);
        SetupTargets();

        if (CurrentCamera.PostProcessEffects.Count == 0)
        {
            return;
        }

        _postProcessor.Load(CurrentCamera);
    }

    /// <summary>Function called to render the next frame.</summary>
    /// <returns><b>true</b> to continue rendering, <b>false</b> to stop.</returns>
    private bool Idle()
    {
        // We don't have anything to work with, so take a quick break.
        if (_currentMap is null)
        {
            NoMapLoaded();
            return true;
        }

        // The delta is capped to 1/30 s here as well, so the variable and final updates see the
        // same bounded value as the fixed update.
        float delta = GorgonTiming.Delta;

        if (delta > MinSimulationFPS)
        {
            delta = MinSimulationFPS;
        }

        ProcessFixedUpdate(delta, _currentMap.Map);
        ProcessVariableUpdate(delta, _currentMap.Map);
        ProcessFinalUpdate(delta, _currentMap.Map);
        // The view-size check must run after the updates, because code modules may change the
        // camera size. It must also run before the camera target lookup, so that lookup sees
        // rebuilt targets.
        HandleViewSizeChange();

        // If the main camera has no target, an owned swap chain ends the loop. A host-provided
        // swap chain keeps running, because the host controls presentation.
        if (!_cameraTargets.TryGetValue(CurrentCamera, out CameraTarget? camTarget))
        {
            if (_swapOwner)
            {
                GorgonApplication.Log.Print("ERROR: Could not locate a render target for the main camera. Shutting down.", LoggingLevel.Simple);
                return false;
            }

            // There's nothing we can do about it.
            return true;
        }

        camTarget.Begin();

        _allocatedCameraTargets.Add(camTarget);

        if (!_lighting.AmbientColor.Equals(_currentMap.Map.AmbientColor))
        {
            _lighting.AmbientColor = _currentMap.Map.AmbientColor;
        }

        // Any other camera should be rendered first.
        for (int i = 0; i < _currentMap.Map.Cameras.Count; ++i)
        {
            Entities.Camera item = _currentMap.Map.Cameras[i];

            if ((!item.IsEnabled) || (item == CurrentCamera))
            {
                continue;
            }

            // In design mode, only cameras whose Data holds DesignTimeCameraTag are rendered.
            if (DesignTime && (!item.Data.Any(item => string.Equals(item.Item2?.ToString(), DesignTimeCameraTag, StringComparison.OrdinalIgnoreCase))))
            {
                continue;
            }

            if (!_cameraTargets.TryGetValue(item, out CameraTarget? queueCamTarget))
            {
                GorgonApplication.Log.Print($"WARNING: Could not locate a render target for the camera '{item.Name}'. Skipping.", LoggingLevel.Simple);
                continue;
            }

            queueCamTarget.Begin();

            _allocatedCameraTargets.Add(queueCamTarget);

            var outputRegion = new DXRectangle(0, 0, item.ViewSize.Width, item.ViewSize.Height);

            ProcessEntityTransforms(item, _currentMap.Map);
            Span<SpriteComponent> culled = _culler.Cull(outputRegion, _currentMap.Map.SpriteComponents);
            // The queue targets may be rebuilt here when a camera's queues have changed. That is
            // why they are fetched after Begin and before UpdateQueues.
            IReadOnlyList<RenderQueueTarget> queueTargets = GetQueueTargets(ref queueCamTarget, _currentMap.Map);
            RenderQueueUpdater.UpdateQueues(_currentMap.Map, queueTargets, culled);

            RenderDepthOnly(_currentMap.Map, queueCamTarget);

            Render(queueCamTarget, _currentMap.Map, queueTargets);

            CompositeQueues(queueCamTarget, queueCamTarget.Texture);
        }

        // Render the main camera last so it sits on top.
        var rect = new DXRectangle(0, 0, CurrentCamera.ViewSize.Width, CurrentCamera.ViewSize.Height);
        _graphics.SetRenderTarget(camTarget.Target);

        ProcessEntityTransforms(CurrentCamera, _currentMap.Map);
        Span<SpriteComponent> culledSprites = _culler.Cull(rect, _currentMap.Map.SpriteComponents);
        IReadOnlyList<RenderQueueTarget> targets = GetQueueTargets(ref camTarget, _currentMap.Map);
        RenderQueueUpdater.UpdateQueues(_currentMap.Map, targets, culledSprites);
        RenderDepthOnly(_currentMap.Map, camTarget);
        Render(camTarget, _currentMap.Map, targets);
        CompositeQueues(camTarget,
                        camTarget.Texture);

        if (DrawDebug)
        {
            _graphics.SetRenderTarget(camTarget.Target);

            for (int i = 0; i < _currentMap.Map.Entities.Count; ++i)
            {
                CollisionSystem.DrawDebug(_renderer, _currentMap.Map.Entities[i], CurrentCamera);
            }
        }

        Present(_screen!, camTarget.Texture);
        // Key state is reset only after the whole frame, so every update phase this frame sees the
        // same input.
        _input?.ResetKeyState();
        return true;
    }

    /// <summary>
    /// Function called when the window resizes.
    /// </summary>
    /// <param name="sender">The object that triggered the event.</param>
    /// <param name="e">The event data.</param>
    private void Screen_SwapChainResized(object? sender, SwapChainResizedEventArgs e)
    {
        CalculateResolution();

        // Create our gui rendering target.
        var texInfo = new GorgonTexture2DInfo(_outputResolution.Width,
                                              _outputResolution.Height,
                                              BufferFormat.R16G16B16A16_Float)
        {
            Name = "PewPew GUI Queue Target",
            Binding = TextureBinding.ShaderResource
        };
        GorgonRenderTarget2DView target = GorgonRenderTarget2DView.CreateRenderTarget(_graphics, texInfo);
        // The GUI queue is kept and only its output target is recreated at the new output
        // resolution.
        _guiQueue = (target, target.GetShaderResourceView(), _guiQueue.Queue);

        if (e is not null)
        {
            WindowResizedEvent?.Invoke(this, e);
        }
    }

    /// <summary>
    /// Function called when the window is resizing.
    /// </summary>
    /// <param name="sender">The object that triggered the event.</param>
    /// <param name="e">The event data.</param>
    private void Screen_SwapChainResizing(object? sender, SwapChainResizingEventArgs? e)
    {
        // Temporary targets and the GUI output are released before the swap chain resizes. They
        // are rebuilt in the resized handler.
        _graphics.TemporaryTargets.ExpireTargets(true);
        _guiQueue.Output?.Dispose();

        if (e is not null)
        {
            WindowResizingEvent?.Invoke(this, e);
        }
    }

    /// <summary>
    /// Function to handle when the render queue collection has changed.
    /// </summary>
    /// <param name="sender">A <see cref="ObservableCollection{T}"/> containing the <see cref="RenderQueue"/> objects attached to the map.</param>
    /// <param name="e">The event parameters for the event.</param>
    private void RenderQueues_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        if (_currentMap is null)
        {
            return;
        }
        
        RenderQueue? queue = null;
        List<RenderQueueTarget>? targets = null;

        IEnumerable<Entities.Camera> cameras = _currentMap.Map.Cameras;

        // The current camera may not belong to the map, for example the fallback camera. It is
        // added so it also receives queue changes.
        if (!_currentMap.Map.Cameras.Contains(CurrentCamera))
        {
            cameras = cameras.Prepend(CurrentCamera);
        }

        switch (e.Action)
        {
            case NotifyCollectionChangedAction.Add:
                // Only the first changed item is handled per notification.
                queue = (RenderQueue)e.NewItems![0]!;

                if ((queue is null) || (queue == _guiQueue.Queue))
                {
                    break;
                }

                foreach (Entities.Camera camera in cameras)
                {
                    // A camera with no queue names accepts every queue. Otherwise the name must
                    // match case-insensitively.
                    if ((camera.QueueNames.Count > 0) && (!camera.QueueNames.Any(item => string.Equals(item, queue.Name, StringComparison.OrdinalIgnoreCase))))
                    {
                        continue;
                    }

                    if (!_renderQueues.TryGetValue(camera, out targets))
                    {
                        _renderQueues[camera] = targets = [];
                    }

                    targets.Add(new RenderQueueTarget(_graphics, camera, queue));
                }

                _postProcessor!.Load(queue);
                break;
            case NotifyCollectionChangedAction.Remove:
                queue = (RenderQueue)e.OldItems![0]!;
                if ((queue is null) || (queue == _guiQueue.Queue))
                {
                    break;
                }

                _postProcessor!.Unload(queue);

                RenderQueueTarget? target = null;
                foreach (Entities.Camera camera in cameras)
                {
                    if (!_renderQueues.TryGetValue(camera, out targets))
                    {
                        continue;
                    }

                    target = targets.FirstOrDefault(item => item.Queue == queue);
                    if (target is null)
                    {
                        continue;
                    }

                    targets.Remove(target);

                    // A camera entry with no queues left is removed entirely.
                    if (targets.Count == 0)
                    {
                        _renderQueues.Remove(camera);
                    }

                    target.Dispose();
                }
                break;
            // We have too many items, so just clear the cache.
            case NotifyCollectionChangedAction.Reset:
                // A reset disposes every queue target and drops all queue post-processing.
                foreach (RenderQueueTarget? item in _renderQueues.Values.SelectMany(item => item))
                {
                    item.Dispose();
                }

                _renderQueues.Clear();
                _postProcessor!.UnloadRenderQueues();
                break;
        }
    }

    /// <summary>
    /// Function to initialize a new camera.
    /// </summary>
    /// <param name="camera">The camera to initialize.</param>
    private void InitNewCamera(Entities.Camera camera)
    {
        if (_currentMap is null)
        {
            return;
        }

        // Match the main display when the camera is new.
        if (camera.IsViewAutoSized)
        {
            camera.ViewSize = CurrentCamera.ViewSize;
            camera.ResolutionScale = CurrentCamera.ResolutionScale;
        }

        CreateCameraQueueTarget(camera);
        _postProcessor!.Load(camera);
    }

    /// <summary>
    /// Function to handle when the camera collection has changed.
    /// </summary>
    /// <param name="sender">A <see cref="ObservableCollection{T}"/> containing the <see cref="Entities.Camera"/> objects attached to the map.</param>
    /// <param name="e">The event parameters for the event.</param>
    private void Cameras_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        if (_currentMap is null)
        {
            return;
        }

        switch (e.Action)
        {
            case NotifyCollectionChangedAction.Add:
                var camera = (Entities.Camera)e.NewItems![0]!;

                if (camera is null)
                {
                    break;
                }

                InitNewCamera(camera);

                // Initialize any code on our camera.
                for (int i = 0; i < camera.Code.Count; ++i)
                {
                    camera.Code[i].Initialize(this, _currentMap, _fontFactory, _input);
                }

                break;
            case NotifyCollectionChangedAction.Remove:
                var oldCamera = (Entities.Camera)e.OldItems![0]!;
                if (oldCamera is null)
                {
                    break;
                }

                _postProcessor!.Unload(oldCamera);

                // When the active camera is removed, clearing it makes CurrentCamera fall back.
                // All targets are then rebuilt for the fallback camera.
                if (_currentCamera == oldCamera)
                {
                    _currentCamera = null!;

                    // This will cause the "main camera" to take over rendering that was previously on the now-deleted camera.
                    CleanupTargets();
                    RenderQueueUpdater.LinkCameraRenderQueues(CurrentCamera, _currentMap.Map.RenderQueues);
                    _gbuffer!.Resize(CurrentCamera.ViewSize.Width, CurrentCamera.ViewSize.Height);
                    SetupTargets();
                    _postProcessor!.Load(CurrentCamera);
                }
                else
                {
                    if (_cameraTargets.TryGetValue(oldCamera, out CameraTarget? camTarget))
                    {
                        camTarget.Dispose();
                        _cameraTargets.Remove(oldCamera);
                    }

                    _renderQueues.Remove(oldCamera);
                }
                
                // The removed camera's code is shut down in either branch.
                for (int i = 0; i < oldCamera.Code.Count; ++i)
                {
                    oldCamera.Code[i].Shutdown();
                }
                break;
            // We have too many items, so just clear the cache.
            case NotifyCollectionChangedAction.Reset:
                // The current camera's code is shut down separately. The loop below skips it so it
                // is not shut down twice.
                if (_currentCamera is not null)
                {
                    for (int i = 0; i < _currentCamera.Code.Count; ++i)
                    {
                        _currentCamera.Code[i].Shutdown();
                    }
                }

                foreach (Entities.Camera item in _cameraTargets.Keys)
                {
                    if (_currentCamera == item)
                    {
                        continue;
                    }

                    for (int i = 0; i < item.Code.Count; ++i)
                    {
                        item.Code[i].Shutdown();
                    }
                }

                _currentCamera = null!;
                CleanupTargets();

                RenderQueueUpdater.LinkCameraRenderQueues(CurrentCamera, _currentMap.Map.RenderQueues);
                _postProcessor!.UnloadCameraQueues();
                _gbuffer!.Resize(CurrentCamera.ViewSize.Width, CurrentCamera.ViewSize.Height);

                SetupTargets();
                _postProcessor!.Load(CurrentCamera);
                break;
        }
    }

    /// <summary>
    /// Function to cleanup allocated targets.
    /// </summary>
    private void CleanupTargets()
    {
        _guiQueue.Output?.Dispose();

        foreach (var target in _cameraTargets.Values)
        {
            target.Dispose();
        }
        _cameraTargets.Clear();

        foreach (RenderQueueTarget item in _renderQueues.Values.SelectMany(item => item))
        {
            item.Dispose();
        }

        _renderQueues.Clear();
        // The GUI tuple is nulled, so SetupTargets must run before the next frame that draws the
        // GUI.
        _guiQueue = (null!, null!, null!);
    }

    /// <summary>
    /// Function to create a render target for the specified camera.
    /// </summary>
    /// <param name="camera">The camera to create the queue for.</param>
    private void CreateCameraQueueTarget(Entities.Camera camera)
    {
        // A camera with no queues gets neither queue targets nor a camera target.
        if (camera.RenderQueues.Count == 0)
        {
            return;
        }

        if ((_renderQueues.TryGetValue(camera, out var queueTargets)) && (queueTargets is not null))
        {
            foreach (RenderQueueTarget item in queueTargets)
            {
                item.Dispose();
            }
        }

        if (_cameraTargets.TryGetValue(camera, out CameraTarget? camTarget))
        {
            camTarget.Dispose();
        }

        queueTargets = [];
        _renderQueues[camera] = queueTargets;

        for (int i = 0; i < camera.RenderQueues.Count; ++i)
        {
            RenderQueue item = camera.RenderQueues[i];
            queueTargets.Add(new RenderQueueTarget(_graphics, camera, item));
        }

        Gorgon2DGBuffer gbuffer;

        // Share with our fallback camera.
        if ((camera.ViewSize.Width == _gbuffer!.DiffuseTarget.Width) && (camera.ViewSize.Height == _gbuffer.DiffuseTarget.Height))
        {
            gbuffer = _gbuffer;
        }
        else
        {
            gbuffer = new Gorgon2DGBuffer(_renderer, camera.ViewSize.Width, camera.ViewSize.Height);
            gbuffer.Precache();
            gbuffer.ClearGBuffer();
        }

        _cameraTargets[camera] = new CameraTarget(_graphics, camera, gbuffer, gbuffer != _gbuffer);
    }

    /// <summary>
    /// Function to set up the initial screen resolution and backing.
    /// </summary>
    private void SetupTargets()
    {
        var texInfo = new GorgonTexture2DInfo(_outputResolution.Width,
                                              _outputResolution.Height,
                                              BufferFormat.R16G16B16A16_Float)
        {
            Name = "PewPew GUI Queue Target",
            Binding = TextureBinding.ShaderResource
        };
        GorgonRenderTarget2DView target = GorgonRenderTarget2DView.CreateRenderTarget(_graphics, texInfo);

        target.Clear(GorgonColor.BlackTransparent);
        _guiQueue = (target, target.GetShaderResourceView(), _currentMap!.Map.GuiQueue);

        // Pre-build our targets.
        IEnumerable<Entities.Camera> cameras = _currentMap.Map.Cameras.Prepend(_fallbackCamera);

        if ((_currentCamera is not null) && (cameras.All(item => item != _currentCamera)))
        {
            cameras = cameras.Prepend(_currentCamera);
        }

        foreach (Entities.Camera camera in cameras)
        {
            CreateCameraQueueTarget(camera);
        }
    }

    #endregion


    /// <summary>Function to dispose of the object.</summary>
    /// <remarks>
    /// If this method has already been called, then it will exit without doing anything.
    /// </remarks>
    public void Dispose()
    {
        // The swap chain is taken atomically. A second Dispose then sees null and skips the
        // swap-chain steps.
        GorgonSwapChain? swapChain = Interlocked.Exchange(ref _screen, null);

        _fontFactory.Dispose();

        WindowResizedEvent = null;
        WindowResizingEvent = null;

        UnloadMap();

        SpriteCuller? culler = Interlocked.Exchange(ref _culler, null!);
        Gorgon2DGBuffer? gbuffer = Interlocked.Exchange(ref _gbuffer, null);

        culler?.Dispose();
        gbuffer?.Dispose();
        _lighting.Dispose();

        if (swapChain is not null)
        {
            swapChain.SwapChainResizing -= Screen_SwapChainResizing;
            swapChain.SwapChainResized -= Screen_SwapChainResized;
        }

        swapChain?.ExitFullScreen();

        // Only a swap chain created by SetMode(ref GorgonVideoMode, bool) is disposed.
        if ((swapChain is not null) && (_swapOwner))
        {
            swapChain.Dispose();
        }
    }


    /// <summary>Function to unload a map and all its data.</summary>
    public void UnloadMap()
    {
        if (_currentMap is not null)
        {
            // Handlers are detached first, so collection changes during teardown are not
            // processed.
            _currentMap.Map.Cameras.CollectionChanged -= Cameras_CollectionChanged;
            _currentMap.Map.RenderQueues.CollectionChanged -= RenderQueues_CollectionChanged;
        }

        Stop();

        // Make sure our GUI is unloaded.
        if ((_guiQueue.Queue is not null) && (_guiQueue.Queue.PostProcessEffects.Count > 0))
        {
            _postProcessor?.Unload(_guiQueue.Queue);
        }

        if (_currentMap is not null)
        {
            // Make sure all our post process data is unloaded.
            foreach (Entities.Camera camera in _currentMap.Map.Cameras.Where(item => item.PostProcessEffects.Count > 0))
            {
                _postProcessor?.Unload(camera);
            }

            foreach (RenderQueue renderQueue in _currentMap.Map.RenderQueues)
            {
                _postProcessor?.Unload(renderQueue);
            }
        }

        _fallbackCamera.Transform.LocalPosition = Vector3.Zero;

        // Clean up our screen.
        if ((_screen is not null) && (_swapOwner))
        {
            GorgonRenderTarget2DView output = _screen.RenderTargetView;
            output.Clear((GorgonColor)_displayControl.BackColor);
            _screen.Present(0);
        }

        CleanupTargets();

        _postProcessor?.Dispose();
        _postProcessor = null;

        // The map is taken atomically and shut down only once, and only if it is not already
        // disposed.
        var currentMap = Interlocked.Exchange(ref _currentMap, null);
        if ((currentMap is not null) && (!currentMap.IsDisposed))
        {
            currentMap.CallShutdown();
        }

        // The camera belonged to the map, so the next map starts on its own main camera.
        _currentCamera = null!;
    }

    /// <summary>Function to set the camera to use with the map.</summary>
    /// <param name="camera">The camera to switch to.</param>
    /// <remarks>
    /// If the camera specified is not a child of the currently loaded map, then loading will fail. Set <paramref name="camera"/> to <b>null</b> to revert back to the main 
    /// camera.
    /// </remarks>
    public void SetCamera(Entities.Camera? camera)
    {
        if (camera is null)
        {
            // A null camera reverts to the map's main camera, or to the fallback camera when there
            // is none.
            camera = _currentMap?.Map.MainCamera ?? _fallbackCamera;
        }

        // Reset the post processing on the camera.
        if ((_currentMap is not null) && (camera is not null) && (camera.PostProcessEffects.Count > 0))
        {
            _postProcessor!.Unload(camera);
        }

        CleanupTargets();

        _currentCamera = camera;

        if ((camera is null) || (_currentMap is null))
        {
            return;
        }

        RenderQueueUpdater.LinkCameraRenderQueues(camera, _currentMap.Map.RenderQueues);

        CalculateResolution();
        _gbuffer!.Resize(camera.ViewSize.Width, camera.ViewSize.Height);

        SetupTargets();

        if (camera.PostProcessEffects.Count > 0)
        {
            _postProcessor!.Load(camera);
        }
    }

    /// <summary>Function to load a map into the PewPew engine.</summary>
    /// <param name="map">The data defining the map to load.</param>
    /// <param name="resources">The resources for the map.</param>
    /// <exception cref="GorgonException">Thrown when no video mode has been set.</exception>
    public void SetMap(Mapping.Map map, Mapping.Resources.IMapResources resources)
    {
        if (_screen is null)
        {
            // A video mode must be set first, because target sizes depend on the screen.
            throw new GorgonException(GorgonResult.NotInitialized, "No video mode mode has been set.");
        }

        try
        {
            UnloadMap();

            // A null map or null resources just leaves the engine with no map, after the unload.
            if ((map is null) || (resources is null))
            {
                return;
            }

            _currentMap = new MapController(_renderer, map, resources);

            if (_currentCamera is null)
            {
                _currentCamera = map.MainCamera;
            }

            _currentMap.SortMapData();

            // Ensure our sizing is properly set.
            if ((_currentCamera is not null) && (_currentCamera.IsViewAutoSized))
            {
                _currentCamera.ViewSize = _fallbackCamera.ViewSize;
                _currentCamera.ResolutionScale = _fallbackCamera.ResolutionScale;
            }

            // Also match all our cameras.
            for (int i = 0; i < _currentMap.Map.Cameras.Count; ++i)
            {
                Entities.Camera item = _currentMap.Map.Cameras[i];

                if (!item.IsViewAutoSized)
                {
                    continue;
                }

                item.ViewSize = _fallbackCamera.ViewSize;
                item.ResolutionScale = _fallbackCamera.ResolutionScale;
            }

            CalculateResolution();
            _gbuffer!.Resize(CurrentCamera.ViewSize.Width, CurrentCamera.ViewSize.Height);
            // The post processor is created after the G-buffer resize, because it depends on the
            // map's shader cache.
            _postProcessor = new PostProcessor(_renderer, _currentMap.Resources.ShaderCache);

            SetupTargets();

            // Set up any post processing effects.
            foreach (RenderQueue renderQueue in _currentMap.Map.RenderQueues)
            {
                _postProcessor.Load(renderQueue);
            }

            foreach (Entities.Camera camera in _currentMap.Map.Cameras.Where(item => item.PostProcessEffects.Count > 0))
            {
                _postProcessor!.Load(camera);
            }

            // GUIs have no backing resource, so force an effect pre-load.
            if ((_guiQueue.Queue is not null) && (_guiQueue.Queue.PostProcessEffects.Count > 0))
            {
                _postProcessor.Load(_guiQueue.Queue);
            }

            ProcessEntityTransforms(CurrentCamera, _currentMap.Map);

            // Collection handlers are attached only after all targets exist, so they never run
            // against a half-built state.
            _currentMap.Map.RenderQueues.CollectionChanged += RenderQueues_CollectionChanged;
            _currentMap.Map.Cameras.CollectionChanged += Cameras_CollectionChanged;

            // Code-behind initializers run last, when rendering resources are ready.
            CodeBehindCompiler.RunInitializers(_currentMap, this, _fontFactory, _input);
        }
        catch (OperationCanceledException ex)
        {
            GorgonDialogs.ErrorBox(GorgonApplication.MainForm, ex);
            GorgonApplication.Quit();
        }
        catch (Exception ex)
        {
            GorgonApplication.Log.LogException(ex);
            throw;
        }
    }

    /// <summary>Function to start the rendering loop.</summary>
    public void Run() => GorgonApplication.IdleMethod = Idle;

    ///<summary>Function to stop the rendering loop.</summary>
    ///<remarks>
    ///<para>
    ///This method detaches the idle loop from the <see cref="Gorgon.UI.GorgonApplication.IdleMethod"/> property on the <see cref="GorgonApplication"/> type.  This is useful when 
    ///no map is loaded, or a message is being displayed.
    ///</para>
    ///</remarks>
    public void Stop() => GorgonApplication.IdleMethod = null;

    /// <summary>
    /// Function to advance the render frame in "designer mode".
    /// </summary>
    /// <returns><b>true</b> if the application can continue, <b>false</b> if not.</returns>
    /// <remarks>
    /// This method is only used when this instance is being used in "designer" mode (i.e. <see cref="SetMode(GorgonSwapChain)"/> is being used to 
    /// assign the render target, or <see cref="ManualPresentation"/> is <b>true</b>).
    /// <para>
    /// Call this method every frame to process input and advance to the next simulation frame instead of using <see cref="Run"/> to run the application 
    /// idle loop.
    /// </para>
    /// </remarks>
    public bool AdvanceFrame() => Idle();

    /// <summary>
    /// Function to receive the swap chain used by the application's rendering.
    /// </summary>
    /// <param name="swapChain">The swap chain that will contain the renderable output.</param>
    /// <remarks>
    /// This method is important to be called before calling <see cref="SetMap"/> in order for the application to setup the screen before loading a map.
    /// <para>
    /// Unlike the <see cref="SetMode(ref GorgonVideoMode, bool)"/> method, it is up to the host application's responsibility to call <see cref="GorgonSwapChain.Present"/> (or in most cases, 
    /// call <see cref="AdvanceFrame"/> which will call <see cref="GorgonSwapChain.Present"/>).
    /// </para>
    /// </remarks>
    public void SetMode(GorgonSwapChain swapChain)
    {
        // This marks presentation as host-managed. SetMode(ref GorgonVideoMode, bool) sets it back
        // after calling here.
        ManualPresentation = true;

        // The previous swap chain's resize events no longer reach the engine.
        if (_screen is not null)
        {
            _screen.SwapChainResizing -= Screen_SwapChainResizing;
            _screen.SwapChainResized -= Screen_SwapChainResized;
        }

        _screen = swapChain;
        _displayControl = swapChain.Window;

        // Match to choosen display mode.
        _fallbackCamera.ViewSize = new SharpDX.Size2(swapChain.Width, swapChain.Height);
        _fallbackCamera.ResolutionScale = 1;

        if (CurrentCamera is not null)
        {
            _postProcessor?.Unload(CurrentCamera);
        }

        CleanupTargets();

        // The G-buffer is recreated at swap-chain size, and resized to the camera only when a map
        // is loaded.
        _gbuffer?.Dispose();
        _gbuffer = new Gorgon2DGBuffer(_renderer, swapChain.Width, swapChain.Height);
        _gbuffer.Precache();
        CalculateResolution();

        _layerRenderer = new LayerRenderer(_renderer);
        _spriteRenderer = new SpriteRenderer(_renderer, _lighting);
        _guiRenderer = new GuiRenderer(_renderer);

        if ((_currentMap is not null) && (CurrentCamera is not null))
        {
            // Requires a map.
            RenderQueueUpdater.LinkCameraRenderQueues(CurrentCamera, _currentMap.Map.RenderQueues);

            _gbuffer.Resize(CurrentCamera.ViewSize.Width, CurrentCamera.ViewSize.Height);
            SetupTargets();

            if (CurrentCamera.PostProcessEffects.Count != 0)
            {
                _postProcessor?.Load(CurrentCamera);
            }
        }

        // These handlers are added on every call, after those of the previous swap chain were
        // removed above, so calling this twice with the same swap chain subscribes them once.
        _screen.SwapChainResizing += Screen_SwapChainResizing;
        _screen.SwapChainResized += Screen_SwapChainResized;
    }

    /// <summary>Function to initialize the output display for the engine.</summary>
    /// <param name="mode">The video mode to use when generating the display.</param>
    /// <param name="fullScreen"><b>true</b> to enter full screen mode immediately, or <b>false</b> to use windowed.</param>
    public void SetMode(ref GorgonVideoMode mode, bool fullScreen)
    {
        // A Form is resized to the mode and centred in its screen's working area. Any other
        // control forces windowed mode at the control's client size.
        if (_displayControl is Form)
        {
            if ((_displayControl.ClientSize.Width != mode.Width) || (_displayControl.ClientSize.Height != mode.Height))
            {
                _displayControl.ClientSize = new System.Drawing.Size(mode.Width, mode.Height);
            }

            System.Drawing.Rectangle screenSize = Screen.GetWorkingArea(_displayControl);

            _displayControl.Location = new System.Drawing.Point((screenSize.Width / 2) - (_displayControl.Width / 2),
                                            (screenSize.Height / 2) - (_displayControl.Height / 2));
        }
        else
        {
            // Otherwise, match the size of the control and stay windowed.
            mode = new GorgonVideoMode(_displayControl.ClientSize.Width, _displayControl.ClientSize.Height, mode.Format);
            fullScreen = false;
        }

        // A swap chain from an earlier call is let go first, so its resize events no longer reach
        // the engine. One made here is disposed as Dispose does.
        if (_screen is not null)
        {
            _screen.SwapChainResizing -= Screen_SwapChainResizing;
            _screen.SwapChainResized -= Screen_SwapChainResized;

            if (_swapOwner)
            {
                _screen.ExitFullScreen();
                _screen.Dispose();
            }
        }

        _screen = new GorgonSwapChain(_graphics, _displayControl, new GorgonSwapChainInfo(mode.Width, mode.Height, mode.Format)
        {
            Name = "PewPew SwapChain"
        });

        if (fullScreen)
        {
            _screen.EnterFullScreen(BufferFormat.R8G8B8A8_UNorm);
            // The mode is written back with the actual full-screen size and format.
            mode = new GorgonVideoMode(_screen.Width, _screen.Height, _screen.Format);
        }

        SetMode(_screen);

        // Just in case we set the mode more than once.
        ManualPresentation = false;
        // These are set after SetMode(GorgonSwapChain), which sets ManualPresentation to true.
        _swapOwner = true;
    }

    /// <summary>Function to convert a screen position to an output window position.</summary>
    /// <param name="screenPosition">The screen position to convert.</param>
    /// <returns>The converted position.</returns>
    /// <remarks>
    /// <para>
    /// Use this to convert screen (absolute) position coordinates to window (relative) coordinates. This is helpful when using <see cref="Gorgon.Input.GorgonPointingDevice.Position"/> 
    /// coordinates to marry it up with a <see cref="Gorgon.Input.GorgonPointingDevice"/> that contains relative only coordinates (like a touch screen).
    /// </para>
    /// </remarks>
    public Vector2 ToWindow(Vector2 screenPosition)
    {
        if (_screen is null)
        {
            return screenPosition;
        }

        System.Drawing.Point windowPosition = _screen.Window.PointToClient(new System.Drawing.Point((int)screenPosition.X, (int)screenPosition.Y));

        return new Vector2(windowPosition.X, windowPosition.Y);
    }

    /// <summary>
    /// Function to set the current render target for the engine.
    /// </summary>
    /// <param name="target">The target to render into.</param>
    /// <param name="depthStencil">The depth buffer attached to the target.</param>
    void IEngine.SetRenderTarget(GorgonRenderTarget2DView target, GorgonDepthStencil2DView? depthStencil) => _graphics.SetRenderTarget(target, depthStencil);

    /// <summary>
    /// Function to set the current depth stencil view on the engine's render target.
    /// </summary>
    /// <param name="depthStencil">The depth/stencil view to apply.</param>
    /// <remarks>
    /// Pass <b>null</b> to remove the depth/stencil view.
    /// </remarks>
    void IEngine.SetDepthStencil(GorgonDepthStencil2DView? depthStencil) => _graphics.SetDepthStencil(depthStencil);

    /// <summary>
    /// Function to set the scissor rectangle for the rendering region.
    /// </summary>
    /// <param name="scissorRect">The rectangle used for scissoring, or <b>null</b> to reset the scissor to the engine's render target.</param>
    void IEngine.SetScissorRectangle(DXRectangle? scissorRect) => _graphics.SetScissorRect(scissorRect ?? DXRectangle.Empty);

    /// <summary>
    /// Function to blit a texture into another render target.
    /// </summary>
    /// <param name="texture">The source texture.</param>
    /// <param name="output">The target to blit into.</param>
    /// <param name="color">The mask color.</param>
    /// <param name="blendMode">The blend state to use when overlaying the texture.</param>
    /// <param name="sampler">The sampler state to use when sampling the texture.</param>
    void IEngine.Blit(GorgonTexture2DView texture, GorgonRenderTarget2DView output, GorgonColor? color, Renderers.BlendModes blendMode, GorgonSamplerState? sampler)
    {
        // The caller's first render target is restored after the blit. Any depth/stencil view is
        // not restored.
        GorgonRenderTargetView currentTarget = _graphics.RenderTargets[0];
        _graphics.SetRenderTarget(output);
        _renderer.Begin(blendMode.Get2DBatchState());
        _renderer.DrawFilledRectangle(new SharpDX.RectangleF(0, 0, output.Width, output.Height),
                                      color ?? GorgonColor.White,
                                      texture,
                                      new SharpDX.RectangleF(0, 0, 1, 1),
                                      textureSampler: sampler);
        _renderer.End();
        _graphics.SetRenderTarget(currentTarget);
    }

    /// <summary>
    /// Function to retrieve a temporary render target that will be managed by the engine.
    /// </summary>
    /// <param name="info">The information used to describe the render target.</param>
    /// <param name="name">[Optional] The name of the render target. If this is not provided, then the name in the <paramref name="info"/> is used.</param>
    /// <returns>The render target view created for rendering.</returns>
    /// <remarks>
    /// <para>
    /// This method is used to retrieve a temporary render target, so that passes that need one can obtain it without allocating one manually.
    /// </para>
    /// </remarks>
    GorgonRenderTarget2DView IEngine.RentRenderTarget(IGorgonTexture2DInfo info, string? name) => _graphics.TemporaryTargets.Rent(info, string.IsNullOrWhiteSpace(name) ? info.Name : name);

    /// <summary>
    /// Function to return a temporary <see cref="GorgonRenderTarget2DView"/> to the engine for clean up.
    /// </summary>
    /// <param name="target">The target to return.</param>
    /// <remarks>
    /// Use this to return a render target that was created by <see cref="IEngine.RentRenderTarget"/>.
    /// </remarks>
    void IEngine.ReturnRenderTarget(GorgonRenderTarget2DView target) => _graphics.TemporaryTargets.Return(target);

    /// <summary>
    /// Function to create a new depth stencil 2D view using the supplied texture info.
    /// </summary>
    /// <param name="info">The information about the texture used to create the depth stencil.</param>
    /// <returns>A new <see cref="GorgonDepthStencil2DView"/> instance on the GPU.</returns>
    GorgonDepthStencil2DView IEngine.CreateDepthStencil(IGorgonTexture2DInfo info) => GorgonDepthStencil2DView.CreateDepthStencil(_graphics, info);

    /// <summary>
    /// This throws when the camera has no target.
    /// </summary>
    GorgonRenderTarget2DView IEngine.GetCameraRenderTarget(Entities.Camera camera) => _cameraTargets[camera].Target;

    /// <summary>
    /// Function to change the screen display mode to full screen.
    /// </summary>
    /// <remarks>
    /// This will force the <see cref="FullScreen"/> property to <b>true</b>.
    /// </remarks>
    public void EnterFullScreen(in GorgonVideoMode mode)
    {
        if (_screen is null)
        {
            return;
        }

        System.Windows.Forms.Screen screen = System.Windows.Forms.Screen.FromControl(_screen.Window);
        // This throws if no adapter output matches the window's screen name.
        IGorgonVideoOutputInfo renderOutput = _graphics.VideoAdapter.Outputs.First(item => string.Equals(item.Name, screen.DeviceName, StringComparison.OrdinalIgnoreCase));
        _screen.EnterFullScreen(in mode, renderOutput);
    }

    /// <summary>
    /// Function to change the screen display mode to full screen.
    /// </summary>
    /// <param name="mode">The video mode to use.</param>
    void IEngine.EnterFullScreen(in GorgonVideoMode mode) => EnterFullScreen(in mode);

    /// <summary>
    /// Function to use the borderless windowed mode instead of exclusive full screen.
    /// </summary>
    /// <remarks>
    /// <para>
    /// If using multiple monitors, the screen will be selected based on where the window resides.
    /// </para>
    /// <para>
    /// Borderless window mode is better than using exclusive mode because it behaves better in multiple monitor situations, and performance
    /// is equal to exclusive mode. It's also easier to get out of borderless mode. Exclusive mode is not able to use alt-tab effectively, and in some
    /// cases would lock up a machine (if your program crashed, you might need to hard reboot your machine).
    /// </para>
    /// </remarks>
    public void EnterFullscreenWindowed() => _screen?.EnterFullScreen(BufferFormat.R8G8B8A8_UNorm);

    /// <summary>
    /// Function to exit fullscreen mode.
    /// </summary>
    /// <remarks>
    /// This will force the <see cref="FullScreen"/> property to <b>false</b>.
    /// </remarks>
    public void ExitFullscreen() => _screen?.ExitFullScreen();

    /// <summary>Initializes a new instance of the <see cref="PewPew"/> class.</summary>
    /// <param name="appControl">The control used for display.</param>
    /// <param name="renderer">The 2D renderer for the application.</param>
    /// <param name="input">The input system.</param>
    public PewPew(Control appControl, Gorgon2D renderer, Input input)
    {
        _fallbackCamera = new Entities.Camera(new Mapping.Data.CameraData
        {
            Name = $"Fallback Main Camera {Guid.NewGuid():N}",
            IsEnabled = true,
            IsVisible = true
        });
        _displayControl = appControl;
        _graphics = renderer.Graphics;
        _renderer = renderer;
        _input = input;
        _culler = new SpriteCuller(renderer);
        _spriteAnimPlayer = new SpriteAnimationPlayer();
        // Unused temporary targets expire after half a second.
        _graphics.TemporaryTargets.ExpiryTime = 0.5;
        _lighting = new Gorgon2DLightingEffect(_renderer);
        _lighting.Precache();
        // Depth is not checked for lights.
        _lighting.CheckLightDepth = false;
        _fontFactory = new GorgonFontFactory(renderer.Graphics);
    }
}
