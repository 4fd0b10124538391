// Part of the stand-in for the graphics library: its float/int math extensions (angles in radians unless named Degrees).
namespace Gorgon.Math;

public static class GorgonMathExtensions
{
    public static bool EqualsEpsilon(this float left, float right, float epsilon = 1e-6f) => MathF.Abs(left - right) <= epsilon;

    public static float Min(this float value, float other) => MathF.Min(value, other);

    public static float Max(this float value, float other) => MathF.Max(value, other);

    public static int Min(this int value, int other) => System.Math.Min(value, other);

    public static int Max(this int value, int other) => System.Math.Max(value, other);

    public static float Abs(this float value) => MathF.Abs(value);

    public static float Sqrt(this float value) => MathF.Sqrt(value);

    public static float Pow(this float value, float power) => MathF.Pow(value, power);

    public static float Sin(this float radians) => MathF.Sin(radians);

    public static float Cos(this float radians) => MathF.Cos(radians);

    /// <summary>
    /// FastSin and FastCos return the exact MathF results in this stub, while the library's
    /// versions trade accuracy for speed.
    /// </summary>
    public static float FastSin(this float radians) => MathF.Sin(radians);

    public static float FastCos(this float radians) => MathF.Cos(radians);

    public static float ToRadians(this float degrees) => degrees * (MathF.PI / 180.0f);

    public static float ToDegrees(this float radians) => radians * (180.0f / MathF.PI);

    /// <summary>The angle of (x, y), as atan2(y, x).</summary>
    public static float ATan(this float y, float x) => MathF.Atan2(y, x);

    public static float Clamp(this float value, float min, float max) => MathF.Max(min, MathF.Min(max, value));

    public static int FastCeiling(this float value) => (int)MathF.Ceiling(value);
}
