/*
 * Declares a static method taking a suffix string; its body is empty.
 */
using UnityEngine;

internal class ObjectFinder
{
	public static void LogStaticReferencesToFile(string suffix)
	{
	}
}
