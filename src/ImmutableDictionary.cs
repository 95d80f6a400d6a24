/*
 * A read-only IDictionary view over another dictionary. Lookups, enumeration, counting and copying
 * are passed through to the wrapped instance. The indexer setter and every Add, Clear and Remove
 * overload throw InvalidOperationException. The wrapped dictionary is kept by reference, so
 * changes made through the original show up in this view.
 */
using System.Collections;
using System.Collections.Generic;

public class ImmutableDictionary<TKey, TValue> : IDictionary<TKey, TValue> {

    private IDictionary<TKey, TValue> dictionary;

    public ImmutableDictionary(IDictionary<TKey, TValue> dictionary) {
        this.dictionary = dictionary;
    }

    #region implemented abstract members of Dictionary

    public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator() {
        return dictionary.GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator() {
        return dictionary.GetEnumerator();
    }

    /// <summary>
    /// A missing key fails just as it does in the wrapped dictionary. Use TryGetValue to test for a
    /// key without that failure.
    /// </summary>
    public TValue this[TKey key] {
        get {
            return dictionary[key];
        }
        set {
            throw new System.InvalidOperationException();
        }
    }

    public int Count {
        get {
            return dictionary.Count;
        }
    }

    /// <summary>
    /// Always reports true, which matches the mutating members that throw.
    /// </summary>
    public bool IsReadOnly {
        get {
            return true;
        }
    }

    /// <summary>
    /// Keys and Values come straight from the wrapped dictionary, so they reflect its current
    /// contents.
    /// </summary>
    public ICollection<TKey> Keys {
        get {
            return dictionary.Keys;
        }
    }

    public ICollection<TValue> Values {
        get {
            return dictionary.Values;
        }
    }

    public void Add(KeyValuePair<TKey, TValue> item) {
        throw new System.InvalidOperationException();
    }

    public void Add(TKey key, TValue value) {
        throw new System.InvalidOperationException();
    }

    public void Clear() {
        throw new System.InvalidOperationException();
    }

    public bool Contains(KeyValuePair<TKey, TValue> item) {
        return dictionary.Contains(item);
    }

    public bool ContainsKey(TKey key) {
        return dictionary.ContainsKey(key);
    }

    public void CopyTo(KeyValuePair<TKey, TValue>[] array, int arrayIndex) {
        dictionary.CopyTo(array, arrayIndex);
    }

    public bool Remove(KeyValuePair<TKey, TValue> item) {
        throw new System.InvalidOperationException();
    }

    public bool Remove(TKey key) {
        throw new System.InvalidOperationException();
    }

    public bool TryGetValue(TKey key, out TValue value) {
        return dictionary.TryGetValue(key, out value);
    }
    #endregion
}
