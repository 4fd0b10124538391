// Part of the stand-in for the graphics library: the 2D renderer. Draw calls between Begin and End paint
// flat, with System.Drawing, into the bitmap of the render target bound at Begin; blend and depth states
// are kept but not emulated. MeasureSprite gives the exact bounds of a transformed sprite.
using System.Drawing;
using System.Drawing.Imaging;
using Gorgon.Graphics;
using Gorgon.Graphics.Core;
using Gorgon.Graphics.Fonts;
using DX = SharpDX;
using Vector2 = System.Numerics.Vector2;

namespace Gorgon.Renderers;

public interface IGorgon2DFluent
{
    GorgonFont DefaultFont { get; }

    IGorgon2DDrawingFluent Begin(Gorgon2DBatchState? batchState = null);
}

public interface IGorgon2DDrawingFluent
{
    IGorgon2DDrawingFluent DrawSprite(GorgonSprite sprite);
    IGorgon2DDrawingFluent DrawTextSprite(GorgonTextSprite sprite);
    IGorgon2DDrawingFluent DrawString(string text, Vector2 position, GorgonFont? font = null, GorgonColor? color = null);
    IGorgon2DDrawingFluent DrawFilledRectangle(DX.RectangleF region, GorgonColor color, GorgonTexture2DView? texture = null, DX.RectangleF? textureRegion = null, int textureArrayIndex = 0, GorgonSamplerState? textureSampler = null, float depth = 0);
    IGorgon2DDrawingFluent DrawRectangle(DX.RectangleF region, GorgonColor color, float thickness = 1);
    IGorgon2DDrawingFluent DrawLine(float x1, float y1, float x2, float y2, GorgonColor color, float thickness = 1);
    IGorgon2DDrawingFluent DrawFilledEllipse(DX.RectangleF region, GorgonColor color, float smoothness = 1);
    IGorgon2DDrawingFluent DrawEllipse(DX.RectangleF region, GorgonColor color, float smoothness = 1, float thickness = 1);

    IGorgon2DFluent End();
}

public sealed class Gorgon2D : IGorgon2DFluent, IGorgon2DDrawingFluent, IDisposable
{
    private System.Drawing.Graphics? _canvas;

    public GorgonGraphics Graphics { get; }
    public bool IsRendering { get; private set; }
    public GorgonFont DefaultFont { get; }

    // The corners of the transformed sprite: upper left, upper right, lower left, lower right.
    private static PointF[] GetCorners(GorgonSprite sprite)
    {
        DX.Size2F size = sprite.ScaledSize;
        float left = -sprite.Anchor.X * size.Width;
        float top = -sprite.Anchor.Y * size.Height;
        float right = left + size.Width;
        float bottom = top + size.Height;
        float radians = sprite.Angle * MathF.PI / 180.0f;
        float cos = MathF.Cos(radians);
        float sin = MathF.Sin(radians);

        PointF Transform(float x, float y) => new(sprite.Position.X + (x * cos) - (y * sin), sprite.Position.Y + (x * sin) + (y * cos));

        return [Transform(left, top), Transform(right, top), Transform(left, bottom), Transform(right, bottom)];
    }

    public DX.RectangleF MeasureSprite(GorgonSprite sprite)
    {
        PointF[] c = GetCorners(sprite);
        float minX = MathF.Min(MathF.Min(c[0].X, c[1].X), MathF.Min(c[2].X, c[3].X));
        float minY = MathF.Min(MathF.Min(c[0].Y, c[1].Y), MathF.Min(c[2].Y, c[3].Y));
        float maxX = MathF.Max(MathF.Max(c[0].X, c[1].X), MathF.Max(c[2].X, c[3].X));
        float maxY = MathF.Max(MathF.Max(c[0].Y, c[1].Y), MathF.Max(c[2].Y, c[3].Y));

        return new DX.RectangleF(minX, minY, maxX - minX, maxY - minY);
    }

    /// <summary>
    /// The batch state argument is ignored here, so blending, depth testing and shaders chosen for
    /// the batch have no effect on what is painted.
    /// </summary>
    public IGorgon2DDrawingFluent Begin(Gorgon2DBatchState? batchState = null)
    {
        End();

        IsRendering = true;

        if (Graphics.RenderTargets[0] is GorgonRenderTargetView target)
        {
            _canvas = System.Drawing.Graphics.FromImage(target.Bitmap);
        }

        return this;
    }

    public IGorgon2DFluent End()
    {
        if (!IsRendering)
        {
            return this;
        }

        _canvas?.Dispose();
        _canvas = null;
        IsRendering = false;
        return this;
    }

    // Draws the texture region onto the parallelogram given by its upper left, upper right and lower left corners, or fills it with the colour.
    private void Paint(PointF[] corners, GorgonColor color, GorgonTexture2DView? texture, DX.RectangleF region, GorgonSamplerState? sampler = null)
    {
        // The count goes up once for every shape, sprite or string drawn, whether or not it is
        // painted. The library batches draws that share state, so its count is usually lower.
        ++Graphics.Statistics.DrawCallCount;

        if ((_canvas is null) || (color.Alpha <= 0))
        {
            return;
        }

        if (texture is null)
        {
            using var brush = new SolidBrush(color.ToColor());
            _canvas.FillPolygon(brush, [corners[0], corners[1], corners[3], corners[2]]);
            return;
        }

        Bitmap source = texture.Texture.Bitmap;

        if (Graphics.RenderTargets[0]?.Bitmap == source)
        {
            return;
        }

        var sourceRect = new System.Drawing.RectangleF(region.X * source.Width, region.Y * source.Height, region.Width * source.Width, region.Height * source.Height);

        if (sampler == GorgonSamplerState.Wrapping)
        {
            // A wrapping sampler tiles the texture: map the region's pixels onto the corners.
            float m11 = (corners[1].X - corners[0].X) / sourceRect.Width, m12 = (corners[1].Y - corners[0].Y) / sourceRect.Width;
            float m21 = (corners[2].X - corners[0].X) / sourceRect.Height, m22 = (corners[2].Y - corners[0].Y) / sourceRect.Height;
            using var brush = new TextureBrush(source, System.Drawing.Drawing2D.WrapMode.Tile);
            brush.Transform = new System.Drawing.Drawing2D.Matrix(m11, m12, m21, m22,
                                                                  corners[0].X - (m11 * sourceRect.X) - (m21 * sourceRect.Y),
                                                                  corners[0].Y - (m12 * sourceRect.X) - (m22 * sourceRect.Y));
            _canvas.FillPolygon(brush, [corners[0], corners[1], corners[3], corners[2]]);
            return;
        }

        if ((color.Red >= 1) && (color.Green >= 1) && (color.Blue >= 1) && (color.Alpha >= 1))
        {
            _canvas.DrawImage(source, [corners[0], corners[1], corners[2]], sourceRect, GraphicsUnit.Pixel);
            return;
        }

        // The region is copied out first: a colour matrix is applied to the whole of the image it is drawn from.
        int width = System.Math.Max(1, (int)System.Math.Ceiling(sourceRect.Width)), height = System.Math.Max(1, (int)System.Math.Ceiling(sourceRect.Height));
        using var regionImage = new Bitmap(width, height, PixelFormat.Format32bppArgb);
        using (var regionCanvas = System.Drawing.Graphics.FromImage(regionImage))
        {
            regionCanvas.CompositingMode = System.Drawing.Drawing2D.CompositingMode.SourceCopy;
            regionCanvas.DrawImage(source, new System.Drawing.Rectangle(0, 0, width, height), sourceRect, GraphicsUnit.Pixel);
        }

        var matrix = new ColorMatrix { Matrix00 = color.Red, Matrix11 = color.Green, Matrix22 = color.Blue, Matrix33 = color.Alpha };
        using var attributes = new ImageAttributes();
        attributes.SetColorMatrix(matrix);
        _canvas.DrawImage(regionImage, [corners[0], corners[1], corners[2]], new System.Drawing.RectangleF(0, 0, width, height), GraphicsUnit.Pixel, attributes);
    }

    private static PointF[] GetCorners(DX.RectangleF rect) => [new(rect.Left, rect.Top), new(rect.Right, rect.Top), new(rect.Left, rect.Bottom), new(rect.Right, rect.Bottom)];

    public IGorgon2DDrawingFluent DrawSprite(GorgonSprite sprite)
    {
        Paint(GetCorners(sprite), sprite.Color, sprite.Texture, sprite.TextureRegion, sprite.TextureSampler);
        return this;
    }

    /// <summary>
    /// The texture array index and depth are ignored in this stub, so only the first layer's pixels
    /// are drawn and later draws always cover earlier ones.
    /// </summary>
    public IGorgon2DDrawingFluent DrawFilledRectangle(DX.RectangleF region, GorgonColor color, GorgonTexture2DView? texture = null, DX.RectangleF? textureRegion = null, int textureArrayIndex = 0, GorgonSamplerState? textureSampler = null, float depth = 0)
    {
        Paint(GetCorners(region), color, texture, textureRegion ?? new DX.RectangleF(0, 0, 1, 1), textureSampler);
        return this;
    }

    private IGorgon2DDrawingFluent Stroke(GorgonColor color, float thickness, Action<Pen> draw)
    {
        ++Graphics.Statistics.DrawCallCount;

        if (_canvas is not null)
        {
            using var pen = new Pen(color.ToColor(), thickness);
            draw(pen);
        }

        return this;
    }

    public IGorgon2DDrawingFluent DrawRectangle(DX.RectangleF region, GorgonColor color, float thickness = 1) => Stroke(color, thickness, pen => _canvas!.DrawRectangle(pen, region.X, region.Y, region.Width, region.Height));

    public IGorgon2DDrawingFluent DrawLine(float x1, float y1, float x2, float y2, GorgonColor color, float thickness = 1) => Stroke(color, thickness, pen => _canvas!.DrawLine(pen, x1, y1, x2, y2));

    public IGorgon2DDrawingFluent DrawEllipse(DX.RectangleF region, GorgonColor color, float smoothness = 1, float thickness = 1) => Stroke(color, thickness, pen => _canvas!.DrawEllipse(pen, region.X, region.Y, region.Width, region.Height));

    /// <summary>
    /// The smoothness argument is ignored in this stub, and GDI+ draws a true ellipse. The library
    /// uses smoothness to choose how many segments approximate the ellipse.
    /// </summary>
    public IGorgon2DDrawingFluent DrawFilledEllipse(DX.RectangleF region, GorgonColor color, float smoothness = 1)
    {
        ++Graphics.Statistics.DrawCallCount;

        if (_canvas is not null)
        {
            using var brush = new SolidBrush(color.ToColor());
            _canvas.FillEllipse(brush, region.X, region.Y, region.Width, region.Height);
        }

        return this;
    }

    private void PaintText(string text, GorgonFont font, GorgonColor color, Vector2 position, Vector2 anchor, float angle)
    {
        ++Graphics.Statistics.DrawCallCount;

        if ((_canvas is null) || (string.IsNullOrEmpty(text)))
        {
            return;
        }

        SizeF size = _canvas.MeasureString(text, font.Font);
        System.Drawing.Drawing2D.GraphicsState state = _canvas.Save();
        _canvas.TranslateTransform(position.X, position.Y);
        _canvas.RotateTransform(angle);
        using var brush = new SolidBrush(color.ToColor());
        _canvas.DrawString(text, font.Font, brush, -anchor.X * size.Width, -anchor.Y * size.Height);
        _canvas.Restore(state);
    }

    public IGorgon2DDrawingFluent DrawString(string text, Vector2 position, GorgonFont? font = null, GorgonColor? color = null)
    {
        PaintText(text, font ?? DefaultFont, color ?? GorgonColor.White, position, Vector2.Zero, 0);
        return this;
    }

    /// <summary>
    /// Only the text, font, colour, position, anchor and angle are used. The library also applies
    /// the text sprite's scale.
    /// </summary>
    public IGorgon2DDrawingFluent DrawTextSprite(GorgonTextSprite sprite)
    {
        PaintText(sprite.Text, sprite.Font, sprite.Color, sprite.Position, sprite.Anchor, sprite.Angle);
        return this;
    }

    // Copies a texture over the whole of an output, then binds the previous target again.
    internal void Blit(GorgonTexture2DView texture, GorgonRenderTargetView output)
    {
        GorgonRenderTargetView? previous = Graphics.RenderTargets[0];
        GorgonDepthStencil2DView? depth = Graphics.DepthStencilView;
        Graphics.SetRenderTarget(output, depth);
        Begin();
        DrawFilledRectangle(new DX.RectangleF(0, 0, output.Width, output.Height), GorgonColor.White, texture);
        End();
        Graphics.SetRenderTarget(previous, depth);
    }

    public void Dispose() => End();

    public Gorgon2D(GorgonGraphics graphics)
    {
        Graphics = graphics;
        DefaultFont = new GorgonFont(new GorgonFontInfo(FontFamily.GenericSansSerif.Name, 9, FontHeightMode.Points));
    }
}
