using System.Collections.Generic;
using Gorgon.Graphics;
using Gorgon.Graphics.Core;
using Gorgon.Renderers;
using SpacePewPew.Components;
using SpacePewPew.Effects;

namespace SpacePewPew.Renderers;

/// <summary>
/// An object that can render a list of <see cref="SpriteComponent"/> into a render target.
/// </summary>
/// <param name="renderer">The sprite renderer to use.</param>
/// <param name="lightingEffect">The lighting effect to apply.</param>
internal class SpriteRenderer(Gorgon2D renderer, Gorgon2DLightingEffect lightingEffect)
{
    private readonly Gorgon2D _renderer = renderer;
    private readonly GorgonGraphics _graphics = renderer.Graphics;
    /// <summary>
    /// Depth test less-equal, with colour writes masked to alpha only. The depth pass therefore
    /// leaves the diffuse target's RGB untouched.
    /// </summary>
    private readonly Gorgon2DBatchState _depthOnly = new Gorgon2DBatchStateBuilder().DepthStencilState(GorgonDepthStencilState.DepthLessEqualEnabled)
                                                                                    .BlendState(new GorgonBlendStateBuilder().ResetTo(GorgonBlendState.Default)
                                                                                                                             .WriteMask(WriteMask.Alpha)
                                                                                                                             .Build())
                                                                                    .Build();
    private readonly Gorgon2DLightingEffect _lighting = lightingEffect;

    /// <summary>
    /// Function to render sprites into a depth stencil buffer.
    /// </summary>
    /// <param name="gBuffer">The geometry buffer to render into.</param>
    /// <param name="depthSprites">The renderables to render.</param>
    /// <param name="depthStencil">The depth stencil buffer to render into.</param>
    public void RenderDepthOnly(Gorgon2DGBuffer? gBuffer, IReadOnlyList<SpriteComponent> depthSprites, GorgonDepthStencil2DView depthStencil)
    {
        if (depthSprites.Count == 0)
        {
            return;
        }

        // gBuffer must be non-null here; the null-forgiving operator only silences the compiler
        // warning.
        _graphics.SetRenderTarget(gBuffer!.DiffuseTarget, depthStencil);

        // Track the last rendered object so we can detect when the effect should end its pass and light.
        SpriteComponent? lastSprite = null;
        IPewPewBatchEffect? shader = null;

        for (int i = 0; i < depthSprites.Count; ++i)
        {
            // Cycle through each object.
            SpriteComponent sprite = depthSprites[i];

            // We have changed to a new shader, or (in the case of pixel shaders) we changed the buffer data.
            if ((lastSprite is null) || (shader != sprite.Shader) || (!sprite.ShaderSettingsEquals(lastSprite)))
            {
                // The open shader and renderer batch are closed before the next Begin.
                shader?.End();
                
                if (_renderer.IsRendering)
                {
                    _renderer.End();
                }

                shader = sprite.Shader as IPewPewBatchEffect;

                if (shader is null)
                {
                    // A sprite shader is required for rendering, so fallback to the default 2D renderer pipeline.
                    _renderer.Begin(_depthOnly);
                }
                else
                {
                    // The depth pass has no scene texture or target, so the shader is updated with
                    // nulls.
                    sprite.UpdateShader(null, null);
                    shader.Begin(gBuffer, _depthOnly);
                }

                lastSprite = sprite;
            }

            // White keeps the tint from affecting the pass. Render sets Sprite.Color again from
            // Tint before every draw.
            sprite.Sprite.Color = GorgonColor.White;
            _renderer.DrawSprite(sprite.Sprite);
        }

        shader?.End();

        // Count is above zero, so the first iteration always called Begin and this End is
        // balanced.
        _renderer.End();
    }

    /// <summary>
    /// Function to render a list of sprites into the target.
    /// </summary>
    /// <param name="sprites">The sprites to render.</param>
    /// <param name="cameraData">The camera data holding the camera, the geometry buffer and the depth stencil buffer.</param>
    /// <param name="renderTexture">The render target in a renderable format.</param>
    /// <param name="queue">The queue data, holding the render target.</param>
    public void Render(IReadOnlyList<SpriteComponent> sprites,
                       CameraTarget cameraData,
                       GorgonTexture2DView renderTexture,
                       RenderQueueTarget queue
                       )
    {
        // Returning before SetRenderTarget and Begin leaves nothing to End.
        if (sprites.Count == 0)
        {
            return;
        }

        _graphics.SetRenderTarget(queue.Target, cameraData.DepthBuffer);

        // Track the last rendered object so we can detect when the effect should end its pass and light.
        SpriteComponent? lastSprite = null;
        IPewPewBatchEffect? shader = null;

        for (int i = 0; i < sprites.Count; ++i)
        {
            // Cycle through each object.
            SpriteComponent sprite = sprites[i];

            BlendModes blendMode = sprite.BlendingMode;

            // The false argument means depth read only: sprites test against depth but never write
            // it.
            Gorgon2DBatchState blendState = blendMode.Get2DBatchState(false);

            // We have changed to a new shader, or (in the case of pixel shaders) we changed the buffer data.
            if ((lastSprite is null) || (shader != sprite.Shader) || (blendMode != lastSprite.BlendingMode) || (!sprite.ShaderSettingsEquals(lastSprite)))
            {
                shader?.End();

                if ((shader is not null) && (cameraData.GBuffer is not null))
                {
                    // Each lit shader batch is lit as soon as it closes, before the next batch
                    // draws over the target.
                    _lighting.Render(cameraData.GBuffer, queue.Target, null);
                }
                
                if (_renderer.IsRendering)
                {
                    _renderer.End();
                }

                shader = sprite.Shader as IPewPewBatchEffect;

                if (shader is null)
                {
                    // A sprite shader is required for rendering, so fallback to the default 2D renderer pipeline.
                    _renderer.Begin(blendState);
                }
                else
                {
                    sprite.UpdateShader(renderTexture, queue.Target);
                    shader.Begin(cameraData.GBuffer, blendState);
                }

                lastSprite = sprite;
            }

            // Set the blending mode to premultiplied alpha for additive, or alpha.
            if (sprite.BlendingMode == BlendModes.AlphaBlend)
            {
                // Premultiplies colour by alpha to match the premultiplied state for AlphaBlend.
                // For example, a tint of (1, 0.5, 0, 0.5) becomes (0.5, 0.25, 0, 0.5).
                sprite.Sprite.Color = new GorgonColor(sprite.Tint.Red * sprite.Tint.Alpha,
                                                      sprite.Tint.Green * sprite.Tint.Alpha,
                                                      sprite.Tint.Blue * sprite.Tint.Alpha,
                                                      sprite.Tint.Alpha
                                                      );
            }
            else
            {
                sprite.Sprite.Color = sprite.Tint;
            }

            _renderer.DrawSprite(sprite.Sprite);

            // Entity code hooks run inside the open batch, right after this sprite, and use the
            // same renderer.
            for (int c = 0; c < sprite.Entity.Code.Count; ++c)
            {
                sprite.Entity.Code[c].SpriteRender(cameraData.Camera, queue.Queue.Name, queue.Target, cameraData.DepthBuffer, _renderer);
            }
        }

        shader?.End();

        _renderer.End();

        // Complete the lighting operation.
        if ((shader is not null) && (cameraData.GBuffer is not null))
        {
            _lighting.Render(cameraData.GBuffer, queue.Target, null);
        }
    }
}
