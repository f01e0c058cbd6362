/*
 * Random-pick helpers over lists, all drawing from one shared Random that CapriceStrategy also
 * uses directly. The min/max overloads pick a count in the inclusive range and pass it to the
 * count overloads.
 */
using System.Collections.Generic;
using System.Linq;
using System;

public static class CapriceRandomExtensions
{
    public static System.Random mRng = new System.Random();

    public static T RandomEntry<T>(this List<T> list)
    {
        // An empty list gives index 0, and the indexer then throws.
        int index = mRng.Next(0, list.Count);
        return list[index];
    }
    
    public static List<T> RandomUniqueList<T>(this List<T> list, int min, int max)
    {
        // The count is inclusive: min 1, max 3 gives Next(0,3) in 0..2, plus 1, so 1..3.
        int count = mRng.Next(0, max - min + 1) + min;
        return list.RandomUniqueList(count);
    }
    
    public static List<T> RandomUniqueList<T>(this List<T> list, int count)
    {
        
        List<T> copy = list.ToList();
        List<T> output = new List<T>();
        
        // Draws without replacement from a copy, so the input is untouched and the result is
        // shorter than count when the list runs out.
        while (count > 0 && copy.Any())
        {
            count--;
            int index = mRng.Next(0, copy.Count);
            output.Add(copy[index]);
            copy.RemoveAt(index);
        }
        
        return output;
    }
    
    public static List<T> RandomNonUniqueList<T>(this List<T> list, int min, int max)
    {
        int count = mRng.Next(0, max - min + 1) + min;
        return list.RandomNonUniqueList(count);
    }
    
    public static List<T> RandomNonUniqueList<T>(this List<T> list, int count)
    {
        List<T> output = new List<T>();
        for (int i = 0; i < count; i++)
        {
            output.Add(list.RandomEntry());
        }
        return output;
    }

    public static int RandomInclusive(int min, int max)
    {
        return mRng.Next(min, max + 1);
    }
}
