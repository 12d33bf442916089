using UnityEngine;

namespace WelroLor
{
	/// <summary>
	/// The game's log messages, tagged so they can be told from the engine's.
	/// </summary>
	public static class MightyDebug
	{
		private const string c_prefix = "[Mighty] ";

		public static void LogWarning(string message)
		{
			Debug.LogWarning(c_prefix + message);
		}
	}
}
