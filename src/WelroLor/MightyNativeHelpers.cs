using System;
using System.IO;
using UnityEngine;

namespace WelroLor
{
	/// <summary>
	/// Device facts the platform gives the game.
	/// </summary>
	public static class MightyNativeHelpers
	{
		/// <summary>
		/// When the game was installed on this device (UTC): the creation time of its persistent
		/// data folder, created with the installation.
		/// </summary>
		public static DateTime GetInstallDate()
		{
			string path = Application.persistentDataPath;
			if (!Directory.Exists(path))
				Directory.CreateDirectory(path);
			return Directory.GetCreationTimeUtc(path);
		}
	}
}
