/*
 * Groups four arrays, one for each of the Neutral, Fire, Nature and Ice elements, behind get and
 * replace calls keyed by GearElement. The subclasses fix the element type and allocate all four
 * arrays at their own SetCount.
 */
using System;

namespace WelroLor
{
	/// <summary>
	/// Class to make quick access to groups (sets) of object in WelroLor.
	/// </summary>
	[Serializable]
	public class MightySet<T>
	{
		public static int SetCount = 3;

		public MightySet() { }

		/// <summary>
		/// Returns the stored array rather than a copy, so writes through it change the set. Any
		/// element other than the four throws ArgumentOutOfRangeException.
		/// </summary>
		public T[] GetSet(GearElement element)
		{
			T[] set = null;

			switch (element)
			{
				case GearElement.Neutral:
					set = this.Neutral;
					break;
				case GearElement.Fire:
					set = this.Fire;
					break;
				case GearElement.Nature:
					set = this.Nature;
					break;
				case GearElement.Ice:
					set = this.Ice;
					break;
				default:
					throw new ArgumentOutOfRangeException("Couldn't find set for element " + element.ToString());
			}
			return set;
		}

		/// <summary>
		/// Stores the given array reference as is.
		/// </summary>
		public void ReplaceSet(GearElement element, T[] set)
		{
			switch (element)
			{
				case GearElement.Neutral:
					this.Neutral = set;
					break;
				case GearElement.Fire:
					this.Fire = set;
					break;
				case GearElement.Nature:
					this.Nature = set;
					break;
				case GearElement.Ice:
					this.Ice = set;
					break;
				default:
					throw new ArgumentOutOfRangeException("Couldn't find GearElement " + element.ToString());
			}
		}

		/// <summary>
		/// Sets every entry to its default value but keeps the arrays, so all four must already be
		/// allocated, as the subclass constructors do.
		/// </summary>
		public void Clear()
		{
			System.Array.Clear(Neutral, 0, Neutral.Length);
			System.Array.Clear(Fire, 0, Fire.Length);
			System.Array.Clear(Ice, 0, Ice.Length);
			System.Array.Clear(Nature, 0, Nature.Length);
		}

		public T[] Neutral;
		public T[] Fire;
		public T[] Ice;
		public T[] Nature;
	}

	/// <summary>
	/// Just a small wrapper to get referenced types.
	/// </summary>
	[Serializable]
	public class MightySkillSets : MightySet<SkillData>
	{
		/// <summary>
		/// Each skill array is sized from this value, three entries per element.
		/// </summary>
		public static new int SetCount = 3;

		public MightySkillSets()
		{
			this.Neutral = new SkillData[MightySkillSets.SetCount];
			this.Fire = new SkillData[MightySkillSets.SetCount];
			this.Ice = new SkillData[MightySkillSets.SetCount];
			this.Nature = new SkillData[MightySkillSets.SetCount];
		}
	}

	/// <summary>
	/// Just a small wrapper to get referenced types.
	/// </summary>
	[Serializable]
	public class MightyStuffSets : MightySet<Gear>
	{
		/// <summary>
		/// Eight entries per element; MightyPlayerStash maps a GearSlot to index slot value minus
		/// one within these arrays.
		/// </summary>
		public static new int SetCount = 8;

		public MightyStuffSets()
		{
			this.Neutral = new Gear[MightyStuffSets.SetCount];
			this.Fire = new Gear[MightyStuffSets.SetCount];
			this.Ice = new Gear[MightyStuffSets.SetCount];
			this.Nature = new Gear[MightyStuffSets.SetCount];
		}
	}
}
