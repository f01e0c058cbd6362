using Random = UnityEngine.Random;
using System.Collections.Generic;
using UnityEngine;

// Various utility functions that are not dependent on any game-specific classes.
// That means anyone could import this one file into their project and use it.

public static class Interpolation
{
	public static float EaseInOutCubic(float t)
	{
		// The two halves meet at t = 0.5 with a value of 0.5. Input is expected in the range 0 to
		// 1 and is not clamped.
		return t < 0.5 ? 4 * t * t * t : 1 - Mathf.Pow(-2 * t + 2, 3) / 2;
	}
	
	public static float EaseOutCubic(float t)
	{
		return 1 - Mathf.Pow(1 - t, 3);
	}

	public static float EaseOutQuintic(float t)
	{
		return 1 - Mathf.Pow(1 - t, 5);
	}
}

public static class Utilities
{
	// Turns every set bit to a number
	// inclusive
	public static List<int> GetIntsFromBitField(int bitfield)
	{
		List<int> ints = new List<int>();
		for (int i = 0; i < 32; i++) {
			int bit = (bitfield >> i) & 1;
			if (bit == 1) {
				ints.Add(i);
			}
		}
		return ints;
	}

	public static List<int> GetIntArrayFromString(string str)
	{
		string[] values = str.Split
		(new[] { ',' }, System.StringSplitOptions.RemoveEmptyEntries);
		List<int> ints = new List<int>();
		foreach (var val in values) {
			// Throws on any entry that is not an integer. Empty entries such as those from ",,"
			// are skipped.
			ints.Add(int.Parse(val));
		}
		return ints;
	}

	public static string GetStringFromIntArray(List<int> ints)
	{
		var strings = new List<string>();
		foreach (var val in ints) {
			strings.Add(val.ToString());
		}
		return string.Join(",", strings.ToArray());
	}

	public static int Clamp(int x, int low, int high)
	{
		if (x < low) {
			return low;
		}
		else if (x > high) {
			return high;
		}
		else {
			return x;
		}
	}

	public static void ClampZero(ref int val)
	{
		if (val < 0) {
			val = 0;
		}
	}

	// Returns an array of all possible sequences, including the empty one and
	// the full sequence itself.
	public static T[][] GetPowerSet<T>(T[] seq)
	{
		// There are 2^n subsets, so this grows fast. Inputs of 31 or more elements overflow the
		// shift.
		T[][] result = new T[1 << seq.Length][];
		result[0] = new T[] {};
		for (int i = 0; i < seq.Length; ++i) {
			T x = seq[i];
			int notYetAdded = 1 << i;
			for (int j = 0; j < notYetAdded; ++j) {
				T[] hasAllUptoI = result[j];
				// Subset number (2^i + j) is subset j plus element i. For example, with [a,b] the
				// result order is [], [a], [b], [a,b].
				T[] newSeq = result[notYetAdded + j] = new T[hasAllUptoI.Length + 1];
				for (int k = 0; k < hasAllUptoI.Length; ++k) {
					newSeq[k] = hasAllUptoI[k];
				}
				newSeq[hasAllUptoI.Length] = x;
			}
		}
		return result;
	}

	public static void Log(string s)
	{
		Debug.Log(s);
		System.Console.WriteLine(s);
	}

	public static void LogUnityError(string s)
	{
		Debug.LogError(s);
	}

	public static string[] SplitTextIntoLines_NoBlanks(string text)
	{
		// Setup strings for splitting by newlines
		return text.Split(new[]{"\r\n", "\r", "\n"}, System.StringSplitOptions.RemoveEmptyEntries);
	}
}
