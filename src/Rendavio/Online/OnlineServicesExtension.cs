/*
 * Extension methods put the ILogger's LogPrefix in front of each message and forward it to the
 * static Logger.
 */
using System;

namespace Rendavio.Online
{
	public static class OnlineServicesExtension
	{
		public static void LogWarning(this ILogger instance, string msg)
		{
			Logger.LogWarning(instance.LogPrefix + msg);
		}

		public static void LogMessage(this ILogger instance, string msg)
		{
			Logger.LogMessage(instance.LogPrefix + msg);
		}

		public static void LogError(this ILogger instance, string msg)
		{
			Logger.LogError(instance.LogPrefix + msg);
		}

		public static void LogAssert(this ILogger instance, bool condition, string msg)
		{
			Logger.LogAssert(condition, instance.LogPrefix + msg);
		}

		/// <summary>
		/// After the assert, a false condition throws an Exception whose text is the message
		/// without the prefix.
		/// </summary>
		public static void LogException(this ILogger instance, bool condition, string msg)
		{
            Logger.LogAssert(condition, instance.LogPrefix + msg);
			if (condition == false)
                throw new System.Exception(msg);
		}
	}
}
