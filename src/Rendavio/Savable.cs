/*
 * Base contract for objects SaveManager persists: it pulls a SavableData snapshot to write, pushes
 * a loaded one back, and calls the virtual hooks around first setup, saving, destruction and
 * version conversion.
 */
using System;
using UnityEngine;
using UnityEngine.Serialization;

namespace Rendavio
{
	public abstract class Savable : ISaveConverter
	{
		[NonSerialized]
		private bool m_isDirty = true;
		public bool IsDirty { get { return m_isDirty; } set { m_isDirty = value; } }

		#region Savable

		public abstract SavableData GetSavableObject();
		public abstract void SetupFromSavableObject(SavableData source);

		public virtual void SetupFirstTime() {}
		public virtual void PrepareSaveOnDestroy() {}

		public virtual void OnSaveStarted(string path, bool fileExist) { }
		public virtual void OnSaveEnded(string path, bool fileExist, SavableData objectToSave) { }

		#endregion Savable
		#region ISaveConverter
		public virtual void RegisterSaveConverters(SaveManager saveManager)
		{
		}
		#endregion
	}
}
