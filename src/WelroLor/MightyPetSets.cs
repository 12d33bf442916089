using System;

namespace WelroLor
{
	/// <summary>
	/// The pet of each element's equipment preset: a MightySet holding one pet per element.
	/// </summary>
	[Serializable]
	public class MightyPetSets : MightySet<Pet>
	{
		public static new int SetCount = 1;

		public MightyPetSets()
		{
			this.Neutral = new Pet[MightyPetSets.SetCount];
			this.Fire = new Pet[MightyPetSets.SetCount];
			this.Ice = new Pet[MightyPetSets.SetCount];
			this.Nature = new Pet[MightyPetSets.SetCount];
		}

		public Pet Get(GearElement element)
		{
			return GetSet(element)[0];
		}

		/// <summary>
		/// Gives the element its own array, since ReplaceSet may have made presets share one.
		/// </summary>
		public void Set(GearElement element, Pet pet)
		{
			ReplaceSet(element, new Pet[] { pet });
		}
	}
}
