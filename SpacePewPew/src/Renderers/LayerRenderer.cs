using SpacePewPew.Components;

namespace SpacePewPew.Renderers;

/// <summary>
/// A object that can be used to draw a map layer.
/// </summary>
class LayerRenderer
{
    private readonly Gorgon2D _renderer;
    private readonly GorgonGraphics _graphics;
    /// <summary>
    /// A single sprite is reused for every layer to avoid allocating per draw; each field is reset
    /// before drawing.
    /// </summary>
    private readonly GorgonSprite _sprite;

    /// <summary>
    /// Function to write just depth information to the specified target.
    /// </summary>
    /// <param name="layers">The layers to render.</param>
    /// <param name="depthStencil">The depth buffer to render to.</param>
    public void RenderDepthOnly(List<MapSubLayerComponent> layers, GorgonDepthStencil2DView depthStencil)
    {
        if (layers.Count == 0)
        {
            return;
        }

        // Sprites are sized from the depth buffer here, while Render sizes them from the target.
        var size = new SharpDX.Size2F(depthStencil.Width, depthStencil.Height);

        _graphics.SetDepthStencil(depthStencil);
        // Layers are drawn with depth writes enabled so later passes can test against them.
        _renderer.Begin(Gorgon2DBatchState.DepthEnabled);
        _sprite.Position = Vector2.Zero;

        for (int i = 0; i < layers.Count; ++i)
        {
            MapSubLayerComponent component = layers[i];

            if (!component.Entity.IsVisible)
            {
                continue;
            }

            TransformComponent trans = component.Entity.Transform;

            _sprite.Angle = trans.Angle;
            _sprite.Anchor = trans.Anchor;
            _sprite.Scale = trans.Scale;
            _sprite.Depth = trans.Position.Z;
            _sprite.Texture = component.Texture;
            _sprite.TextureArrayIndex = component.TextureArrayIndex;
            _sprite.TextureSampler = GorgonSamplerState.Wrapping;
            _sprite.Color = GorgonColor.White;
            // The sprite is a square whose side is the larger target dimension. A 1280x720 target
            // gives a 1280x1280 sprite, which covers the target at any rotation around the origin.
            _sprite.Size = new SharpDX.Size2F(size.Width > size.Height ? size.Width : size.Height, size.Width > size.Height ? size.Width : size.Height);
            // The offset scrolls the texture region; with the wrapping sampler the texture
            // repeats, so offsets past the texture edge tile.
            _sprite.TextureRegion = new SharpDX.RectangleF(component.TextureRegion.X + component.Offset.X,
                                                            component.TextureRegion.Y + component.Offset.Y,
                                                            component.TextureRegion.Width,
                                                            component.TextureRegion.Height);
            _renderer.DrawSprite(_sprite);
        }

        _renderer.End();
    }

    /// <summary>
    /// Function to render a collection of map layers.
    /// </summary>
    /// <param name="layers">The layer to render.</param>
    /// <param name="target">The target to receive the rendered output.</param>
    /// <param name="depthStencil">The depth buffer to use with the sprites that write to depth.</param>
    public void Render(List<MapSubLayerComponent> layers, GorgonRenderTarget2DView target, GorgonDepthStencil2DView depthStencil)
    {
        if (layers.Count == 0)
        {
            return;
        }

        _sprite.Position = Vector2.Zero;
        _graphics.SetRenderTarget(target, depthStencil);

        var batchBlendMode = BlendModes.ModulatedAlphaBlend;
        var size = new SharpDX.Size2F(target.Width, target.Height);

        for (int i = 0; i < layers.Count; ++i)
        {
            var component = layers[i];

            if (!component.Entity.IsVisible)
            {
                continue;
            }

            // A clear color fills the whole target with a solid quad drawn with the depth buffer
            // off, so it does not write depth.
            if (layers[i].ClearColor is GorgonColor clearColor)
            {
                // End is called here even if no batch is active, so the depth stencil can be
                // changed safely.
                _renderer.End();
                _graphics.SetDepthStencil(null);
                _renderer.Begin();

                _sprite.Angle = 0;
                _sprite.Anchor = new Vector2(0, 0);
                _sprite.Scale = Vector2.One;
                _sprite.Depth = 0;
                _sprite.Size = size;
                _sprite.Texture = null;
                _sprite.TextureArrayIndex = 0;
                _sprite.TextureRegion = SharpDX.RectangleF.Empty;
                _sprite.TextureSampler = null;
                _sprite.Color = clearColor;
                _renderer.DrawSprite(_sprite);
                _renderer.End();
            }

            // A layer with only a clear color and no texture stops after the fill.
            if (component?.Texture is null)
            {
                continue;
            }

            // The depth buffer stays bound only for layers that write depth; each switch ends the
            // current batch, because state cannot change mid-batch.
            if ((_graphics.DepthStencilView is not null)
                && (component.WriteDepth == null))
            {
                _renderer.End();
                _graphics.SetDepthStencil(null);
            }
            else if ((_graphics.DepthStencilView is null)
                && (component.WriteDepth != null))
            {
                _renderer.End();
                _graphics.SetDepthStencil(depthStencil);
            }

            TransformComponent trans = component.Entity.Transform;

            _sprite.Angle = trans.Angle;
            _sprite.Anchor = trans.Anchor;
            _sprite.Scale = trans.Scale;
            _sprite.Depth = trans.Position.Z;
            _sprite.Texture = component.Texture;
            _sprite.TextureArrayIndex = component.TextureArrayIndex;
            _sprite.TextureSampler = GorgonSamplerState.Wrapping;
            _sprite.TextureRegion = new SharpDX.RectangleF(component.TextureRegion.X + component.Offset.X,
                                                            component.TextureRegion.Y + component.Offset.Y,
                                                            component.TextureRegion.Width,
                                                            component.TextureRegion.Height);
            _sprite.Size = new SharpDX.Size2F(size.Width > size.Height ? size.Width : size.Height, size.Width > size.Height ? size.Width : size.Height);
            if (component.BlendingMode == BlendModes.AlphaBlend)
            {
                // Scale color by the alpha for a proper alpha blend.
                _sprite.Color = new GorgonColor(component.Tint * component.Tint.Alpha, component.Tint.Alpha);
            }
            else
            {
                _sprite.Color = component.Tint;
            }

            // Changing blend mode requires a new batch, and a clear colour fill or a depth switch
            // ended the batch; either way it restarts with this layer's blend and depth state.
            // Depth-writing layers get the batch state overload that passes false.
            if ((batchBlendMode != component.BlendingMode) || (!_renderer.IsRendering))
            {
                _renderer.End();

                _renderer.Begin((component.WriteDepth is null) ? (BlendModesExtensions.Get2DBatchState(component.BlendingMode))
                    : BlendModesExtensions.Get2DBatchState(component.BlendingMode, false));
                batchBlendMode = component.BlendingMode;
            }

            _renderer.DrawSprite(_sprite);
        }

        _renderer.End();
    }

    public LayerRenderer(Gorgon2D renderer)
    {
        _renderer = renderer;
        _graphics = renderer.Graphics;
        _sprite = new();
    }
}
