/*
 * Serializable record of a level choice (game mode, castle, quest index, difficulty, summon), kept
 * only for player profile save data; the private constructor stops code from creating it directly.
 */
using System;
using UnityEngine;

namespace WelroLor
{
	[Serializable]
	[Obsolete("LevelDescriptor class is obsolete but kept because of the player profile save. Use LevelDescriptionData instead.", false)]
	public class LevelDescriptor
	{
		private LevelDescriptor() {}

		public GameModes				GameMode;

		// just in case
		public string					CastleId;
		public byte						QuestIndex;
		public StoryCastleDifficulty	CastleDifficulty;
		string							QuestGUID;

		public SummonData				SummonData;
		string							CastleDataGUID;
	}
}
