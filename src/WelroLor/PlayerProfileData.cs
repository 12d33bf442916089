/*
 * Player profile payload that controls its own binary layout through ISerializable. GetObjectData
 * writes each field under a fixed name from Fields, and the deserializing constructor walks the
 * stored entries and assigns by name, so missing entries leave defaults and unknown ones are
 * ignored. The two version fields use the names inherited from SavableData, which is how
 * SaveManager reads m_saveVersion back for conversion.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

using UnityEngine.Serialization;

using Rendavio;

namespace WelroLor
{
	[Serializable]
	public class PlayerProfileData : SavableData, ISerializable
	{
		/// <summary>
		/// Four sets whose inner arrays start null.
		/// </summary>
		public string[][]							m_skillSets = new string[4][];
		public MightyPlayerStash					m_stash;
		public MightyResourcesPack					m_resources;
		public MightyStoryProgressionData			m_storyProgressionData;
		public MightyPlayerExperience				m_experience;
		public RewardPackCollection					m_rewardPacks = new RewardPackCollection();
		public LevelDescriptor						m_levelDescriptor;
		public LevelDescriptionData                 m_levelDescriptionData;
		public MightyPlayerTutorialProgression      m_tutorialProgression;
		public DropTableProgression 				m_dropTableProgression;
		public GachaProgression						m_gachaProgression;
		public string 								m_name; //player name
		public int									m_energyStock;
		public DateTime								m_lastEnergyRefillTime;

		/// <summary>
		/// Used for new profiles; loading goes through the SerializationInfo constructor instead.
		/// </summary>
		public PlayerProfileData()
		{
		}

		#region Serialization
		/// <summary>
		/// These strings are the on-disk entry names: changing one makes values stored under the
		/// old name be skipped, leaving the field at its default.
		/// </summary>
		private static class Fields
		{	
			public const string Skill = "Skill_Ids";
			public const string Stash = "Stash";
			public const string SkillSets = "SkillSets";
			public const string Ressources = "Ressources";
			public const string DungeonProgression = "DungeonProgression";
			public const string PlayerExperience = "PlayerExperience";
			public const string RewardPacks = "RewardPacks";
			public const string LevelDescriptor = "LevelDescriptor";
			public const string LevelDescriptionData = "LevelDescriptionData";
			public const string TutorialProgression = "TutorialProgression";
			public const string DropTableProgression = "DropTableProgression";
			public const string GachaProgression = "GachaProgression";
			public const string Name = "Name";
			public const string EnergyStock = "EnergyStock";
			public const string LastEnergyRefillTime = "LastEnergyRefillTime";
		}

		/// <summary>
		/// Declared types passed to AddValue for the object-valued entries; the string, int and
		/// DateTime entries use the overloads without a type.
		/// </summary>
		private static class Types
		{
			public static Type SkillSets = typeof(string[][]);
			public static Type Stash = typeof(MightyPlayerStash);
			public static Type Ressources = typeof(MightyResourcesPack);
			public static Type DungeonProgression = typeof(MightyStoryProgressionData);
			public static Type PlayerExperience = typeof(MightyPlayerExperience);
			public static Type RewardPacks = typeof(RewardPackCollection);
			public static Type LevelDescriptor = typeof(LevelDescriptor);
			public static Type LevelDescriptionData = typeof(LevelDescriptionData);

			public static Type TutorialProgression = typeof(MightyPlayerTutorialProgression);
			public static Type DropTableProgression = typeof(DropTableProgression);

			public static Type GachaProgression = typeof(GachaProgression);
		}

		/// <summary>
		/// The special constructor is used to deserialize values.
		/// </summary>
		public PlayerProfileData(SerializationInfo info, StreamingContext context)
		{
			// Field initializers still run in this constructor, so m_skillSets and m_rewardPacks
			// hold fresh defaults before any entry is applied.
			SerializationEntry serializationEntry;

			SerializationInfoEnumerator enumerator = info.GetEnumerator();
			while (enumerator.MoveNext())
			{
				serializationEntry = enumerator.Current;
				// Every cast needs the stored type exactly (an int entry must be a boxed int), so
				// a mismatch throws and loadSavable reports the load as failed.
				switch (serializationEntry.Name)
				{
					// VersionField holds the application version string and SaveVersionField the
					// integer save version.
					case VersionField:
						m_versionAtSave = (string)serializationEntry.Value;
						break;
					case SaveVersionField:
						m_saveVersion = (int)serializationEntry.Value;
						break;
					// A single skill list, present only in files carrying this name since
					// GetObjectData never writes it, is copied into every set, each getting its
					// own array. Entries apply in stored order, so a SkillSets entry after it
					// replaces the copies.
					case PlayerProfileData.Fields.Skill:
						List<string> skillIds = (List<string>)serializationEntry.Value;
						for(int i = 0; i < this.m_skillSets.Length; i++)
							m_skillSets[i] = skillIds.ToArray();
						break;
					case PlayerProfileData.Fields.SkillSets:
						m_skillSets = (string[][])serializationEntry.Value;
						break;
					case PlayerProfileData.Fields.Stash:
						m_stash = (MightyPlayerStash)serializationEntry.Value;
						break;
					case PlayerProfileData.Fields.Ressources:
						m_resources = (MightyResourcesPack)serializationEntry.Value;
						break;
					// The DungeonProgression name stores the story progression data.
					case PlayerProfileData.Fields.DungeonProgression:
						m_storyProgressionData = (MightyStoryProgressionData)serializationEntry.Value;
						break;
					case PlayerProfileData.Fields.PlayerExperience:
						m_experience = (MightyPlayerExperience)serializationEntry.Value;
						break;
					case PlayerProfileData.Fields.RewardPacks:
						m_rewardPacks = (RewardPackCollection)serializationEntry.Value;
						break;
					case PlayerProfileData.Fields.LevelDescriptor:
						m_levelDescriptor = (LevelDescriptor)serializationEntry.Value;
						break;
					case PlayerProfileData.Fields.LevelDescriptionData:	
						m_levelDescriptionData = (LevelDescriptionData)serializationEntry.Value;
						break;
					case PlayerProfileData.Fields.TutorialProgression:
						m_tutorialProgression = (MightyPlayerTutorialProgression)serializationEntry.Value;
						break;
					case PlayerProfileData.Fields.DropTableProgression:
						m_dropTableProgression = (DropTableProgression)serializationEntry.Value;
						break;
					case PlayerProfileData.Fields.GachaProgression:
						m_gachaProgression = (GachaProgression)serializationEntry.Value;
						break;
					case PlayerProfileData.Fields.Name:
						m_name = (string)serializationEntry.Value;
						break;
					case PlayerProfileData.Fields.EnergyStock:
						m_energyStock = (int)serializationEntry.Value;
						break;
					case PlayerProfileData.Fields.LastEnergyRefillTime:
						m_lastEnergyRefillTime = (DateTime)serializationEntry.Value;
						break;
				}
			}
		}

		/// <summary>
		/// Serialize values.
		/// </summary>
		public void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			// Written first, though the reader matches by name rather than position.
			info.AddValue(VersionField, this.m_versionAtSave);
			info.AddValue(SaveVersionField, this.m_saveVersion);
			info.AddValue(Fields.SkillSets, this.m_skillSets, Types.SkillSets);
			info.AddValue(Fields.Stash, this.m_stash, Types.Stash);
			info.AddValue(Fields.Ressources, this.m_resources, Types.Ressources);
			info.AddValue(Fields.DungeonProgression, this.m_storyProgressionData, Types.DungeonProgression);
			info.AddValue(Fields.PlayerExperience, this.m_experience, Types.PlayerExperience);
			info.AddValue(Fields.RewardPacks, this.m_rewardPacks, Types.RewardPacks);
			info.AddValue(Fields.LevelDescriptor, this.m_levelDescriptor, Types.LevelDescriptor);
			info.AddValue(Fields.LevelDescriptionData, this.m_levelDescriptionData, Types.LevelDescriptionData);
			info.AddValue(Fields.TutorialProgression, this.m_tutorialProgression, Types.TutorialProgression);
			info.AddValue(Fields.DropTableProgression, this.m_dropTableProgression, Types.DropTableProgression);
			info.AddValue(Fields.GachaProgression, this.m_gachaProgression, Types.GachaProgression);
			info.AddValue(Fields.Name, this.m_name);
			info.AddValue(Fields.EnergyStock, this.m_energyStock);
			// DateTime is written as its own value, so the constructor reads it back with a plain
			// cast.
			info.AddValue(Fields.LastEnergyRefillTime, this.m_lastEnergyRefillTime);
		}
		#endregion
	}
}
