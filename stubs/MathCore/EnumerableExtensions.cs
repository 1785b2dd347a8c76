// Stand-in for MathCore's enumerable extensions (package not served here), written from their callers.
namespace System.Linq;

public static class EnumerableExtensions
{
    public static void ForEach<T>(this IEnumerable<T> items, Action<T> action)
    {
        foreach (var item in items) action(item);
    }

    public static bool Contains<T>(this IEnumerable<T> items, Func<T, bool> selector) => items.Any(selector);

    public static IEnumerable<T> Distinct<T, TKey>(this IEnumerable<T> items, Func<T, TKey> key) => items.DistinctBy(key);
}
