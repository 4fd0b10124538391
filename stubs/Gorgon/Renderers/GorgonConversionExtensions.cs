// Part of the stand-in for the graphics library: its vector, size and rectangle conversion extensions.
using Rectangle = SharpDX.Rectangle;
using RectangleF = SharpDX.RectangleF;
using Size2 = SharpDX.Size2;
using Size2F = SharpDX.Size2F;

namespace Gorgon.Renderers;

public static class GorgonConversionExtensions
{
    public static Vector2 ToVector2(this Vector3 value) => new(value.X, value.Y);

    public static Vector2 ToVector2(this Vector4 value) => new(value.X, value.Y);

    public static Vector3 ToVector3(this Vector4 value) => new(value.X, value.Y, value.Z);

    public static Vector3 ToVector3(this Vector2 value, float z = 0) => new(value, z);

    public static Vector2 ToVector2(this Size2 value) => new(value.Width, value.Height);

    public static Size2F ToSize2F(this Size2 value) => new(value.Width, value.Height);

    public static Size2 ToSize2(this Size2F value) => new((int)value.Width, (int)value.Height);

    public static RectangleF ToRectangleF(this Rectangle value) => new(value.X, value.Y, value.Width, value.Height);

    public static Rectangle ToRectangle(this RectangleF value) => new((int)value.X, (int)value.Y, (int)value.Width, (int)value.Height);

    /// <summary>Drops the fractions of the width and height.</summary>
    public static Size2F Truncate(this Size2F value) => new(MathF.Truncate(value.Width), MathF.Truncate(value.Height));
}
