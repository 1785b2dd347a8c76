// Stand-in for MathCore (package not served here): the extension methods that the program ReleaseCMS.DEMO
// calls and the other stand-ins lack, written from those callers; each hands the work on to the BCL.
using System.Diagnostics;

namespace System
{
    public static partial class StringExtensions
    {
        public static bool IsNullOrWhiteSpace(this string s) => string.IsNullOrWhiteSpace(s);

        /// <summary>The string with each character that a file name cannot hold replaced by Replacement</summary>
        public static string GetValidFileName(this string s, char Replacement = '_') =>
            string.Join(Replacement, s.Split(Path.GetInvalidFileNameChars()));
    }

    public static class CharExtensions
    {
        public static bool IsDigit(this char c) => char.IsDigit(c);
    }

    public static class DemoObjectExtensions
    {
        /// <summary>Runs the function of the object and the parameter on the thread pool</summary>
        public static Task<TResult> Async<T, TP, TResult>(this T obj, TP p, Func<T, TP, TResult> function, CancellationToken Cancel = default) =>
            Task.Run(() => function(obj, p), Cancel);
    }
}

namespace System.Threading.Tasks
{
    public static partial class TaskEx
    {
        public static System.Runtime.CompilerServices.YieldAwaitable YieldAsync() => Task.Yield();
    }

    public static class DemoTaskExtensions
    {
        /// <summary>Writes the task's exception to the trace when it fails; gives the task</summary>
        public static Task TraceExceptions(this Task task)
        {
            task.ContinueWith(t => Trace.TraceError(t.Exception.ToString()), TaskContinuationOptions.OnlyOnFaulted);
            return task;
        }
    }
}

namespace System.Linq
{
    public static class DemoEnumerableExtensions
    {
        /// <summary>The items, running the action on each as it is reached</summary>
        public static IEnumerable<T> ForAllLazy<T>(this IEnumerable<T> items, Action<T> action) =>
            items.Select(item =>
            {
                action(item);
                return item;
            });

        /// <summary>Index of the first item that matches; -1 when none does</summary>
        public static int FirstIndexOf<T>(this IEnumerable<T> items, Func<T, bool> predicate)
        {
            var i = 0;
            foreach (var item in items)
            {
                if (predicate(item)) return i;
                i++;
            }
            return -1;
        }

        /// <summary>The selected value of the item at the index; default when there is none</summary>
        public static TResult ElementAtOrDefault<T, TResult>(this IEnumerable<T> items, int index, Func<T, TResult> selector) =>
            index >= 0 && items.Skip(index).Take(1).ToArray() is [var item] ? selector(item) : default;
    }
}

namespace System.Collections.Generic
{
    public static class DemoCollectionExtensions
    {
        public static void AddItems<T>(this ICollection<T> collection, IEnumerable<T> items)
        {
            foreach (var item in items) collection.Add(item);
        }

        public static void AddRange<T>(this ICollection<T> collection, IEnumerable<T> items) => collection.AddItems(items);

        /// <summary>The value of the key; default when the key is missing</summary>
        public static TValue GetValue<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key) =>
            dictionary.TryGetValue(key, out var value) ? value : default;
    }
}

namespace System.Xml.Linq
{
    public static class XAttributeExtensions
    {
        /// <summary>The attribute's value; Default when there is no attribute</summary>
        public static string StringOrDefault(this XAttribute attribute, string Default = null) => attribute?.Value ?? Default;

        /// <summary>The attribute's integer value; Default when there is no attribute or it is not an integer</summary>
        public static int Int32OrDefault(this XAttribute attribute, int Default = 0) =>
            int.TryParse(attribute?.Value, out var value) ? value : Default;
    }
}
