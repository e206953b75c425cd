using System.Collections.Concurrent;

namespace AcaPreparer
{
    /// <summary>
    /// The decision tree's per-state selections, written by the dashboard's thread and read while a
    /// package is built. Its callers use only ContainsKey and the indexer.
    /// </summary>
    public class ObservableConcurrentDictionary<TKey, TValue> : ConcurrentDictionary<TKey, TValue>
    {
    }
}
