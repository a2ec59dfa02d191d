#if NETSTANDARD2_0 || NET461

#pragma warning disable IDE0130

namespace System.Collections.Generic;

#pragma warning restore IDE0130

internal static class KeyValuePairExtensions
{
    public static void Deconstruct<TKey, TValue>(this KeyValuePair<TKey, TValue> pair, out TKey key, out TValue value)
    {
        key = pair.Key;
        value = pair.Value;
    }
}

#endif
