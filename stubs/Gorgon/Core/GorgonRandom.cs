// Part of the stand-in for the graphics library: its random number helper (thread-safe; reversed bounds are swapped).
namespace Gorgon.Core;

public static class GorgonRandom
{
    private static readonly Random _random = new();

    /// <summary>A value from min (inclusive) to max (exclusive).</summary>
    public static float RandomSingle(float min, float max)
    {
        lock (_random)
        {
            return min + (float)_random.NextDouble() * (max - min);
        }
    }

    /// <summary>A value from the lower bound (inclusive) to the upper bound (exclusive); the lower bound when they are equal.</summary>
    public static int RandomInt32(int min, int max)
    {
        lock (_random)
        {
            return max < min ? _random.Next(max, min) : _random.Next(min, max);
        }
    }
}
