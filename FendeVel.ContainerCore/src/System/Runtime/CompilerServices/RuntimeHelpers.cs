using System;

namespace System.Runtime.CompilerServices
{
    /// <summary>
    /// Supplies the helper the compiler calls for range slicing of arrays on a target that lacks
    /// it.
    /// </summary>
    internal static class RuntimeHelpers
    {
        public static T[] GetSubArray<T>(T[] array, Range range)
        {
            if (array == null)
                throw new ArgumentNullException(nameof(array));
            (int offset, int length) = range.GetOffsetAndLength(array.Length);

            T[] dest;

            // We can't know if T[] or U[] where U : T, so we must check the type of the array itself.
            if (default(T) != null || typeof(T[]) == array.GetType())
            {
                if (length == 0)
                    return Array.Empty<T>();
                dest = new T[length];
            }
            else
            {
                // Builds the array with the source's own element type, so a derived array sliced
                // through a base T keeps its runtime type.
                dest = (T[]) Array.CreateInstance(array.GetType().GetElementType(), length);
            }
            Array.Copy(array, offset, dest, 0, length);
            return dest;
        }
    }

    /// <summary>
    /// Empty marker type that lets init-only setters compile on this target.
    /// </summary>
    internal sealed class IsExternalInit
    {
    }
}
