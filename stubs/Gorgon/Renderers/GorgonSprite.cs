// Part of the stand-in for the graphics library: the sprite and text sprite, plain holders of the values
// the 2D renderer draws with.
using Gorgon.Graphics;
using Gorgon.Graphics.Core;
using Gorgon.Graphics.Fonts;
using SharpDX;
using Vector2 = System.Numerics.Vector2;
using Vector3 = System.Numerics.Vector3;

namespace Gorgon.Renderers;

public sealed class GorgonRectangleOffsets
{
    public Vector3 UpperLeft { get; set; }
    public Vector3 UpperRight { get; set; }
    public Vector3 LowerLeft { get; set; }
    public Vector3 LowerRight { get; set; }
}

public class GorgonSprite
{
    public Vector2 Position { get; set; }
    public Vector2 Anchor { get; set; }
    public Size2F Size { get; set; }
    public Vector2 Scale { get; set; } = Vector2.One;
    public float Angle { get; set; }
    public float Depth { get; set; }
    public GorgonColor Color { get; set; } = GorgonColor.White;
    public GorgonTexture2DView? Texture { get; set; }
    public RectangleF TextureRegion { get; set; } = new(0, 0, 1, 1);
    public int TextureArrayIndex { get; set; }
    public GorgonSamplerState? TextureSampler { get; set; }
    public GorgonRectangleOffsets CornerOffsets { get; } = new();
    public Size2F ScaledSize => new(Size.Width * Scale.X, Size.Height * Scale.Y);

    public GorgonSprite()
    {
    }

    public GorgonSprite(GorgonSprite copy)
    {
        Position = copy.Position;
        Anchor = copy.Anchor;
        Size = copy.Size;
        Scale = copy.Scale;
        Angle = copy.Angle;
        Depth = copy.Depth;
        Color = copy.Color;
        Texture = copy.Texture;
        TextureRegion = copy.TextureRegion;
        TextureArrayIndex = copy.TextureArrayIndex;
        TextureSampler = copy.TextureSampler;
        CornerOffsets.UpperLeft = copy.CornerOffsets.UpperLeft;
        CornerOffsets.UpperRight = copy.CornerOffsets.UpperRight;
        CornerOffsets.LowerLeft = copy.CornerOffsets.LowerLeft;
        CornerOffsets.LowerRight = copy.CornerOffsets.LowerRight;
    }
}

/// <summary>
/// This stub defines only OutlinedGlyphs, so it is also a text sprite's default DrawMode; the
/// library's enum has further modes.
/// </summary>
public enum TextDrawMode
{
    OutlinedGlyphs
}

public class GorgonTextSprite(GorgonFont font)
{
    public GorgonFont Font { get; set; } = font;
    public string Text { get; set; } = string.Empty;
    public Vector2 Position { get; set; }
    public Vector2 Anchor { get; set; }
    public float Angle { get; set; }
    public GorgonColor Color { get; set; } = GorgonColor.White;
    public UI.Alignment Alignment { get; set; }
    public TextDrawMode DrawMode { get; set; }
}
