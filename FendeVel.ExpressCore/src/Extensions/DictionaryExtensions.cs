using System.Collections.Generic;
using MathCore.Annotations;

namespace FendeVel.ExpressCore.Extensions
{
    public static class DictionaryExtensions
    {
        /// <summary>Добавляет в словарь отсутствующие в нём ключи другого словаря</summary>
        /// <returns>Тот же словарь <paramref name="Dictionary"/>, так что вызовы можно сцеплять</returns>
        [NotNull]
        public static Dictionary<TKey, TValue> Merge<TKey, TValue>([NotNull] this Dictionary<TKey, TValue> Dictionary, [CanBeNull] Dictionary<TKey, TValue> Other)
        {
            if (Other is null) return Dictionary;
            foreach (var (key, value) in Other)
                Dictionary.TryAdd(key, value);
            return Dictionary;
        }
    }
}
