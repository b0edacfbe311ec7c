// Stand-in for Accord.Math (not served): Matrix, the array extensions the parts call: RemoveAt.
using System;

namespace Accord.Math
{
    public static class Matrix
    {
        /// <summary>A new array: the values of the array without the one at index.</summary>
        public static T[] RemoveAt<T>(this T[] array, int index)
        {
            T[] result = new T[array.Length - 1];
            Array.Copy(array, 0, result, 0, index);
            Array.Copy(array, index + 1, result, index, array.Length - index - 1);
            return result;
        }
    }
}
