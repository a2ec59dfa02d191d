#if NETSTANDARD2_0 || NET461

using System;
using System.Runtime.CompilerServices;

#pragma warning disable IDE0130

namespace System.Runtime.CompilerServices;

#pragma warning restore IDE0130

internal static class RuntimeHelpers
{
    public static T[] GetSubArray<T>(T[] array, Range range)
    {
        if (array == null)
        {
            throw new ArgumentNullException(nameof(array));
        }

        var (offset, length) = range.GetOffsetAndLength(array.Length);

        if (default(T) != null || typeof(T[]) == array.GetType())
        {
            // SZArray can't be null
            if (length == 0)
            {
                return Array.Empty<T>();
            }

            var dest = new T[length];
            Array.Copy(array, offset, dest, 0, length);
            return dest;
        }
        else
        {
            var dest = (T[])Array.CreateInstance(array.GetType().GetElementType()!, length);
            Array.Copy(array, offset, dest, 0, length);
            return dest;
        }
    }
}

#endif
