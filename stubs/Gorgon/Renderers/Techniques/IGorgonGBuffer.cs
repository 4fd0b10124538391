// Part of the stand-in for the graphics library: the G-buffer's interface.
using Gorgon.Graphics.Core;

namespace Gorgon.Renderers.Techniques;

public interface IGorgonGBuffer
{
    GorgonRenderTarget2DView DiffuseTarget { get; }
    GorgonRenderTarget2DView NormalTarget { get; }
    GorgonRenderTarget2DView SpecularTarget { get; }
    GorgonRenderTarget2DView PositionTarget { get; }

    void ClearGBuffer();
    void Resize(int width, int height);
}
