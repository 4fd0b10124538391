/*
 * Adds items one at a time, so each raises its own change notification.
 */
namespace System.Collections.ObjectModel;

public static class ObservableCollectionExtensions
{
    public static void AddRange<T>(this ObservableCollection<T> collection, IEnumerable<T> items)
    {
        foreach (T item in items)
            collection.Add(item);
    }
}
