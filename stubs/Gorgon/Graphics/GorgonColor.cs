// Part of the stand-in for the graphics library: its RGBA colour value type.
namespace Gorgon.Graphics;

public readonly struct GorgonColor(float red, float green, float blue, float alpha) : IEquatable<GorgonColor>
{
    public static readonly GorgonColor Black = new(0, 0, 0);
    public static readonly GorgonColor BlackTransparent = new(0, 0, 0, 0);
    public static readonly GorgonColor White = new(1, 1, 1);
    public static readonly GorgonColor BluePure = new(0, 0, 1);
    public static readonly GorgonColor DarkGreen = new(0, 100 / 255f, 0);
    public static readonly GorgonColor Gray70 = new(0.7f, 0.7f, 0.7f);
    public static readonly GorgonColor GreenPure = new(0, 1, 0);
    public static readonly GorgonColor LightGreen = new(144 / 255f, 238 / 255f, 144 / 255f);
    public static readonly GorgonColor OrangeRed = new(1, 69 / 255f, 0);
    public static readonly GorgonColor PurplePure = new(1, 0, 1);
    public static readonly GorgonColor RedPure = new(1, 0, 0);
    public static readonly GorgonColor SteelBlue = new(70 / 255f, 130 / 255f, 180 / 255f);
    public static readonly GorgonColor YellowPure = new(1, 1, 0);

    public readonly float Red = red;
    public readonly float Green = green;
    public readonly float Blue = blue;
    public readonly float Alpha = alpha;

    public GorgonColor(float red, float green, float blue)
        : this(red, green, blue, 1.0f)
    {
    }

    public GorgonColor(GorgonColor color, float alpha)
        : this(color.Red, color.Green, color.Blue, alpha)
    {
    }

    public static GorgonColor operator *(GorgonColor color, float value) => new(color.Red * value, color.Green * value, color.Blue * value, color.Alpha * value);

    public static explicit operator GorgonColor(System.Drawing.Color color) => new(color.R / 255f, color.G / 255f, color.B / 255f, color.A / 255f);

    public static bool Equals(ref GorgonColor left, ref GorgonColor right) => left.Equals(right);

    public bool Equals(GorgonColor other) => Red == other.Red && Green == other.Green && Blue == other.Blue && Alpha == other.Alpha;

    public override bool Equals(object? obj) => obj is GorgonColor color && Equals(color);

    public override int GetHashCode() => (Red, Green, Blue, Alpha).GetHashCode();

    /// <summary>Converts to a System.Drawing colour (components clamped to 0..1).</summary>
    public System.Drawing.Color ToColor() => System.Drawing.Color.FromArgb(ToByte(Alpha), ToByte(Red), ToByte(Green), ToByte(Blue));

    private static int ToByte(float value) => (int)(MathF.Max(0, MathF.Min(1, value)) * 255 + 0.5f);
}
