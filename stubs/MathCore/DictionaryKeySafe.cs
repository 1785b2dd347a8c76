// Stand-in for MathCore (package not served here): DictionaryKeySafe, only the members this product's files call.
using System.Collections;

namespace MathCore;

/// <summary>
/// Dictionary view whose indexer gives the default value for a missing key instead of throwing.
/// It wraps a Dictionary: conversion to Dictionary gives that same instance, so entries added
/// through either are seen by both.
/// </summary>
public class DictionaryKeySafe<TKey, TValue> : IEnumerable<KeyValuePair<TKey, TValue>>
{
    private readonly Dictionary<TKey, TValue> _Dictionary;

    public DictionaryKeySafe() : this(new Dictionary<TKey, TValue>()) { }

    public DictionaryKeySafe(Dictionary<TKey, TValue> Dictionary) => _Dictionary = Dictionary ?? throw new ArgumentNullException(nameof(Dictionary));

    public TValue this[TKey Key]
    {
        get => _Dictionary.TryGetValue(Key, out var value) ? value : default;
        set => _Dictionary[Key] = value;
    }

    public int Count => _Dictionary.Count;

    public ICollection<TValue> Values => _Dictionary.Values;

    public bool TryGetValue(TKey Key, out TValue Value) => _Dictionary.TryGetValue(Key, out Value);

    public void Clear() => _Dictionary.Clear();

    public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator() => _Dictionary.GetEnumerator();

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

    public static implicit operator DictionaryKeySafe<TKey, TValue>(Dictionary<TKey, TValue> Dictionary) => new(Dictionary);

    public static implicit operator Dictionary<TKey, TValue>(DictionaryKeySafe<TKey, TValue> Dictionary) => Dictionary?._Dictionary;
}
