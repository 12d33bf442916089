using UnityEngine;

namespace WelroLor
{
	/// <summary>
	/// Checks that report a broken expectation in the log and let the caller carry on.
	/// </summary>
	public static class Sanity
	{
		public static void Assert(bool condition, string message)
		{
			if (!condition)
				Debug.LogError("Assertion failed: " + message);
		}
	}
}
