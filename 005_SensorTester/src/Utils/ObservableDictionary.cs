/*
 * Wraps a private Dictionary and passes every read to it, while each change raises
 * CollectionChanged so bound lists refresh. Adding a new key reports an Add carrying the key/value
 * pair. Setting through the indexer, removing and clearing report only Reset, which tells
 * listeners to reread the whole collection.
 */
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;

namespace SensorTester.Utils;

/// <summary>
/// A dictionary that raises <see cref="CollectionChanged"/> when entries are added, removed or replaced.
/// </summary>
public class ObservableDictionary<TKey, TValue> : IDictionary<TKey, TValue>, INotifyCollectionChanged
{
    private readonly Dictionary<TKey, TValue> entries = new();

    /// <inheritdoc />
    public event NotifyCollectionChangedEventHandler CollectionChanged;

    public TValue this[TKey key]
    {
        get => entries[key];
        // Setting reports Reset whether the key was new or replaced, so listeners reread
        // everything rather than one item.
        set
        {
            entries[key] = value;
            OnReset();
        }
    }

    public ICollection<TKey> Keys => entries.Keys;
    public ICollection<TValue> Values => entries.Values;
    public int Count => entries.Count;
    public bool IsReadOnly => false;

    public void Add(TKey key, TValue value)
    {
        // Dictionary.Add throws ArgumentException on a duplicate key before the event line is
        // reached, so listeners see no change.
        entries.Add(key, value);
        CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, new KeyValuePair<TKey, TValue>(key, value)));
    }

    public void Add(KeyValuePair<TKey, TValue> item) => Add(item.Key, item.Value);

    public bool Remove(TKey key)
    {
        // A key that is not present changes nothing and raises no event.
        if (!entries.Remove(key))
        {
            return false;
        }
        OnReset();
        return true;
    }

    /// <summary>
    /// Removes only when both the key and its value match, compared by the dictionary's collection
    /// Contains; a matching key with another value returns false.
    /// </summary>
    public bool Remove(KeyValuePair<TKey, TValue> item) => ((ICollection<KeyValuePair<TKey, TValue>>)entries).Contains(item) && Remove(item.Key);

    public void Clear()
    {
        // Reset is raised even when the dictionary was already empty.
        entries.Clear();
        OnReset();
    }

    public bool ContainsKey(TKey key) => entries.ContainsKey(key);
    public bool Contains(KeyValuePair<TKey, TValue> item) => ((ICollection<KeyValuePair<TKey, TValue>>)entries).Contains(item);
    public bool TryGetValue(TKey key, out TValue value) => entries.TryGetValue(key, out value);
    public void CopyTo(KeyValuePair<TKey, TValue>[] array, int arrayIndex) => ((ICollection<KeyValuePair<TKey, TValue>>)entries).CopyTo(array, arrayIndex);
    public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator() => entries.GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

    private void OnReset() => CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
}
