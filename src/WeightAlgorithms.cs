using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static class WeightAlgorithms
{
	/// <summary>
	/// Returns all lists of ids such that the values of the ids, when summed,
	/// equal or exceed the value of minSum. The lists may have duplicate ids but may
	/// not have the same duplicate ids.
	/// </summary>
	public static List<List<int>> MinimalCombinations(int minSum, int maxSum, List<int> ids, List<int> weights)
	{
		List<System.Tuple<int ,int>> sorted = new List<System.Tuple<int, int>>(ids.Count);
		
		for (int i = 0; i < ids.Count; ++i) {
			sorted.Add(new System.Tuple<int,int>(ids[i], weights[i]));
		}
		
		// Sorting heaviest first means threshold-passing sets are found with fewer elements, so
		// their supersets are pruned sooner.
		sorted.Sort((a, b) => b.Item2.CompareTo(a.Item2));
		
		List<int> orderedIds = sorted.Select(p => p.Item1).ToList();
		List<int> orderedWeights = sorted.Select(p => p.Item2).ToList();

		List<List<int>> combinations = new List<List<int>>();
		// workingSet holds indices into the sorted lists, and its size bounds the recursion depth
		// at the id count.
		int[] workingSet = new int[ids.Count];

		// Recurse over all combinations of the set, depth-first, 
		// whenever the working set sums to minSum or greater we save the result
		// on the way back up from recursion we move on.
		// This iterates over every set, so we won't miss anything, but this also
		// means we will run into sets where we could have stopped early, before
		// iterating over every element in the set. So, as an optimization, once we
		// discover a set that passes minSum, we don't need to recurse further.
		MinimalCombinations_Recursive(minSum, maxSum, orderedIds, orderedWeights, 0, 0, workingSet, combinations);

		return combinations;
	}

	private static void MinimalCombinations_Recursive(int minSum, int maxSum, 
		List<int> orderedIds, List<int> orderedWeights, 
	    int startIndex, int workingSetSize, int[] workingSet,
		List<List<int>> combinations)
	{
		for (int i = startIndex; i < orderedIds.Count; ++i) {
			workingSet[workingSetSize] = i;
			
			int sum = 0;
			// The sum is recomputed over the whole working set on every step rather than carried
			// down the recursion.
			for (int j = 0; j < workingSetSize + 1; ++j) {
				int index = workingSet[j];
				int weight = orderedWeights[index];
				sum += weight;
			}
			
			bool passesMinSum = sum >= minSum;
			// Once the minimum is reached the branch stops, so no superset of a passing set is
			// recorded. A passing set over maxSum is not recorded either.
			if (passesMinSum) {
				if (sum > maxSum) continue;

				// Add the current set to our saved list of combinations
				List<int> addedCombination = new List<int>(workingSetSize + 1);

				for (int j = 0; j < workingSetSize + 1; ++j) {
					int index = workingSet[j];
					addedCombination.Add(orderedIds[index]);
				}

				combinations.Add(addedCombination);
			}
			else {
				// Recursion starts at i + 1, so each index is used at most once per set and the
				// order is never permuted.
				MinimalCombinations_Recursive(minSum, maxSum, 
					orderedIds, orderedWeights, 
					i + 1, workingSetSize + 1, 
					workingSet, combinations);
			}
		}
	}


	/// <summary>
	/// Creates combinations of ids with at least min entries and at most max entries.
	/// </summary>
	public static List<List<int>> UnweightedCombinations(int min, int max, List<int> ids)
	{
		List<List<int>> combinations = new List<List<int>>();
		int[] workingSet = new int[ids.Count];

		UnweightedCombinations_Recursive(min, max, ids, 0, 0, workingSet, combinations);

		// Final 'empty' combination if required
		if (min == 0) {
			combinations.Add(new List<int>());
		}

		return combinations;
	}

	private static void UnweightedCombinations_Recursive(int min, int max, 
		List<int> ids, int startIndex, int workingSetSize, int[] workingSet,
		List<List<int>> combinations)
	{
		for (int i = startIndex; i < ids.Count; ++i) { 
			workingSet[workingSetSize] = i;

			// Save workingSet if workingSetSize is within the minimum and maximum
			if (workingSetSize + 1 >= min && workingSetSize + 1 <= max) {
				
				// Add the current set to our saved list of combinations
				List<int> addedCombination = new List<int>(workingSetSize + 1);	
				
				for (int j = 0; j < workingSetSize + 1; ++j) {
					int index = workingSet[j];
					addedCombination.Add(ids[index]);
				}
				
				combinations.Add(addedCombination);
			}

			// Recurse as long as we are below our limit (so we don't save 2 and 3, but don't go past 3 on the recursion branch)
			if (workingSetSize + 1 + 1 <= max) {
				UnweightedCombinations_Recursive(min, max, ids, i + 1, workingSetSize + 1, workingSet, combinations);
			}
		}
	}
}
