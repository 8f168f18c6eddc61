/*
 * Removes duplicates from a list in place, keeping the first of each item in its original order;
 * an extension method exposes the same call on any List<T>.
 */
using System;
using System.Collections.Generic;


public class SerializationHelpers
{
    public SerializationHelpers()
    {
    }

    /// <summary>
    /// Uses Contains, so equality is by Equals, and [a, b, a, c] becomes [a, b, c].
    /// </summary>
    public static void Uniquify<T>(List<T> inputList)
    {
        List<T> temp = new List<T>();
        foreach (T item in inputList)
        {
            if (!temp.Contains(item))
            {
                temp.Add(item);
            }
        }
        inputList.Clear();
        inputList.AddRange(temp);
        temp.Clear();
    }

    public static void Uniquify(List<object> inputList)
    {
        Uniquify<object>(inputList);
    }
}

public static class SerializationHelpersExtensions
{
    public static void Uniquify<T>(this List<T> inputList)
    {
        SerializationHelpers.Uniquify<T>(inputList);
    }
}
