/*
 * Configuration asset, loaded from Resources, holding a list of time-limited events of differing
 * types. The list itself is not serialized. Instead, the serialization callbacks copy its entries
 * into typed lists in m_serializable before saving and rebuild the list from them after loading.
 */
namespace WelroLor
{
	using System;
	using System.Collections.Generic;   
	using UnityEngine;
   
	[Serializable()]
	public class TimeLimitedEventConfiguration : ScriptableObject, ISerializationCallbackReceiver
	{
		public const string CONFIGURATION_PATH_RESOURCES = "Data/TimeLimitedEvent/TimeLimitedEventConfiguration";
		public const string CONFIGURATION_PATH_ASSETS = "Assets/Resources/Data/TimeLimitedEvent/TimeLimitedEventConfiguration.asset";

		[NonSerialized]
		public List<TimeLimitedEventData> TimeLimitedEventsData;

		[SerializeField]
		private TimeLimitedEventConfigurationSerializable m_serializable;

		private const string SERIALIZATION_CLASS_DAILY_LIMITED_CASTLE_DATA = "DailyLimitedCastleData";

		public void OnBeforeSerialize()
		{
			m_serializable = new TimeLimitedEventConfigurationSerializable();
			foreach (var timeLimitedEventData in TimeLimitedEventsData)
			{
				// Entries are matched by exact runtime type name, so only DailyLimitedCastleData
				// is kept; any other type, including a subclass with another name, is dropped on
				// save.
				switch (timeLimitedEventData.GetType().Name)
				{
					case SERIALIZATION_CLASS_DAILY_LIMITED_CASTLE_DATA:
						m_serializable.DailyLimitedCastlesData.Add(timeLimitedEventData as DailyLimitedCastleData);
						break;
					default:
						break;
				}
			}
		}

		/// <summary>
		/// Reuses the existing list when there is one, clearing it so repeated deserialization does
		/// not duplicate entries.
		/// </summary>
		public virtual void OnAfterDeserialize()
		{
			if (TimeLimitedEventsData == null)
			{
				TimeLimitedEventsData = new List<TimeLimitedEventData>();
			}
			TimeLimitedEventsData.Clear();

			foreach (var timeLimitedEventData in m_serializable.DailyLimitedCastlesData)
			{
				TimeLimitedEventsData.Add(timeLimitedEventData);
			}
		}

		/// <summary>
		/// The path is relative to a Resources folder and has no extension; Load returns null when
		/// no asset is found there.
		/// </summary>
		public static TimeLimitedEventConfiguration Load()
		{
			var configuration = Resources.Load<TimeLimitedEventConfiguration>(CONFIGURATION_PATH_RESOURCES);
			return configuration;
		}
	}

	[Serializable()]
	public class TimeLimitedEventConfigurationSerializable
	{
		public List<DailyLimitedCastleData> DailyLimitedCastlesData;

		public TimeLimitedEventConfigurationSerializable()
		{
			DailyLimitedCastlesData = new List<DailyLimitedCastleData>();
		}
	}
}
