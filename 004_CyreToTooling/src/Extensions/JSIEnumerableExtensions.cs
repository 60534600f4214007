/*
 * Pairs each item of a sequence with its zero-based position, lazily, via Select's indexed
 * overload.
 */
using System.Collections.Generic;
using System.Linq;

namespace CyreTo.Tooling.Extensions;

public static class JSIEnumerableExtensions
{
    public static IEnumerable<(T item, int index)> WithIndex<T>(this IEnumerable<T> source)
        => source.Select((item, index) => (item, index));
}
