/*
 * Draws a GUI canvas into a given target by handing the shared 2D renderer to each code block on
 * the canvas entity, in list order.
 */
using SpacePewPew.Components;
using static SpacePewPew.PewPew;

namespace SpacePewPew.Renderers;

class GuiRenderer
{
    private readonly Gorgon2D _renderer;
    private readonly GorgonGraphics _graphics;

    public void Render(GuiCanvasComponent canvas,
        GorgonTexture2DView? currentRendering,
        GorgonRenderTarget2DView target)
    {
        // Clearing and binding come before the design time and visibility checks, so a skipped
        // canvas still leaves a bound, empty target.
        target.Clear(GorgonColor.BlackTransparent);
        _graphics.SetRenderTarget(target);

        Entities.Entity entity = canvas.Entity;

        if ((DesignTime)
            || (!entity.IsVisible))
        {
            return;
        }

        int codeBlockCount = entity.Code.Count;

        // Run the code blocks in this entity that are for rendering.
        for (int j = 0; j < codeBlockCount; ++j)
        {
            entity.Code[j].OnGuiRender(canvas, currentRendering, target, _renderer);
        }
    }

    public GuiRenderer(Gorgon2D renderer)
    {
        _renderer = renderer;
        _graphics = _renderer.Graphics;
    }
}
