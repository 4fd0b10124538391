// Part of the stand-in for the graphics library: fonts. A font is a System.Drawing font made from its
// info (an unknown family falls back to the system's default); no glyph textures are built.
using System.Drawing;
using SharpDX;
using Gorgon.Graphics.Core;

namespace Gorgon.Graphics.Fonts;

public enum FontHeightMode
{
    Points
}

public enum FontStyle
{
    Normal,
    Bold,
    Italics,
    BoldItalics
}

public class GorgonFontInfo(string fontFamilyName, float size, FontHeightMode fontHeightMode)
{
    public string FontFamilyName { get; } = fontFamilyName;
    public float Size { get; } = size;
    public FontHeightMode FontHeightMode { get; } = fontHeightMode;
    public FontStyle FontStyle { get; set; }
    /// <summary>
    /// The outline colours and size, and the texture size, are kept but never used in drawing.
    /// Gorgon renders outlines into the glyph textures it builds.
    /// </summary>
    public GorgonColor OutlineColor1 { get; set; } = GorgonColor.Black;
    public GorgonColor OutlineColor2 { get; set; } = GorgonColor.Black;
    public int OutlineSize { get; set; }
    public int TextureWidth { get; set; } = 256;
    public int TextureHeight { get; set; } = 256;
}

public sealed class GorgonFont(GorgonFontInfo info) : IDisposable
{
    private Font? _font;

    public GorgonFontInfo Info { get; } = info;

    internal Font Font => _font ??= new Font(Info.FontFamilyName,
                                             Info.Size,
                                             Info.FontStyle switch
                                             {
                                                 FontStyle.Bold => System.Drawing.FontStyle.Bold,
                                                 FontStyle.Italics => System.Drawing.FontStyle.Italic,
                                                 FontStyle.BoldItalics => System.Drawing.FontStyle.Bold | System.Drawing.FontStyle.Italic,
                                                 _ => System.Drawing.FontStyle.Regular
                                             },
                                             Info.FontHeightMode == FontHeightMode.Points ? GraphicsUnit.Point : GraphicsUnit.Pixel);

    public void Dispose() => _font?.Dispose();
}

public sealed class GorgonFontFactory : IDisposable
{
    private readonly List<GorgonFont> _fonts = [];

    /// <summary>
    /// Every call makes a new font, even for the same info. Gorgon's factory returns a font it has
    /// already built for that info.
    /// </summary>
    public GorgonFont GetFont(GorgonFontInfo info)
    {
        var font = new GorgonFont(info);
        _fonts.Add(font);
        return font;
    }

    public void Dispose()
    {
        foreach (GorgonFont font in _fonts)
        {
            font.Dispose();
        }

        _fonts.Clear();
    }

    public GorgonFontFactory(GorgonGraphics graphics)
    {
    }
}

public static class GorgonTextFormat
{
    private static readonly System.Drawing.Graphics _measure = System.Drawing.Graphics.FromImage(new Bitmap(1, 1));

    public static Size2F MeasureText(string text, GorgonFont font)
    {
        lock (_measure)
        {
            SizeF size = _measure.MeasureString(text, font.Font);
            return new Size2F(size.Width, size.Height);
        }
    }
}
