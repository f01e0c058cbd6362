/*
 * Attribute for classes only that attaches a free-text reason string.
 */
using System;

[AttributeUsage(AttributeTargets.Class)]
public class IncompleteCardImplementation : Attribute
{
	public string Reason;

	public IncompleteCardImplementation(string reason)
	{
		Reason = reason;
	}
}
