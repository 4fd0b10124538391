// Part of the stand-in for the graphics library: a 2D texture, kept as a System.Drawing bitmap, and its shader view.
using System.Drawing;
using System.Threading;
using Rectangle = SharpDX.Rectangle;
using RectangleF = SharpDX.RectangleF;

namespace Gorgon.Graphics.Core;

public partial class GorgonTexture2D : IDisposable
{
    private static int _lastId;
    private GorgonTexture2DView? _view;

    public string Name { get; internal set; }
    public int TextureID { get; } = Interlocked.Increment(ref _lastId);
    public int Width { get; }
    public int Height { get; }
    /// <summary>
    /// Format is only a label here: the pixels are always held as a 32-bit ARGB bitmap. Gorgon
    /// stores the data in the format it is given.
    /// </summary>
    public BufferFormat Format { get; internal set; } = BufferFormat.R8G8B8A8_UNorm;
    /// <summary>
    /// Four bytes per pixel are counted whatever the Format. Gorgon sizes the texture by its
    /// format, so other formats give other sizes there.
    /// </summary>
    public long SizeInBytes => (long)Width * Height * 4;
    public GorgonGraphics Graphics { get; }
    internal Bitmap Bitmap { get; }

    public GorgonTexture2DView GetShaderResourceView() => _view ??= new GorgonTexture2DView(this);

    public void Dispose()
    {
        Graphics.RemoveResource(this);
        Bitmap.Dispose();
    }

    internal GorgonTexture2D(GorgonGraphics graphics, string name, Bitmap bitmap)
    {
        Graphics = graphics;
        Name = name;
        Bitmap = bitmap;
        Width = bitmap.Width;
        Height = bitmap.Height;
        graphics.AddResource(this);
    }
}

public sealed class GorgonTexture2DView
{
    public GorgonTexture2D Texture { get; }
    public GorgonTexture2D Resource => Texture;
    public int Width => Texture.Width;
    public int Height => Texture.Height;

    public RectangleF ToTexel(Rectangle pixels) => new(pixels.X / (float)Width, pixels.Y / (float)Height, pixels.Width / (float)Width, pixels.Height / (float)Height);

    internal GorgonTexture2DView(GorgonTexture2D texture) => Texture = texture;
}

public class GorgonTexture2DLoadOptions
{
    public string? Name { get; set; }
    public TextureBinding Binding { get; set; } = TextureBinding.ShaderResource;
    public ResourceUsage Usage { get; set; } = ResourceUsage.Default;
}

[Flags]
public enum TextureBinding
{
    ShaderResource = 1,
    RenderTarget = 2,
    DepthStencil = 4
}

public enum ResourceUsage
{
    Default,
    Immutable,
    Dynamic
}

public interface IGorgonTexture2DInfo
{
    string Name { get; }
    int Width { get; }
    int Height { get; }
    BufferFormat Format { get; }
    TextureBinding Binding { get; }
    ResourceUsage Usage { get; }
}

public record GorgonTexture2DInfo : IGorgonTexture2DInfo
{
    public string Name { get; init; } = string.Empty;
    public int Width { get; init; }
    public int Height { get; init; }
    public BufferFormat Format { get; init; }
    public TextureBinding Binding { get; init; } = TextureBinding.ShaderResource;
    public ResourceUsage Usage { get; init; } = ResourceUsage.Default;

    public GorgonTexture2DInfo(int width, int height, BufferFormat format)
    {
        Width = width;
        Height = height;
        Format = format;
    }

    public GorgonTexture2DInfo(IGorgonTexture2DInfo copyFrom)
        : this(copyFrom.Width, copyFrom.Height, copyFrom.Format)
    {
        Name = copyFrom.Name;
        Binding = copyFrom.Binding;
        Usage = copyFrom.Usage;
    }
}
