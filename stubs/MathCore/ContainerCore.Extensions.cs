// Stand-in for MathCore (package not served here): the extension methods that the container library
// (FendeVel.ContainerCore) calls, written from those callers; each hands the work on to the BCL.
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Xml.Serialization;
using System.Xml.XPath;

namespace System
{
    public static partial class StringExtensions
    {
        public static bool IsNotNullOrWhiteSpace(this string s) => !string.IsNullOrWhiteSpace(s);

        public static bool IsNotNullOrEmpty(this string s) => !string.IsNullOrEmpty(s);

        /// <summary>The string itself; ArgumentNullException naming the parameter when it is null</summary>
        public static string ParamNotNull(this string s, string ParameterName) => s ?? throw new ArgumentNullException(ParameterName);
    }

    public static class ArrayExtensions
    {
        /// <summary>Sets every element to the value</summary>
        public static void Initialize<T>(this T[] array, T value) => Array.Fill(array, value);
    }

    public static class DoubleExtensions
    {
        public static double Round(double x, int digits) => Math.Round(x, digits);
    }

    public static class EnumExtensions
    {
        /// <summary>Text of the member's [Description], else its name</summary>
        public static string GetDescription(this Enum value)
        {
            var field = value.GetType().GetField(value.ToString());
            return field?.GetCustomAttributes(typeof(DescriptionAttribute), false) is [DescriptionAttribute d, ..]
                ? d.Description
                : value.ToString();
        }
    }

    public static class ObjectExtensions
    {
        /// <summary>The bytes of the items laid out one after another</summary>
        public static byte[] ListToByteArray<T>(IReadOnlyList<T> list) where T : unmanaged =>
            MemoryMarshal.AsBytes((list as T[] ?? list.ToArray()).AsSpan()).ToArray();

        /// <summary>The items whose bytes are laid out one after another in the array</summary>
        public static T[] ToStructArray<T>(byte[] bytes) where T : unmanaged => MemoryMarshal.Cast<byte, T>(bytes).ToArray();

        public static T NotNull<T>(this T obj, string Message = null) where T : class =>
            obj ?? throw new InvalidOperationException(Message ?? "Object is null");

        public static T CloneObject<T>(this T obj) where T : ICloneable => (T)obj?.Clone();

        public static T InitializeObject<T>(this T obj, Action<T> Initializer)
        {
            Initializer?.Invoke(obj);
            return obj;
        }

        public static void DisposeAfter<T>(this T obj, Action<T> action) where T : IDisposable
        {
            using (obj) action(obj);
        }

        public static async Task<TResult> DisposeAfterAsync<T, TResult>(this T obj, Func<T, Task<TResult>> action) where T : IDisposable
        {
            using (obj) return await action(obj).ConfigureAwait(false);
        }

        public static async Task<TResult> DisposeAfterAsync<T, TP1, TP2, TP3, TResult>(this T obj, TP1 p1, TP2 p2, TP3 p3, Func<T, TP1, TP2, TP3, Task<TResult>> action) where T : IDisposable
        {
            using (obj) return await action(obj, p1, p2, p3).ConfigureAwait(false);
        }

        /// <summary>Runs the function of the object on the thread pool</summary>
        public static Task<TResult> Async<T, TResult>(this T obj, Func<T, TResult> function, CancellationToken Cancel = default) =>
            Task.Run(() => function(obj), Cancel);

        /// <summary>Runs the action on the object on the thread pool</summary>
        public static Task Async<T>(this T obj, Action<T> action, CancellationToken Cancel = default) =>
            Task.Run(() => action(obj), Cancel);
    }
}

namespace System.Threading.Tasks
{
    public static partial class TaskEx
    {
        public static Task WhenAll(IEnumerable<Task> tasks) => Task.WhenAll(tasks);
    }

    public static class TaskExtensions
    {
        public static Task<T> WithCancellation<T>(this Task<T> task, CancellationToken Cancel) => task.WaitAsync(Cancel);

        /// <summary>Task.Yield whose continuation runs on the thread pool when ContinueOnCapturedContext is false</summary>
        public static ConfiguredYieldAwaitable ConfigureAwait(this YieldAwaitable _, bool ContinueOnCapturedContext) => new(ContinueOnCapturedContext);
    }

    public readonly struct ConfiguredYieldAwaitable(bool ContinueOnCapturedContext)
    {
        public Awaiter GetAwaiter() => new(ContinueOnCapturedContext);

        public readonly struct Awaiter(bool ContinueOnCapturedContext) : ICriticalNotifyCompletion
        {
            public bool IsCompleted => false;

            public void GetResult() { }

            public void OnCompleted(Action continuation)
            {
                if (ContinueOnCapturedContext) Task.Yield().GetAwaiter().OnCompleted(continuation);
                else ThreadPool.QueueUserWorkItem(static c => ((Action)c)(), continuation);
            }

            public void UnsafeOnCompleted(Action continuation)
            {
                if (ContinueOnCapturedContext) Task.Yield().GetAwaiter().UnsafeOnCompleted(continuation);
                else ThreadPool.UnsafeQueueUserWorkItem(static c => ((Action)c)(), continuation);
            }
        }
    }
}

namespace System.Linq
{
    public static class ContainerCoreEnumerableExtensions
    {
        /// <summary>The item with the greatest selected value (default for an empty sequence)</summary>
        public static T GetMax<T>(this IEnumerable<T> items, Func<T, double> selector) => items.MaxBy(selector);

        /// <summary>The item with the least selected value (default for an empty sequence)</summary>
        public static T GetMin<T>(this IEnumerable<T> items, Func<T, double> selector) => items.MinBy(selector);

        /// <summary>The items with the least and the greatest selected value and their positions (-1 for an empty sequence)</summary>
        public static void GetMinMax<T>(this IEnumerable<T> items, Func<T, double> selector, out T Min, out int MinIndex, out T Max, out int MaxIndex)
        {
            Min = Max = default;
            MinIndex = MaxIndex = -1;
            double min = double.PositiveInfinity, max = double.NegativeInfinity;
            var i = 0;
            foreach (var item in items)
            {
                var v = selector(item);
                if (v < min || MinIndex < 0) { min = v; Min = item; MinIndex = i; }
                if (v > max || MaxIndex < 0) { max = v; Max = item; MaxIndex = i; }
                i++;
            }
        }

        public static TResult[] ToArray<T, TResult>(this IEnumerable<T> items, Func<T, TResult> selector) => items.Select(selector).ToArray();

        /// <summary>Dictionary of the items; of items with one key the first is kept</summary>
        public static Dictionary<TKey, TValue> ToDictionaryDistinctKeys<T, TKey, TValue>(this IEnumerable<T> items, Func<T, TKey> KeySelector, Func<T, TValue> ValueSelector)
        {
            var result = new Dictionary<TKey, TValue>();
            foreach (var item in items) result.TryAdd(KeySelector(item), ValueSelector(item));
            return result;
        }

        /// <summary>The item, then the sequence</summary>
        public static IEnumerable<T> InsertBefore<T>(this IEnumerable<T> items, T item) => items.Prepend(item);

        public static IEnumerable<T> AppendLast<T>(this IEnumerable<T> items, IEnumerable<T> last) => items.Concat(last);

        public static IEnumerable<T> AppendFirst<T>(this IEnumerable<T> items, IEnumerable<T> first) => first.Concat(items);

        public static HashSet<T> GetHashSet<T>(this IEnumerable<T> items) => new(items);

        public static string ToSeparatedStr<T>(this IEnumerable<T> items, string Separator) => string.Join(Separator, items);

        public static string JoinStrings<T>(this IEnumerable<T> items, string Separator) => string.Join(Separator, items);

        /// <summary>One IDisposable that disposes all the items</summary>
        public static IDisposable AsDisposableGroup<T>(this IEnumerable<T> items) where T : IDisposable => new DisposableGroup(items.Cast<IDisposable>().ToArray());

        private sealed class DisposableGroup(IDisposable[] items) : IDisposable
        {
            public void Dispose()
            {
                foreach (var item in items) item?.Dispose();
            }
        }
    }
}

namespace System.IO
{
    public static class ContainerCoreIOExtensions
    {
        public static FileInfo ThrowIfNotFound(this FileInfo file, string Message = null)
        {
            if (file is null) throw new ArgumentNullException(nameof(file));
            file.Refresh();
            return file.Exists ? file : throw new FileNotFoundException(Message ?? "File not found", file.FullName);
        }

        public static FileInfo ChangeExtension(this FileInfo file, string Extension) => new(Path.ChangeExtension(file.FullName, Extension));

        public static byte[] ComputeMD5(this FileInfo file)
        {
            using var stream = file.OpenRead();
            return MD5.HashData(stream);
        }

        /// <summary>Copies the rest of the stream through the given buffer</summary>
        public static async Task CopyToAsync(this Stream source, Stream destination, byte[] buffer, CancellationToken Cancel = default)
        {
            int read;
            while ((read = await source.ReadAsync(buffer, Cancel).ConfigureAwait(false)) > 0)
                await destination.WriteAsync(buffer.AsMemory(0, read), Cancel).ConfigureAwait(false);
        }

        /// <summary>Copies Length bytes (fewer if the stream ends) through the buffer, reporting the share copied</summary>
        public static async Task CopyToAsync(this Stream source, Stream destination, byte[] buffer, long Length, IProgress<double> Progress, CancellationToken Cancel = default)
        {
            var copied = 0L;
            while (copied < Length)
            {
                var read = await source.ReadAsync(buffer.AsMemory(0, (int)Math.Min(buffer.Length, Length - copied)), Cancel).ConfigureAwait(false);
                if (read == 0) break;
                await destination.WriteAsync(buffer.AsMemory(0, read), Cancel).ConfigureAwait(false);
                copied += read;
                Progress?.Report((double)copied / Length);
            }
        }

        /// <summary>The bytes from the stream's position to its end</summary>
        public static byte[] ToArray(this Stream stream) => stream.ReadToEnd();

        public static async Task<byte[]> ToArrayAsync(this Stream stream, CancellationToken Cancel = default)
        {
            using var result = new MemoryStream();
            await stream.CopyToAsync(result, Cancel).ConfigureAwait(false);
            return result.ToArray();
        }

        public static async Task<string> ReadToEndAsStringAsync(this Stream stream, CancellationToken Cancel = default)
        {
            using var reader = new StreamReader(stream, leaveOpen: true);
            return await reader.ReadToEndAsync(Cancel).ConfigureAwait(false);
        }

        public static Task WriteAsync(this BinaryWriter writer, double value, CancellationToken Cancel = default) => writer.WriteBytesAsync(BitConverter.GetBytes(value), Cancel);

        public static Task WriteAsync(this BinaryWriter writer, float value, CancellationToken Cancel = default) => writer.WriteBytesAsync(BitConverter.GetBytes(value), Cancel);

        public static Task WriteAsync(this BinaryWriter writer, int value, CancellationToken Cancel = default) => writer.WriteBytesAsync(BitConverter.GetBytes(value), Cancel);

        public static Task WriteAsync(this BinaryWriter writer, bool value, CancellationToken Cancel = default) => writer.WriteBytesAsync(BitConverter.GetBytes(value), Cancel);

        private static async Task WriteBytesAsync(this BinaryWriter writer, byte[] bytes, CancellationToken Cancel)
        {
            writer.Flush();
            await writer.BaseStream.WriteAsync(bytes, Cancel).ConfigureAwait(false);
        }

        public static async Task<double> ReadDoubleAsync(this BinaryReader reader, CancellationToken Cancel = default) => BitConverter.ToDouble(await reader.ReadBytesAsync(8, Cancel).ConfigureAwait(false));

        public static async Task<float> ReadSingleAsync(this BinaryReader reader, CancellationToken Cancel = default) => BitConverter.ToSingle(await reader.ReadBytesAsync(4, Cancel).ConfigureAwait(false));

        public static async Task<int> ReadInt32Async(this BinaryReader reader, CancellationToken Cancel = default) => BitConverter.ToInt32(await reader.ReadBytesAsync(4, Cancel).ConfigureAwait(false));

        public static async Task<bool> ReadBooleanAsync(this BinaryReader reader, CancellationToken Cancel = default) => (await reader.ReadBytesAsync(1, Cancel).ConfigureAwait(false))[0] != 0;

        private static async Task<byte[]> ReadBytesAsync(this BinaryReader reader, int count, CancellationToken Cancel)
        {
            var bytes = new byte[count];
            await reader.BaseStream.ReadExactlyAsync(bytes, Cancel).ConfigureAwait(false);
            return bytes;
        }
    }
}

namespace System.Xml.Linq
{
    public static class XElementExtensions
    {
        /// <summary>Value of the element at the XPath from this element; null when there is none</summary>
        public static string GetXPathValue(this XElement element, string path) => element.XPathSelectElement(path)?.Value;
    }
}

namespace System.Xml.Serialization
{
    public static class XmlSerializerExtensions
    {
        private static readonly ConcurrentDictionary<Type, XmlSerializer> __Serializers = new();

        /// <summary>One serializer per type, made once</summary>
        public static XmlSerializer GetXmlSerializer(this Type type) => __Serializers.GetOrAdd(type, static t => new XmlSerializer(t));

        public static T Deserialize<T>(this XmlSerializer serializer, TextReader reader) => (T)serializer.Deserialize(reader);

        public static T Deserialize<T>(this XmlSerializer serializer, XmlReader reader) => (T)serializer.Deserialize(reader);
    }
}
