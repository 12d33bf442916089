using System;

namespace WelroLor
{
	/// <summary>
	/// Options given on the command line as "-name" (true), "-name=value" or "-name value".
	/// </summary>
	public static class CommandLineArguments
	{
		public static bool GetBoolean(string name, bool defaultValue)
		{
			string value;
			if (!TryGetValue(name, out value))
				return defaultValue;
			if (value == null)
				return true;

			bool result;
			return bool.TryParse(value, out result) ? result : defaultValue;
		}

		/// <summary>
		/// value is null for a bare flag.
		/// </summary>
		private static bool TryGetValue(string name, out string value)
		{
			string[] args = Environment.GetCommandLineArgs();
			string flag = "-" + name;
			for (int i = 1; i < args.Length; i++)
			{
				string arg = args[i];
				if (string.Equals(arg, flag, StringComparison.OrdinalIgnoreCase))
				{
					bool hasValue = i + 1 < args.Length && !args[i + 1].StartsWith("-");
					value = hasValue ? args[i + 1] : null;
					return true;
				}
				if (arg.StartsWith(flag + "=", StringComparison.OrdinalIgnoreCase))
				{
					value = arg.Substring(flag.Length + 1);
					return true;
				}
			}
			value = null;
			return false;
		}
	}
}
