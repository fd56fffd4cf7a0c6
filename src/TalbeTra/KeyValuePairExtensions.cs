using System.Collections.Generic;

namespace TalbeTra
{
    /// <summary>
    /// net48's KeyValuePair has no Deconstruct; this lets a dictionary entry be taken apart as
    /// (key, value).
    /// </summary>
    internal static class KeyValuePairExtensions
    {
        public static void Deconstruct<TKey, TValue>(this KeyValuePair<TKey, TValue> pair, out TKey key, out TValue value)
        {
            key = pair.Key;
            value = pair.Value;
        }
    }
}
