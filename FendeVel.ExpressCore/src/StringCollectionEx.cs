/*
 * Adds a Add overload to StringCollection for any string sequence. The sequence is first copied to
 * an array, because AddRange takes string[].
 */
using System.Collections.Specialized;
using System.Linq;
using Microsoft.CodeAnalysis.Text;
using MathCore.Annotations;

namespace FendeVel.ExpressCore
{
    internal static class StringCollectionEx
    {
        public static void Add([NotNull] this StringCollection collection, [NotNull] System.Collections.Generic.IEnumerable<string> strings) => collection.AddRange(strings.ToArray());
    }
}
