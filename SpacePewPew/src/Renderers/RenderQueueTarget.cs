using Gorgon.Diagnostics;
using static SpacePewPew.PewPew;

namespace SpacePewPew.Renderers;

/// <summary>
/// A render queue target is a temporary render target used to represent the output of a render queue for a camera.
/// </summary>
internal class RenderQueueTarget
    : IDisposable
{
    // The graphics interface associated with this target.
    private readonly GorgonGraphics _graphics;
    // The camera that owns this target.
    private readonly Entities.Camera _camera;
    // The render queue.
    private readonly RenderQueue _queue;
    // The current render target.
    private GorgonRenderTarget2DView? _target;
    // The current texture view for the target.
    private GorgonTexture2DView? _texture;
    // The base texture information for the camera target.
    private GorgonTexture2DInfo? _targetInfo;

    /// <summary>
    /// Property to return the camera the queue is linked to.
    /// </summary>
    public Entities.Camera Camera => _camera;

    /// <summary>
    /// Property to return the queue for the target.
    /// </summary>
    public RenderQueue Queue => _queue;

    /// <summary>
    /// Property to return the render target for this queue.
    /// </summary>
    public GorgonRenderTarget2DView? Target => _target;

    /// <summary>
    /// Property to return the texture view for this queue's render target.
    /// </summary>
    public GorgonTexture2DView? Texture => _texture;

    /// <summary>
    /// Function to begin rendering to the target.
    /// </summary>
    public void Begin()
    {
        if (_target is not null)
        {
            return;
        }

        // Sized from the camera's view size at the first Begin and cached; later size changes are
        // ignored.
        _targetInfo ??= new GorgonTexture2DInfo(_camera.ViewSize.Width, _camera.ViewSize.Height, Gorgon.Graphics.BufferFormat.R16G16B16A16_Float)
        {
            Binding = TextureBinding.ShaderResource
        };

        // Rented from the shared temporary target pool; End must return it, or the pool entry is
        // never reused.
        _target = _graphics.TemporaryTargets.Rent(_targetInfo, $"Queue {_queue.Name} Render Target");
        // Cleared because a rented target can still hold the previous user's contents.
        _target.Clear(GorgonColor.BlackTransparent);
        _texture = _target.GetShaderResourceView();
    }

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
        // The texture view belongs to the returned target, so both references are dropped
        // together.
        _target = null;
        _texture = null;
    }

    #region IDisposable

    /// <summary>
    /// Function to dispose of the target.
    /// </summary>
    public void Dispose()
    {
        // Only the rented target is released; the camera and queue are not owned by this object.
        End();
    }
    #endregion

    public RenderQueueTarget(GorgonGraphics graphics, Entities.Camera camera, RenderQueue queue)
    {
        _graphics = graphics;
        _camera = camera;
        _queue = queue;
    }
}
