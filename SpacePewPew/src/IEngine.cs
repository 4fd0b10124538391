using System.Numerics;
using Gorgon.Graphics;
using Gorgon.Graphics.Core;
using SpacePewPew.Entities;
using SpacePewPew.Renderers;
using Rectangle = SharpDX.Rectangle;
using Size2F = SharpDX.Size2F;

namespace SpacePewPew;

/// <summary>
/// The engine used to render the game.
/// </summary>
public interface IEngine
{
    #region Events.
    /// <summary>
    /// Event triggered when the window is about to be resized.
    /// </summary>
    event EventHandler<SwapChainResizingEventArgs> WindowResizing;

    /// <summary>
    /// Event triggered when the window has been resized.
    /// </summary>
    event EventHandler<SwapChainResizedEventArgs> WindowResized;
    #endregion

    #region Properties.
    /// <summary>
    /// Property to return the current camera.
    /// </summary>
    Camera CurrentCamera
    {
        // Changes through SetCamera.
        get;
    }

    /// <summary>
    /// Property to return the region used for output.
    /// </summary>
    Rectangle OutputRegion
    {
        get;
    }

    /// <summary>
    /// Property to return the screen resolution.
    /// </summary>
    Size2F ScreenResolution
    {
        get;
    }

    /// <summary>
    /// Property to set or return the quality of the display.
    /// </summary>
    Quality DisplayQuality
    {
        get;
        set;
    }

    /// <summary>
    /// Property to return the player for sprite animations.
    /// </summary>
    ISpriteAnimationPlayer AnimationPlayer
    {
        get;
    }

    /// <summary>
    /// Property to return whether the engine is in full screen mode.
    /// </summary>
    bool FullScreen
    {
        get;
    }

    /// <summary>
    /// Property to return whether the engine is paused.
    /// </summary>
    bool IsPaused
    {
        get;
    }
    #endregion

    #region Methods.
    /// <summary>
    /// Function to convert a screen position to a window position.
    /// </summary>
    /// <param name="screenPosition">The screen position to convert.</param>
    /// <returns>The position in the window.</returns>
    Vector2 ToWindow(Vector2 screenPosition);

    /// <summary>
    /// Function to enter full screen mode.
    /// </summary>
    /// <param name="mode">The video mode to use.</param>
    void EnterFullScreen(in GorgonVideoMode mode);

    /// <summary>
    /// Function to enter full screen windowed mode.
    /// </summary>
    void EnterFullscreenWindowed();

    /// <summary>
    /// Function to exit full screen mode.
    /// </summary>
    void ExitFullscreen();

    /// <summary>
    /// Function to retrieve the render target for a camera.
    /// </summary>
    /// <param name="camera">The camera to look up.</param>
    /// <returns>The render target for the camera.</returns>
    GorgonRenderTarget2DView GetCameraRenderTarget(Camera camera);

    /// <summary>
    /// Function to set the current render target.
    /// </summary>
    /// <param name="target">The render target to assign.</param>
    /// <param name="depthStencil">[Optional] The depth/stencil to assign.</param>
    void SetRenderTarget(GorgonRenderTarget2DView target, GorgonDepthStencil2DView depthStencil = null);

    /// <summary>
    /// Function to set the current depth/stencil.
    /// </summary>
    /// <param name="depthStencil">The depth/stencil to assign.</param>
    void SetDepthStencil(GorgonDepthStencil2DView depthStencil);

    /// <summary>
    /// Function to set the scissor rectangle.
    /// </summary>
    /// <param name="scissorRect">The scissor rectangle, or <b>null</b> to clear it.</param>
    void SetScissorRectangle(Rectangle? scissorRect);

    /// <summary>
    /// Function to set the current camera.
    /// </summary>
    /// <param name="camera">The camera to assign.</param>
    void SetCamera(Camera camera);

    /// <summary>
    /// Function to blit a texture to a render target.
    /// </summary>
    /// <param name="texture">The texture to blit.</param>
    /// <param name="output">The render target to receive the texture.</param>
    /// <param name="color">[Optional] The color to apply.</param>
    /// <param name="blendMode">[Optional] The blending mode to use.</param>
    /// <param name="sampler">[Optional] The sampler state to use.</param>
    void Blit(GorgonTexture2DView texture, GorgonRenderTarget2DView output, GorgonColor? color = null, BlendModes blendMode = BlendModes.AlphaBlend, GorgonSamplerState sampler = null);

    /// <summary>
    /// Function to rent a render target.
    /// </summary>
    /// <param name="info">The information used to create the render target.</param>
    /// <param name="name">[Optional] The name of the render target.</param>
    /// <returns>The rented render target.</returns>
    GorgonRenderTarget2DView RentRenderTarget(IGorgonTexture2DInfo info, string name = null);

    /// <summary>
    /// Function to return a rented render target.
    /// </summary>
    /// <param name="target">The render target to return.</param>
    void ReturnRenderTarget(GorgonRenderTarget2DView target);

    /// <summary>
    /// Function to create a depth/stencil.
    /// </summary>
    /// <param name="info">The information used to create the depth/stencil.</param>
    /// <returns>The new depth/stencil.</returns>
    GorgonDepthStencil2DView CreateDepthStencil(IGorgonTexture2DInfo info);

    /// <summary>
    /// Function to advance to the next frame.
    /// </summary>
    /// <returns><b>true</b> to continue, <b>false</b> if not.</returns>
    bool AdvanceFrame();
    #endregion
}
