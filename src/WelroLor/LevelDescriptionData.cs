using System;

namespace WelroLor
{
	/// <summary>
	/// Describes the level to play: castle, quest index, game mode, difficulty and heal potions.
	/// Saved in the player profile. The default value (never built through the full constructor)
	/// is not Initialized and stands for "no level".
	/// </summary>
	[Serializable]
	public struct LevelDescriptionData : IEquatable<LevelDescriptionData>
	{
		public GameModes				GameMode;
		public string					CastleID;
		public byte						QuestIndex;
		public StoryCastleDifficulty	CastleDifficulty;
		public HealPotionData			HealPotionData;
		public bool						Initialized;

		public LevelDescriptionData(string castleId, byte questIndex, GameModes gameMode, HealPotionData healPotionData, StoryCastleDifficulty castleDifficulty)
		{
			GameMode			= gameMode;
			CastleID			= castleId;
			QuestIndex			= questIndex;
			CastleDifficulty	= castleDifficulty;
			HealPotionData		= healPotionData;
			Initialized			= true;
		}

		/// <summary>
		/// Names the level (castle and quest), e.g. for tracking.
		/// </summary>
		public string LevelID
		{
			get
			{
				if (!Initialized)
					return string.Empty;
				return CastleID + "_" + QuestIndex.ToString();
			}
		}

		public CastleData GetCastleData()
		{
			if (!Initialized || string.IsNullOrEmpty(CastleID))
				return null;
			return (CastleData)MightyDatabase<string, string, MightyScriptableObject>.GetAsset(CastleID, MightyAssetDatabase.c_objectResourcePath);
		}

		/// <summary>
		/// Null when there is no level or its castle cannot be found.
		/// </summary>
		public QuestData GetQuestData()
		{
			CastleData castle = GetCastleData();
			if (castle == null || castle.Quests == null || castle.Quests.Count <= QuestIndex)
				return null;
			return castle.GetQuest(QuestIndex);
		}

		/// <summary>
		/// Loads the quest's on-demand assets (dungeon, preset variation).
		/// </summary>
		public void LoadQuest()
		{
			QuestData quest = GetQuestData();
			if (quest != null)
				quest.Load();
		}

		public void UnloadQuest()
		{
			QuestData quest = GetQuestData();
			if (quest != null)
				quest.Unload();
		}

		public bool Equals(LevelDescriptionData other)
		{
			return Initialized == other.Initialized
				&& GameMode == other.GameMode
				&& string.Equals(CastleID, other.CastleID)
				&& QuestIndex == other.QuestIndex
				&& CastleDifficulty == other.CastleDifficulty;
		}

		public override bool Equals(object obj)
		{
			return obj is LevelDescriptionData && Equals((LevelDescriptionData)obj);
		}

		public override int GetHashCode()
		{
			return HashCode.Combine(Initialized, GameMode, CastleID, QuestIndex, CastleDifficulty);
		}

		public static bool operator ==(LevelDescriptionData a, LevelDescriptionData b)
		{
			return a.Equals(b);
		}

		public static bool operator !=(LevelDescriptionData a, LevelDescriptionData b)
		{
			return !a.Equals(b);
		}
	}
}
