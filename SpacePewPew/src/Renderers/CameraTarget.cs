using Gorgon.Diagnostics;
using static SpacePewPew.PewPew;

namespace SpacePewPew.Renderers;

/// <summary>
/// A camera render target is a temporary render target and associated resources used to represent the final output of the camera rendering
/// </summary>
/// <remarks>
/// Each camera has its own targets. By default, a camera will use its own input as its initial target when rending. This can be changed assigning a 
/// reusable <see cref="Gorgon2DGBuffer"/> to the camera.
/// </remarks>
internal class CameraTarget
    : IDisposable
{
    // The graphics interface associated with this target.
    private readonly GorgonGraphics _graphics;
    // The camera that owns this target.
    private readonly Entities.Camera _camera;
    // The current render target.
    private GorgonRenderTarget2DView? _target;
    // The current texture view for the target.
    private GorgonTexture2DView? _texture;
    // The G-Buffer used by this camera.
    private readonly Gorgon2DGBuffer? _gbuffer;
    // Whether the camera owns the G-buffer or not.
    private readonly bool _gbufferOwner;
    // The depth buffer used by this camera.
    private GorgonDepthStencil2DView? _depthBuffer;
    // The base texture information for the camera target.
    private GorgonTexture2DInfo? _targetInfo;

    /// <summary>
    /// Property to return the camera linked to this target.
    /// </summary>
    public Entities.Camera Camera => _camera;

    /// <summary>
    /// Property to return the render target for this camera.
    /// </summary>
    public GorgonRenderTarget2DView? Target => _target;

    /// <summary>
    /// Property to return the texture view for this camera's render target.
    /// </summary>
    public GorgonTexture2DView? Texture => _texture;

    /// <summary>
    /// Property to return the depth buffer for this camera.
    /// </summary>
    public GorgonDepthStencil2DView? DepthBuffer => _depthBuffer;

    /// <summary>
    /// Property to return the G-Buffer for this camera.
    /// </summary>
    public Gorgon2DGBuffer? GBuffer => _gbuffer;

    #region IDisposable
    /// <summary>
    /// Function to dispose of the target.
    /// </summary>
    public void Dispose()
    {
        // A shared G-buffer is left alone; only the owner disposes it.
        if (_gbufferOwner)
        {
            _gbuffer?.Dispose();
        }

        // Returns the rented target to the pool; the depth buffer below is owned outright and is
        // disposed instead.
        End();

        _depthBuffer?.Dispose();
        _depthBuffer = null;
    }
    #endregion

    /// <summary>
    /// Function to stop rendering to the target.
    /// </summary>
    public void End()
    {
        if (_target is null)
        {
            return;
        }

        _graphics.TemporaryTargets.Return(_target);
        _target = null;
        _texture = null;
    }

    /// <summary>
    /// Function to begin rendering to the target.
    /// </summary>
    public void Begin()
    {
        // Calling Begin twice without End keeps the same target and does not clear it again.
        if (_target is not null)
        {
            return;
        }

        // The target info is built once from the view size at the first Begin, so later changes to
        // the camera's view size are not picked up.
        _targetInfo ??= new GorgonTexture2DInfo(_camera.ViewSize.Width, _camera.ViewSize.Height, Gorgon.Graphics.BufferFormat.R16G16B16A16_Float)
        {
            Binding = TextureBinding.ShaderResource
        };

        _target = _graphics.TemporaryTargets.Rent(_targetInfo, $"PewPew engine render target for camera {_camera.Name}");
        // Pooled targets can still hold a previous user's pixels, so the target is cleared to
        // transparent black.
        _target.Clear(GorgonColor.BlackTransparent);
        _texture = _target.GetShaderResourceView();

        // The depth buffer outlives Begin/End pairs; it is created once and, past its first
        // creation, is never cleared here.
        if (_depthBuffer is not null)
        {
            return;
        }

        // The depth buffer copies the target's dimensions, so it matches the first target rented.
        _depthBuffer = GorgonDepthStencil2DView.CreateDepthStencil(
            _graphics,
            new GorgonTexture2DInfo(_target)
            {
                Name = $"PewPew engine depth/stencil buffer for camera {_camera.Name}",
                Format = Gorgon.Graphics.BufferFormat.D32_Float,
                Binding = TextureBinding.DepthStencil
            }
        );

        // Depth is cleared to 1.0, the far plane, so any drawn depth passes the first test.
        _depthBuffer.ClearDepth(1.0f);
    }

    public CameraTarget(GorgonGraphics graphics, Entities.Camera camera, Gorgon2DGBuffer? gbuffer, bool gbufferOwner)
    {
        _graphics = graphics;
        _camera = camera;
        _gbuffer = gbuffer;
        _gbufferOwner = gbufferOwner;
    }
}
