// Part of the stand-in for the graphics library: the built-in post-process effects. They keep their
// settings and copy their input to their output; the displacement batch shows the background unchanged.
using Gorgon.Graphics;
using Gorgon.Graphics.Core;

namespace Gorgon.Renderers;

public interface IGorgon2DCompositorEffect
{
    void Render(GorgonTexture2DView texture, GorgonRenderTargetView output);
}

public class Gorgon2DBloomEffect(Gorgon2D renderer) : Gorgon2DEffect(renderer, "Bloom", "Bloom effect", 1), IGorgon2DCompositorEffect
{
    public float BloomIntensity { get; set; } = 1;
    public float BlurAmount { get; set; } = 6;
    public float ColorIntensity { get; set; } = 1;
    public float DirtIntensity { get; set; } = 1;
    public float Threshold { get; set; } = 1;
    public GorgonColor Color { get; set; } = GorgonColor.White;
    public GorgonTexture2DView? DirtTexture { get; set; }

    public void Render(GorgonTexture2DView texture, GorgonRenderTargetView output) => Renderer.Blit(texture, output);
}

public class Gorgon2DChromaticAberrationEffect(Gorgon2D renderer) : Gorgon2DEffect(renderer, "Chromatic Aberration", "Chromatic aberration effect", 1), IGorgon2DCompositorEffect
{
    public float Intensity { get; set; } = 1;

    public void Render(GorgonTexture2DView texture, GorgonRenderTargetView output) => Renderer.Blit(texture, output);
}

public class Gorgon2DDisplacementEffect(Gorgon2D renderer) : Gorgon2DEffect(renderer, "Displacement", "Displacement effect", 1)
{
    private (GorgonTexture2DView Background, GorgonRenderTarget2DView Output, GorgonRenderTarget2DView Scratch, GorgonRenderTargetView? Previous)? _batch;

    public float Strength { get; set; } = 1;
    public bool ChromaticAberration { get; set; }
    public Vector2 ChromaticAberrationScale { get; set; } = Vector2.One;

    // The sprites drawn in the batch are the displacement map: they go to a scratch target that is never shown.
    public bool BeginDisplacementBatch(GorgonTexture2DView? background, GorgonRenderTarget2DView? output, GorgonDepthStencilState? depthStencilState = null)
    {
        EndDisplacementBatch();

        if ((background is null) || (output is null))
        {
            return false;
        }

        GorgonRenderTarget2DView scratch = Graphics.TemporaryTargets.Rent(output, "Displacement map");
        _batch = (background, output, scratch, Graphics.RenderTargets[0]);
        Graphics.SetRenderTarget(scratch, Graphics.DepthStencilView);
        Renderer.Begin();
        return true;
    }

    public void EndDisplacementBatch()
    {
        if (_batch is not { } batch)
        {
            return;
        }

        _batch = null;
        Renderer.End();
        Graphics.SetRenderTarget(batch.Previous, Graphics.DepthStencilView);
        Graphics.TemporaryTargets.Return(batch.Scratch);
        Renderer.Blit(batch.Background, batch.Output);
    }
}
