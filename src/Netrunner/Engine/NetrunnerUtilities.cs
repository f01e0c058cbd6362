using System;
using System.Collections.Generic;
using System.Linq;

namespace Netrunner.Engine
{
    public static class NetrunnerUtilities
    {
        /// <summary>
        /// Picks up to count distinct entries at random with the given generator, so a seeded game
        /// picks the same cards again. Fewer come back when the list is shorter.
        /// </summary>
        public static List<T> RandomUniqueList<T>(List<T> list, int count, Random rng)
        {
            List<T> copy = list.ToList();
            List<T> output = new List<T>();
            while (count > 0 && copy.Count > 0)
            {
                count--;
                int index = rng.Next(0, copy.Count);
                output.Add(copy[index]);
                copy.RemoveAt(index);
            }

            return output;
        }
    }

    public static class CardInstanceListExtensions
    {
        public static List<int> GetIdListFromCardInstanceList(this IEnumerable<CardInstance> cards)
        {
            return cards.Select(card => card.InstanceID).ToList();
        }
    }

    /// <summary>
    /// Imported with "using static" by card scripts.
    /// </summary>
    public static class StateManipulation
    {
    }
}
