// Part of the stand-in for the graphics library: its tree-walking enumerable extension.
namespace Gorgon.Collections;

public static class GorgonIEnumerableExtensions
{
    /// <summary>Yields each item, then (depth first) the items its children function returns.</summary>
    public static IEnumerable<T> Traverse<T>(this IEnumerable<T> source, Func<T, IEnumerable<T>> children)
    {
        foreach (T item in source)
        {
            yield return item;

            foreach (T child in children(item).Traverse(children))
            {
                yield return child;
            }
        }
    }
}
