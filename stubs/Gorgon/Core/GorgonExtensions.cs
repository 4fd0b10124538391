// Part of the stand-in for the graphics library: its hashing and memory-size formatting extensions.
namespace Gorgon.Core;

public static class GorgonExtensions
{
    public static int GenerateHash<T>(this int hash, T item) => unchecked((hash * 397) ^ (item?.GetHashCode() ?? 0));

    public static string FormatMemory(this long bytes) => bytes switch
    {
        >= 1L << 30 => $"{bytes / (double)(1L << 30):0.##} GB",
        >= 1L << 20 => $"{bytes / (double)(1L << 20):0.##} MB",
        >= 1L << 10 => $"{bytes / (double)(1L << 10):0.##} KB",
        _ => $"{bytes} bytes"
    };
}
