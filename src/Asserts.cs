/*
 * Assertion helpers. A failed check logs its message to Unity's error log and then throws, so the
 * failure shows in the console and also stops the caller.
 */
using UnityEngine;

public static class Asserts

{
	public static void True(bool condition, string s)
	{
		if (!condition) {
			Fail(s);
		}
	}

	public static void True(bool condition)
	{
		if (!condition) {
			Fail("Assertion condition not met");
		}
	}

	public static void Fail(string s)
	{
		Debug.LogError(s);
		throw new System.Exception(s);
	}

	public static void Unreachable()
	{
		Fail("This code should not be reachable");
	}

	public static void NotNull(object obj)
	{
		True(obj != null, "Value should never be null");
	}
}
