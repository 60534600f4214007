/*
 * Appends a sequence to an ObservableCollection one item at a time, so each addition raises its
 * own change notification.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace CyreTo.Tooling.Extensions;

public static class ObservableCollectionExtensions
{
    public static void AddRange<T>(this ObservableCollection<T> list, IEnumerable<T> items)
    {
        // A null items sequence or a null list adds nothing.
        if (items != null)
            foreach (T item in items)
                list?.Add(item);
    }
}
