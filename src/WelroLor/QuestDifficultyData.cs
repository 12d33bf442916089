namespace WelroLor
{
	/// <summary>
	/// Data of a quest for one difficulty.
	/// </summary>
	[System.Serializable]
	public class QuestDifficultyData
	{
		public uint Metascore;
		public int DifficultyLevel;
		public MightyDropDefinition[] DropDefinitions;
		public string[] BestGearDrops;
		public string[] BestMaterialDrops;
		public SerializedDrop[] ObjectiveRewards;
		/// <summary>
		/// Energy spent per run at this difficulty; defaults to 5.
		/// </summary>
		public int EnergyCost = 5;
	}
}
