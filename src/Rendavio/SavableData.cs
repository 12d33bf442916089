/*
 * Serializable base for saved payloads; SaveManager stamps both version fields on every write and
 * reads m_saveVersion back to choose converters.
 */
using System;
using UnityEngine;

namespace Rendavio
{
	[Serializable]
	public class SavableData
	{
		protected const string VersionField = "SavedVersion";
		protected const string SaveVersionField = "SaveVersion";

		[SerializeField]
		public int m_saveVersion = 0;
		[SerializeField]
		public string m_versionAtSave = "None";
	}
}
