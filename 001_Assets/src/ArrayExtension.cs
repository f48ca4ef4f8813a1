/*
 * Array helpers: slicing into a new array, picking a random element with Unity's generator, and
 * applying an action to every element while reporting whether the array was empty.
 */
using System;
using UnityEngine;

public static class ArrayExtension
{
    public static T[] SubArray<T>(this T[] data, int index, int length)
    {
        T[] result = new T[length];
        Array.Copy(data, index, result, 0, length);

        return result;
    }

    public static T GetRandomElement<T>(this T[] array)
    {
        if (array == null || array.Length == 0)
        {
            return default;
        }
        // Random.Range's int overload excludes the max, so the index stays within 0 to Length-1.
        var randomIndex = UnityEngine.Random.Range(0, array.Length);

        return array[randomIndex];
    }

    public static bool CheckEmptyOrForEach<T>(this T[] source, Action<T> action)
    {
        if (source.Length == 0)
            return true;

        foreach (var VARIABLE in source)
        {
            action.Invoke(VARIABLE);
        }

        return false;
    }
}
