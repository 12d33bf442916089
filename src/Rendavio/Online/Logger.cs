/*
 * Static logging entry points whose bodies discard every message; LogAssert returns without action
 * whatever the condition.
 */
namespace Rendavio.Online
{
	public static class Logger
	{
		public static void LogWarning(string msg)
		{
		}

		public static void LogMessage(string msg)
		{
		}

		public static void LogError(string msg)
		{
		}

		public static void LogAssert(bool condition, string msg)
		{
			if (condition == true)
			{
				return;
			}
		}
    }
}
