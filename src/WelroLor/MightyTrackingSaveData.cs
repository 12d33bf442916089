/*
 * Serializable tracking payload; its field names are the stored keys, and InstallDate holds a zero
 * TimeSpan's text until set.
 */
using System;

using UnityEngine;
using Rendavio;

namespace WelroLor
{
	[Serializable]
	public sealed class MightyTrackingSaveData : SavableData
	{        
		public string InstallDate;
		public uint GameSessionCount;
		public ulong GameSessionDurationTotal;

		public MightyTrackingSaveData()
		{
			var ts = new TimeSpan();
			InstallDate = ts.ToString();
		}
	}
}
