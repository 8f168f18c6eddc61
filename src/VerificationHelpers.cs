/*
 * Throws with the given message when an array is null or empty, or when an object is null.
 */
using System;


public class VerificationHelpers
{
    public VerificationHelpers()
    {
    }

    public static void CheckArray(System.Object[] array, string message)
    {
        if (array == null || array.Length == 0)
        {
            throw new Exception(message);
        }
    }

    public static void CheckObject(System.Object obj, string message)
    {
        if (obj == null)
        {
            throw new NullReferenceException(message);
        }
    }
}
