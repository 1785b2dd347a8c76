// Stand-in for MathCore (package not served here): the extension methods that the Express library
// (FendeVel.ExpressCore) calls and the container's stand-ins lack, written from those callers; each
// hands the work on to the BCL.
namespace System
{
    public static class ExpressCoreObjectExtensions
    {
        /// <summary>Runs the function on the object and the parameters, then disposes the object</summary>
        public static async Task<TResult> DisposeAfterAsync<T, TP1, TP2, TP3, TResult>(this T obj, TP1 p1, TP2 p2, TP3 p3, Func<T, TP1, TP2, TP3, TResult> function, CancellationToken Cancel = default) where T : IDisposable
        {
            using (obj) return await Task.Run(() => function(obj, p1, p2, p3), Cancel).ConfigureAwait(false);
        }

        public static async Task<TResult> DisposeAfterAsync<T, TP, TResult>(this T obj, TP p, Func<T, TP, Task<TResult>> action) where T : IDisposable
        {
            using (obj) return await action(obj, p).ConfigureAwait(false);
        }

        public static async Task DisposeAfterAsync<T, TP>(this T obj, TP p, Func<T, TP, Task> action) where T : IDisposable
        {
            using (obj) await action(obj, p).ConfigureAwait(false);
        }

        /// <summary>Runs the function of the object and two parameters on the thread pool</summary>
        public static Task<TResult> Async<T, TP1, TP2, TResult>(this T obj, TP1 p1, TP2 p2, Func<T, TP1, TP2, TResult> function, CancellationToken Cancel = default) =>
            Task.Run(() => function(obj, p1, p2), Cancel);
    }
}

namespace System.IO
{
    public static class ExpressCoreIOExtensions
    {
        public static DirectoryInfo SubDirectory(this DirectoryInfo directory, string Name) => new(Path.Combine(directory.FullName, Name));

        public static string GetFileNameWithoutExtension(this FileInfo file) => Path.GetFileNameWithoutExtension(file.Name);
    }
}
