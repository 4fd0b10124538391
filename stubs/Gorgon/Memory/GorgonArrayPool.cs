// Part of the stand-in for the graphics library: its array pool (power-of-two buckets, thread-safe).
namespace Gorgon.Memory;

public sealed class GorgonArrayPool<T>
{
    public static GorgonArrayPool<T> SharedTiny { get; } = new();

    private readonly Dictionary<int, Stack<T[]>> _free = [];

    /// <summary>Returns an array at least minimumLength long.</summary>
    public T[] Rent(int minimumLength)
    {
        if (minimumLength == 0)
        {
            return [];
        }

        int size = 16;
        while (size < minimumLength)
        {
            size <<= 1;
        }

        lock (_free)
        {
            if (_free.TryGetValue(size, out Stack<T[]>? stack) && stack.Count > 0)
            {
                return stack.Pop();
            }
        }

        return new T[size];
    }

    public void Return(T[] array, bool clearArray = false)
    {
        if (array.Length == 0)
        {
            return;
        }

        if (clearArray)
        {
            Array.Clear(array, 0, array.Length);
        }

        lock (_free)
        {
            if (!_free.TryGetValue(array.Length, out Stack<T[]>? stack))
            {
                _free[array.Length] = stack = new Stack<T[]>();
            }

            stack.Push(array);
        }
    }
}
