/*
 * Singleton that writes each Savable to its own binary file, named by the type's
 * SavableFileNameAttribute, and reads it back. Saving skips clean objects unless forced and stamps
 * the app version and current save version into the data. Loading deserializes, lets the target
 * register converters, runs every converter bucket from the file's version up to the current one,
 * hands the data to the target, and rewrites the file if it was converted. Awake must run before
 * any converter is registered.
 */
using System;
using System.IO;
using System.Reflection;
using System.Collections.Generic;
using System.Runtime.Serialization.Formatters.Binary;


using UnityEngine;

namespace Rendavio
{
	public class SaveManager : SingletonMonoBehaviour<SaveManager>
	{
        /// <summary>
        /// Each entry before Count indexes one converter bucket and Count is the current save
        /// version, so adding an entry just before Count makes its converters run for every file
        /// saved earlier.
        /// </summary>
        public enum SaveVersionIndex
        {
		    SV_0_4_1_RC7,
		    SV_0_4_1_RC7_Tutorial_1,
		    SV_0_4_1_RC7_Tutorial_2,
		    SV_0_4_1_RC7_Tutorial_3,
		    SV_0_4_1_RC7_Tutorial_4,
		    SV_0_4_1_RC7_Tutorial_5,
		    SV_0_4_1_RC7_EquipmentPresets,
		    SV_0_4_1_RC7_2H_with_OffHand,
		    SV_0_4_1_RC7_NewDailyQuests,
		    SV_0_4_1_RC7_FixGearAffixLevels,
		    SV_0_4_1_RC7_Castle_1_DungeonCount_3,
			SV_0_4_1_RC7_ResetDailyQuests,
			SV_0_4_1_RC7_ResetFreeGacha_ifCooldown,
		    SV_0_5_1_RC8_PetSystem,
			SV_0_6_0_RC2_LevelDescriptorRefacto,
			SV_0_6_1_RC2_Tutorial_Skill,
            Count
        }
        
		public delegate void ConvertSaveDelegate(SavableData source);

		private BinaryFormatter m_formater = new BinaryFormatter() { SurrogateSelector = SerializedTypeSurrogate.CreateSelector() };

		/// <summary>
		/// Outer index is a SaveVersionIndex value; null until Awake adds one empty list per
		/// bucket.
		/// </summary>
		private List<List<ConvertSaveDelegate>> m_saveConverters;
		// Only 1 SAVABLE PER TYPE

		List<Savable> m_savableList = new List<Savable>();
		List<Savable> m_savablesOnDestroy = new List<Savable>();

		protected override void Awake()
		{
			base.Awake();
			InitializeSaveConverters();
		}

		public override void OnDestroy()
		{
			// Each object refreshes its state before the forced write, so the file gets the latest
			// values.
			foreach (Savable savable in m_savablesOnDestroy)
			{
				savable.PrepareSaveOnDestroy();
				Save(savable, true);
			}
			ClearSavablesOnDestroy();
			base.OnDestroy();
		}

		public void RegisterSavable(Savable s)
		{
			m_savableList.Add(s);
		}

		public void UnregisterSavable(Savable s)
		{
			m_savableList.Remove(s);
		}

		public void RegisterSavableOnDestroy(Savable s)
		{
			m_savablesOnDestroy.Add(s);
		}

		public void ClearSavablesOnDestroy()
		{
			m_savablesOnDestroy.Clear();
		}

		public bool IsSaveExisting<T>()
		{
			// Throws if T lacks SavableFileNameAttribute, because element 0 of an empty array is
			// read.
			SavableFileNameAttribute fileNameAttribute = (SavableFileNameAttribute)(typeof(T).GetCustomAttributes(typeof(SavableFileNameAttribute), true)[0]);
			return File.Exists(fileNameAttribute.m_filePath);
		}

		/// <summary>
		/// Writes only when forced or dirty and returns whether the file existed before the write;
		/// a skipped write returns false. FileMode.Create replaces earlier content.
		/// </summary>
		public bool Save(Savable s, bool force)
		{
			bool fileExist = false;
			if(force || s.IsDirty)
			{
				SavableFileNameAttribute fileNameAttribute = (SavableFileNameAttribute)(s.GetType().GetCustomAttributes(typeof(SavableFileNameAttribute), true)[0]);
				bool fileExistBeforeSave = File.Exists(fileNameAttribute.m_filePath);
				s.OnSaveStarted(fileNameAttribute.m_filePath, fileExist);
				FileStream fs = File.Open(fileNameAttribute.m_filePath, FileMode.Create);
				SavableData objectToSave = s.GetSavableObject();
				// Stamped on the returned object itself, so both fields reach the file and
				// ConvertSave can compare them next load.
				objectToSave.m_versionAtSave = VersionAtSave;
				objectToSave.m_saveVersion = SaveVersion;
				m_formater.Serialize(fs, objectToSave);
				fs.Close();
				s.IsDirty = false;
				fileExist = fileExistBeforeSave;
				s.OnSaveEnded(fileNameAttribute.m_filePath, fileExist, objectToSave);
			}
			return fileExist;
		}

		public bool Save(Savable s)
		{
			return Save(s, false);
		}

		public void SaveAll()
		{
			for(int i = 0; i < m_savableList.Count; ++i)
			{
				Savable s = m_savableList[i];
				Save(s);
			}
		}

		string VersionAtSave { get { return Application.version; } }
		/// <summary>
		/// 16 with the current enum: a file stamped 14 runs buckets 14 and 15 on load.
		/// </summary>
		int SaveVersion { get { return (int)SaveVersionIndex.Count; } }

		/// <summary>
		/// Load a savable and return whether it was successful or not.
		/// </summary>
		/// <typeparam name="T">The savable to load (must be like PlayerX for a data class PlayerXData).</typeparam>
		/// <param name="target">The object to setup after loading.</param>
		/// <returns>true if the object was loaded, false otherwise.</returns>
		public bool loadSavable<T>(T target) where T : Savable, new()
		{
			bool loadSuccess = true;
			bool needSave = false;
			SavableFileNameAttribute fileNameAttribute = (SavableFileNameAttribute)(typeof(T).GetCustomAttributes(typeof(SavableFileNameAttribute), true)[0]);
			if (File.Exists(fileNameAttribute.m_filePath))
			{
				FileStream fs = File.Open(fileNameAttribute.m_filePath, FileMode.Open);
				try
				{ 
					SavableData data = (SavableData)m_formater.Deserialize(fs);
					// Converters from an earlier load are dropped first, so only the target's
					// registrations run.
					ClearSaveConverters();
					target.RegisterSaveConverters(this);
					needSave = ConvertSave(data);
					// Cleared before setup, so a setup that marks the object dirty keeps that
					// flag.
					target.IsDirty = false;
					target.SetupFromSavableObject(data);
				}
				catch (Exception)
				{
					// Any exception while deserializing, converting or setting up lands here and
					// only sets the result to false.
					loadSuccess = false; //Allow the caller to handle error (e.g: corrupted save/data).
				}
				finally
				{
					fs.Close();
				}
			}
			else
			{
				// No file yet: the object builds defaults and stays dirty, so the next SaveAll
				// writes it.
				target.SetupFirstTime();
				target.IsDirty = true;
			}

			// Rewrites a converted file with the current version so its converters don't run
			// again.
			if (needSave)
			{
				Save(target, true);
			}

			return loadSuccess;
		}

		void InitializeSaveConverters()
		{
			m_saveConverters = new List<List<ConvertSaveDelegate>>((int)SaveVersionIndex.Count);
			int count = (int)SaveVersionIndex.Count;
			for (int i = 0; i < count; ++i)
			{
				m_saveConverters.Add(new List<ConvertSaveDelegate>());
			}
		}

		public void RegisterSaveConverter(SaveVersionIndex saveVersionIndex, ConvertSaveDelegate convertSaveDelegate)
		{
			m_saveConverters[(int)saveVersionIndex].Add(convertSaveDelegate);
		}

		void ClearSaveConverters()
		{
			if (null != m_saveConverters)
			{
				for(int i = 0, iCount = m_saveConverters.Count ; i < iCount ; ++i)
				{
					m_saveConverters[i].Clear();
				}
			}
		}

		bool ConvertSave(SavableData source)
		{
			int fromVersion = source.m_saveVersion;
			int toVersion = SaveVersion;

			if (fromVersion == toVersion)
            {
				return false;
            }

			// Buckets run in version order, each bucket's converters in registration order, all
			// changing source in place. A file stamped above the current version runs none yet
			// still returns true.
			for (int i = fromVersion; i < toVersion; ++i)
			{
				List<ConvertSaveDelegate> convertActions = m_saveConverters[i];
				for(int j = 0, jCount = convertActions.Count ; j < jCount ; ++j)
				{
					convertActions[j](source);
				}
			}
			ClearSaveConverters();

			return true;
		}
	}
}
