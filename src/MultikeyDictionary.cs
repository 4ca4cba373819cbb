/*
 * Two-level dictionary whose outer entries are created on demand.
 */
using System.Collections.Generic;

public class MultiKeyDictionary<T1, T2, T3> : Dictionary<T1, Dictionary<T2, T3>> {

    public new Dictionary<T2, T3> this[T1 key] {
        // Reading a missing outer key adds an empty inner dictionary, so even lookups grow the
        // outer map.
        get {
            if (!ContainsKey(key))
                Add(key, new Dictionary<T2, T3>());
            Dictionary<T2, T3> v;
            TryGetValue(key, out v);
            return v;
        }
    }

    /// <summary>
    /// Unlike the indexer, this never adds an entry.
    /// </summary>
    public bool ContainsKey(T1 key1, T2 key2) {
        Dictionary<T2, T3> v;
        TryGetValue(key1, out v);
        if (v == null)
            return false;
        return v.ContainsKey(key2);
    }
}
