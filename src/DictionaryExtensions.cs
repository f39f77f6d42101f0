/*
 * Gives Dictionary a lookup that returns the stored value, or the type's default when the key is
 * absent.
 */
using System.Collections.Generic;

namespace EltaVex
{
    internal static class DictionaryExtensions
    {
        public static TValue GetValueOrDefaultNetFx<TKey, TValue>(
            this Dictionary<TKey, TValue> dict, TKey key)
        {
            TValue value;
            return dict.TryGetValue(key, out value) ? value : default(TValue);
        }
    }
}
