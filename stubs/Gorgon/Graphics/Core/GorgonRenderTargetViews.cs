// Part of the stand-in for the graphics library: render target and depth/stencil views. A render target
// draws into the bitmap of its texture; depth and stencil are not emulated, the view only keeps its size.
using System.Drawing;
using System.Drawing.Imaging;
using Rectangle = SharpDX.Rectangle;
using RectangleF = SharpDX.RectangleF;

namespace Gorgon.Graphics.Core;

public abstract class GorgonRenderTargetView
{
    public abstract int Width { get; }
    public abstract int Height { get; }
    internal abstract Bitmap Bitmap { get; }
}

public sealed class GorgonRenderTarget2DView : GorgonRenderTargetView, IGorgonTexture2DInfo, IDisposable
{
    public GorgonTexture2D Texture { get; }
    public string Name => Texture.Name;
    public override int Width => Texture.Width;
    public override int Height => Texture.Height;
    public BufferFormat Format => Texture.Format;
    public TextureBinding Binding { get; }
    public ResourceUsage Usage { get; }
    internal override Bitmap Bitmap => Texture.Bitmap;

    public static GorgonRenderTarget2DView CreateRenderTarget(GorgonGraphics graphics, IGorgonTexture2DInfo info) => new(graphics, info);

    public void Clear(GorgonColor color)
    {
        using var g = System.Drawing.Graphics.FromImage(Bitmap);
        g.Clear(color.ToColor());
    }

    public GorgonTexture2DView GetShaderResourceView() => Texture.GetShaderResourceView();

    public RectangleF ToTexel(Rectangle pixels) => GetShaderResourceView().ToTexel(pixels);

    public void Dispose() => Texture.Dispose();

    internal GorgonRenderTarget2DView(GorgonGraphics graphics, IGorgonTexture2DInfo info)
    {
        Texture = new GorgonTexture2D(graphics, info.Name, new Bitmap(System.Math.Max(1, info.Width), System.Math.Max(1, info.Height), PixelFormat.Format32bppArgb))
        {
            Format = info.Format
        };
        Binding = info.Binding | TextureBinding.RenderTarget;
        Usage = info.Usage;
    }
}

public sealed class GorgonDepthStencil2DView : IDisposable
{
    public int Width { get; }
    public int Height { get; }

    public static GorgonDepthStencil2DView CreateDepthStencil(GorgonGraphics graphics, IGorgonTexture2DInfo info) => new(info);

    // Depth and stencil values are not kept: no depth test is emulated.
    public void ClearDepth(float depth = 1.0f)
    {
    }

    public void ClearStencil(byte stencil = 0)
    {
    }

    public void Dispose()
    {
    }

    private GorgonDepthStencil2DView(IGorgonTexture2DInfo info)
    {
        Width = info.Width;
        Height = info.Height;
    }
}
