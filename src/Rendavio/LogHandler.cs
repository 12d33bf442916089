/*
 * Declares an Init hook that Unity runs at load and an AddCustomFilePath call that is compiled
 * only in DEBUG builds; neither body does anything.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Diagnostics;

namespace Rendavio
{
	public class LogHandler
	{
		[RuntimeInitializeOnLoadMethod]
		private static void Init()
		{
		}

		[Conditional("DEBUG")]
		public static void AddCustomFilePath(string name, string path)
		{
		}
	}
}
