/*
 * Keeps a player's owned gear and pets together with per-element equipment presets. m_stuffSets
 * holds one equipped-gear array per GearElement, m_petSets one pet choice per element, and
 * m_stashedGear the owned gear list. The current preset picks which array EquippedStuff reads and
 * writes, and slot lookups turn a GearSlot into array index slot value minus one. Optimization
 * scans the stash per slot for the highest Metascore and either equips it or only reports it.
 * Named-entry serialization and registered converters load and upgrade older saved profiles.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Rendavio;
using UnityEngine;

namespace WelroLor
{
	[Serializable]
	public class MightyPlayerStash : ISerializable, ISaveConverter
	{
		/// <summary>
		/// Only IsFull compares against this limit; AddStuffToStash and OnUnlockEquipmentPreset add
		/// gear without checking it.
		/// </summary>
		public const int MightyStashMaxSize = 150;

		public MightyPlayerStash() { }

		/// <summary>
		/// Entries are read by name in any order, and unknown names are ignored. Fields missing
		/// from the data keep the objects created by their initializers, which run before this
		/// body. The m_equippedStuff entry uses an older single-set layout, so it lands in the
		/// Neutral set of the already-created m_stuffSets.
		/// </summary>
		public MightyPlayerStash(SerializationInfo info, StreamingContext context)
		{
			SerializationInfoEnumerator serializationInfoEnum = info.GetEnumerator();

			while (serializationInfoEnum.MoveNext())
			{
				SerializationEntry serializationEntry = serializationInfoEnum.Current;
				switch (serializationEntry.Name)
				{
				case "m_equipmentPreset":
					m_equipmentPreset = (GearElement)serializationEntry.Value;
					break;
				case "m_equippedStuff":
					// Note : Legacy save data !
					m_stuffSets.Neutral = (Gear[])serializationEntry.Value;
					break;
				case "m_stuffSets":
					m_stuffSets = (MightyStuffSets)serializationEntry.Value;
					break;
				case "m_stashedGear":
					m_stashedGear = (List<Gear>)serializationEntry.Value;
					break;

				case "m_petSets":
					m_petSets = (MightyPetSets)serializationEntry.Value;
					break;
				case "m_stashedPets":
					m_stashedPets = (List<Pet>)serializationEntry.Value;
					break;

				default:
					break;
				}
			}
		}

		public int StashSize { get { return MightyStashMaxSize; } }
		public GearElement EquipmentPreset { get { return m_equipmentPreset; } }

		/// <summary>
		/// GetSet hands back the stored array itself, so the index writes in EquipStuff and
		/// UnequipStuff change the current preset's set in place.
		/// </summary>
		private Gear[] EquippedStuff
		{
			get { return m_stuffSets.GetSet(EquipmentPreset); }
		}

		public Gear GetEquippedGearByPreset(GearSlot slot, GearElement preset)
		{
			// GearSlot values map to array index value minus one, so slot value 1 reads index 0.
			return m_stuffSets.GetSet(preset)[(int)slot - 1];
		}

		public Pet EquippedPet
		{
			get { return m_petSets.Get(EquipmentPreset); }
		}
		public Pet GetEquippedPetByPreset(GearElement preset)
		{
			return m_petSets.Get(preset);
		}

		public List<Gear> StashedGear { get { return m_stashedGear; } }
		public List<Pet> StashedPets { get { return m_stashedPets; } }

		/// <summary>
		/// Counts all of m_stashedGear against MightyStashMaxSize; pets are not counted.
		/// </summary>
		public bool IsFull { get { return StashedGear.Count >= StashSize; } }
		public int StashCount { get { return m_stashedGear.Count; } }

		/// <summary>
		/// Discovery is checked on the player profile held by MightyGlobalData. An undiscovered
		/// element leaves the preset unchanged and returns false.
		/// </summary>
		public bool SetEquipmentPreset(GearElement element)
		{
			var profile = MightyGlobalData.Instance.PlayerProfile;
			bool success = profile.HasDiscoveredElement(element);

			if (success)
			{
				m_equipmentPreset = element;

				return true;
			}

			return false;
		}

		/// <summary>
		/// Seeds the unlocked element's preset from a default stash, which is read from the global
		/// default profile when none is passed. The array is cloned so later slot writes do not
		/// change the default stash's set. Each non-null gear in it is also added to m_stashedGear
		/// with fresh scores, so the stash queries can find it.
		/// </summary>
		public void OnUnlockEquipmentPreset(GearElement element, MightyPlayerStash defaultStash = null)
		{
			if (defaultStash == null)
			{
				defaultStash = MightyGlobalData.Instance.DefaultProfileData.GetComponent<DefaultPlayerProfileHolder>().PlayerProfile.Stash;
			}

			var neutralSet = (Gear[])defaultStash.m_stuffSets.GetSet(element).Clone();
			m_stuffSets.ReplaceSet(element, neutralSet);

			foreach (var gear in neutralSet)
			{
				if (gear == null)
				{
					continue;
				}
				m_stashedGear.Add(gear);

				gear.UpdateGearScores();
			}

			// Pets -> unlock for all sets by default.
			m_petSets.ReplaceSet(element, m_petSets.Neutral);
		}

		public void AddStuffToStash(Gear gear)
		{
			gear.UpdateGearScores();
			m_stashedGear.Add(gear);
		}
		public void RemoveStuffFromStash(Gear gearDescription)
		{
			m_stashedGear.Remove(gearDescription);
		}

		/// <summary>
		/// An item passes when filtering is off, when the filter is Neutral, or when its Element
		/// equals the filter. For example, filter Fire keeps only Fire gear, while filter Neutral
		/// lets every element through.
		/// </summary>
		private void _AppendStashedGears(GearType gt, List<Gear> gearList, GearElement elementFilter, bool filteredByCurrentPreset = true)
		{
			foreach (var eachGear in m_stashedGear)
			{
				if (eachGear.EquipmentType == gt)
				{
					bool matchFilter = !filteredByCurrentPreset || elementFilter == GearElement.Neutral || eachGear.Element == elementFilter;
					if (matchFilter)
					{
						gearList.Add(eachGear);
					}
				}
			}
		}
		/// <summary>
		/// Sums Metascore over the current preset's slots and skips empty ones, so an empty preset
		/// scores 0.
		/// </summary>
		public float GetEquippedGearMetascore()
		{
			float totalGearScore = 0.0f;
			for (int i = 0; i < this.EquippedStuff.Length; ++i)
			{
				Gear gear = this.EquippedStuff[i];
				if (gear != null)
				{
					totalGearScore += gear.Metascore;
				}
			}

			return totalGearScore;
		}
		public List<Gear> GetStashedGears(GearType gt, GearElement elementFilter)
		{
			var ret = new List<Gear>();
			_AppendStashedGears(gt, ret, elementFilter, true);

			return ret;
		}

		public List<Gear> GetStashedGears(GearSlot slot, GearElement elementFilter, bool filteredByCurrentPreset = true)
		{
			var ret = new List<Gear>();
			_GetStashedGears(slot, ret, elementFilter, filteredByCurrentPreset);

			return ret;
		}
		private void _GetStashedGears(GearSlot slot, List<Gear> result, GearElement elementFilter, bool filteredByCurrentPreset = true)
		{
			foreach (var eachGear in m_stashedGear)
			{
				if (eachGear.GearSlot == slot)
				{
					bool matchFilter = !filteredByCurrentPreset || elementFilter == GearElement.Neutral || eachGear.Element == elementFilter;
					if (matchFilter)
					{
						result.Add(eachGear);
					}
				}
			}
		}

		public bool IsStuffEquipped(Gear gear, bool currentPreset = true)
		{
			int index = (int)gear.GearSlot - 1;
			if (currentPreset)
			{
				Gear currentPresetGear = EquippedStuff[index];

				return currentPresetGear == gear;
			}

			for (int i = 0; i < (int)GearElement.Count; ++i)
			{
				var allPresetStuffs = m_stuffSets.GetSet((GearElement)i);
				Gear presetGear = allPresetStuffs[index];

				if (presetGear == gear)
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Returns true when the stash holds a strictly higher Metascore for this slot than the
		/// current preset's equipped item, or when the slot is empty and the stash has any matching
		/// gear. An equal score gives false.
		/// </summary>
		public bool IsBetterStuffEquipped(GearSlot slot)
		{
			Gear equippedGear = GetEquippedGear(slot);
			Gear bestGear = this.GetBestGearFromStash(slot, EquipmentPreset, null);

			if (equippedGear == null)
			{
				return bestGear != null;
			}
			if (bestGear == null)
			{
				return false;
			}

			return equippedGear.Metascore < bestGear.Metascore;
		}

		public Gear GetEquippedGear(GearSlot slot)
		{
			int index = (int)slot - 1;
			Gear gear = EquippedStuff[index];

			return gear;
		}

		/// <summary>
		/// Expects the slot to hold gear, since its Metascore and Stats are read without a null
		/// check.
		/// </summary>
		public void GetEquippedMetascoreAndStats(
			GearSlot slot,
			out float metascore,
			ref StatsComponent stats
		)
		{
			int index = (int)slot - 1;
			Gear gear = EquippedStuff[index];
			metascore = gear.Metascore;
			stats.Reset(gear.Stats);
		}

		/// <summary>
		/// A do-nothing action lets _Optimize run as a pure check, so HasAnyBetterUnequippedGear
		/// changes nothing.
		/// </summary>
		static BestGearAction s_noActionOnBestGear = (Gear gear) => { };

		public bool HasAnyBetterUnequippedGear()
		{
			return _Optimize(s_noActionOnBestGear);
		}

		public void CloneEquippedStuff(out Gear[] equippedStuff)
		{
			equippedStuff = EquippedStuff.Clone() as Gear[];
		}

		/// <summary>
		/// Equipping the item already in its slot returns early with no tracking event. Otherwise
		/// the old item is cleared, the new one is written into the current preset's array, and the
		/// gear stays in m_stashedGear.
		/// </summary>
		public void EquipStuff(Gear gear, bool optimized = false)
		{
			int index = (int)gear.GearSlot - 1;
			var currentlyEquippedGear = EquippedStuff[index];

			if (gear == currentlyEquippedGear)
			{
				return;
			}

			if (currentlyEquippedGear != null)
			{
				UnequipStuff(currentlyEquippedGear);
			}
			EquippedStuff[index] = gear;

			// Track.
			MightyTrackingManager.GearEquipEvent(gear.GetTrackingData(), optimized ? "optimize" : "manual");
		}

		private void EquipOptimizedStuff(Gear gear)
		{
			this.EquipStuff(gear, true);
		}

		public void UnequipStuff(Gear gear)
		{
			int index = (int)gear.GearSlot - 1;
			Gear oldGear = EquippedStuff[index];

			EquippedStuff[index] = null;
		}

		public void UpdateAllGears()
		{
			foreach (Gear gear in m_stashedGear)
			{
				gear.UpdateGearScores();
			}
		}

		public bool OptimizeEquipedStuff()
		{
			return _Optimize(new BestGearAction(this.EquipOptimizedStuff));
		}

		/// <summary>
		/// Walks every slot from Helmet up to but not including GearSlots. It compares the equipped
		/// Metascore, counted as 0 for an empty slot, with the best filtered stash item. The action
		/// runs only on a strict improvement: equipped 120 against a stash best of 135 triggers it,
		/// 120 against 120 does not. One list is reused for all slots because GetBestGearFromStash
		/// clears it on each call.
		/// </summary>
		private bool _Optimize(BestGearAction bestGearAction)
		{
			bool isOptimized = false;
			var gearList = new List<Gear>();
			for (GearSlot gs = GearSlot.Helmet; gs < GearSlot.GearSlots; ++gs)
			{
				Gear equippedGear = GetEquippedGear(gs);
				Gear bestGearFromStash = GetBestGearFromStash(gs, EquipmentPreset, gearList);

				float equippedGearScore = equippedGear != null ? equippedGear.Metascore : 0.0f;
				float bestGearFromStashScore = bestGearFromStash != null ? bestGearFromStash.Metascore : 0.0f;

				if (bestGearFromStashScore > equippedGearScore)
				{
					bestGearAction(bestGearFromStash);
					isOptimized = true;
				}
			}

			return isOptimized;
		}

		/// <summary>
		/// Collects stash gear for every type from gearTypeMin through gearTypeMax inclusive,
		/// filtered by element, and returns the highest Metascore. A list that is passed in is
		/// cleared and refilled, so callers can reuse it.
		/// </summary>
		public Gear GetBestGearFromStash(GearType gearTypeMin, GearType gearTypeMax, GearElement elementFilter, List<Gear> gearList = null)
		{
			if (gearList == null)
			{
				gearList = new List<Gear>();
			}
			else
			{
				gearList.Clear();
			}

			for (GearType gt = gearTypeMin; gt <= gearTypeMax; ++gt)
			{
				_AppendStashedGears(gt, gearList, elementFilter);
			}

			return _GetBestGearFromList(gearList);
		}

		public Gear GetBestGearFromStash(GearSlot gs, GearElement elementFilter, List<Gear> gearList = null)
		{
			if (gearList == null)
			{
				gearList = new List<Gear>();
			}
			else
			{
				gearList.Clear();
			}

			_GetStashedGears(gs, gearList, elementFilter);

			return _GetBestGearFromList(gearList);
		}

		/// <summary>
		/// The strict comparison keeps the first of equal scores, and an empty list gives null.
		/// </summary>
		private static Gear _GetBestGearFromList(List<Gear> gearList)
		{
			Gear bestGear = null;
			foreach (Gear gear in gearList)
			{
				if (bestGear == null || gear.Metascore > bestGear.Metascore)
				{
					bestGear = gear;
				}
			}

			return bestGear;
		}

		public void AddPetToStash(Pet pet)
		{
			m_stashedPets.Add(pet);
		}
		public void RemovePetFromStash(Pet pet)
		{
			m_stashedPets.Remove(pet);
		}
		/// <summary>
		/// With currentPreset false, every element's pet choice is checked, so a pet set in any
		/// preset counts as equipped.
		/// </summary>
		public bool IsPetEquipped(Pet pet, bool currentPreset = true)
		{
			if (currentPreset)
			{
				var equippedPet = EquippedPet;

				return equippedPet == pet;
			}

			for (int i = 0; i < (int)GearElement.Count; ++i)
			{
				var presetPet = m_petSets.Get((GearElement)i);

				if (presetPet == pet)
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Only the current preset's pet changes; m_stashedPets is not touched.
		/// </summary>
		public void EquipPet(Pet pet)
		{
			m_petSets.Set(m_equipmentPreset, pet);
		}

		/// <summary>
		/// Writes the same names the deserialization constructor reads. The legacy m_equippedStuff
		/// entry is never written, so a resaved profile keeps only m_stuffSets.
		/// </summary>
		void ISerializable.GetObjectData(SerializationInfo info, StreamingContext context)
		{
			info.AddValue("m_equipmentPreset", m_equipmentPreset);
			info.AddValue("m_stuffSets", m_stuffSets, typeof(MightyStuffSets));
			info.AddValue("m_stashedGear", m_stashedGear, typeof(List<Gear>));

			info.AddValue("m_petSets", m_petSets, typeof(MightyPetSets));
			info.AddValue("m_stashedPets", m_stashedPets, typeof(List<Pet>));
		}

		[SerializeField] private GearElement m_equipmentPreset;
		[SerializeField] private MightyStuffSets m_stuffSets = new MightyStuffSets();
		[SerializeField] private MightyPetSets m_petSets = new MightyPetSets();

		[SerializeField] private List<Gear> m_stashedGear = new List<Gear>();
		[SerializeField] private List<Pet> m_stashedPets = new List<Pet>();

		// ISaveConverter implementation :
		void ISaveConverter.RegisterSaveConverters(SaveManager saveManager)
		{
			// Each converter is keyed to a save version index, and SaveManager decides when it
			// runs on older profile data.
			saveManager.RegisterSaveConverter(
				SaveManager.SaveVersionIndex.SV_0_4_1_RC7_EquipmentPresets,
				ConvertSaveTo_0_4_1_RC7_EquipmentPresets);
			saveManager.RegisterSaveConverter(
				SaveManager.SaveVersionIndex.SV_0_4_1_RC7_2H_with_OffHand,
				ConvertSaveTo_0_4_1_RC7_2H_with_OffHand);
			saveManager.RegisterSaveConverter(
				SaveManager.SaveVersionIndex.SV_0_4_1_RC7_FixGearAffixLevels,
				ConvertSaveTo_SV_0_4_1_RC7_FixGearAffixLevels
			);
			saveManager.RegisterSaveConverter(
				SaveManager.SaveVersionIndex.SV_0_5_1_RC8_PetSystem,
				ConvertSaveTo_SV_0_5_1_RC8_PetSystem
			);
		}

		/// <summary>
		/// The loop starts at GearElement.Fire and runs up to Count. Each discovered element in
		/// that range has its preset seeded on the save's own stash, and one default stash lookup
		/// is shared across all of them.
		/// </summary>
		private void ConvertSaveTo_0_4_1_RC7_EquipmentPresets(SavableData source)
		{
			var PlayerProfileSaveData = (PlayerProfileData)source;
			var globalData = MightyGlobalData.Instance;

			bool[] unlockedElements = MightyPlayerProfile.ComputeElementsDiscovered(PlayerProfileSaveData.m_storyProgressionData);
			var defaultStash = globalData.DefaultProfileData.GetComponent<DefaultPlayerProfileHolder>().PlayerProfile.Stash;

			for (int i = (int)GearElement.Fire; i < (int)GearElement.Count; ++i)
			{
				if (!unlockedElements[i])
				{
					// this element isn't discovered, no need to propagate it
					continue;
				}

				PlayerProfileSaveData.m_stash.OnUnlockEquipmentPreset((GearElement)i, defaultStash);
			}
		}

		/// <summary>
		/// Temporarily switches the preset so GetEquippedGear and EquipStuff act on each element,
		/// then restores it. SetEquipmentPreset checks the live global profile, not the save being
		/// converted. The off-hand slot stays empty if the stash holds no off-hand gear.
		/// </summary>
		private static void ConvertSaveTo_0_4_1_RC7_2H_with_OffHand(SavableData source)
		{
			var PlayerProfileSaveData = (PlayerProfileData)source;
			var stash = PlayerProfileSaveData.m_stash;

			bool[] unlockedElements = MightyPlayerProfile.ComputeElementsDiscovered(PlayerProfileSaveData.m_storyProgressionData);
			var initialPreset = stash.EquipmentPreset;

			for (GearElement elem = GearElement.Neutral; elem < GearElement.Count; ++elem)
			{
				if (!unlockedElements[(int)elem])
				{
					continue;
				}

				stash.SetEquipmentPreset(elem);

				// 1) make sure we have an offhand equipped
				if (stash.GetEquippedGear(GearSlot.OffHand) == null)
				{
					var offHandGear = stash.GetBestGearFromStash(GearSlot.OffHand, stash.EquipmentPreset);
					if (offHandGear != null)
					{
						stash.EquipStuff(offHandGear);
					}
				}
			}

			stash.SetEquipmentPreset(initialPreset);
		}

		/// <summary>
		/// Gear with an empty affix GUID has both affix levels set to 0 and its scores recomputed.
		/// StashedGear is the whole list whatever the preset, so later passes find those levels
		/// already at 0 and skip them.
		/// </summary>
		private void ConvertSaveTo_SV_0_4_1_RC7_FixGearAffixLevels(SavableData source)
		{
			var PlayerProfileSaveData = (PlayerProfileData)source;
			var stash = PlayerProfileSaveData.m_stash;

			bool[] unlockedElements = MightyPlayerProfile.ComputeElementsDiscovered(PlayerProfileSaveData.m_storyProgressionData);
			var initialPreset = stash.EquipmentPreset;

			for (GearElement elem = GearElement.Neutral; elem < GearElement.Count; ++elem)
			{
				if (!unlockedElements[(int)elem])
				{
					continue;
				}

				stash.SetEquipmentPreset(elem);

				foreach (var gear in stash.StashedGear)
				{
					if (string.IsNullOrEmpty(gear.AffixGUID))
					{
						if (gear.AffixLevel > 0 || gear.AffixLevelMax > 0)
						{
							gear.AffixLevel = 0;
							gear.AffixLevelMax = 0;

							gear.UpdateGearScores();
						}
					}
				}
			}

			stash.SetEquipmentPreset(initialPreset);
		}
		/// <summary>
		/// Gives each discovered element, Neutral included, the default profile's Neutral pet set,
		/// which is read once before the loop.
		/// </summary>
		private void ConvertSaveTo_SV_0_5_1_RC8_PetSystem(SavableData source)
		{
			var PlayerProfileSaveData = (PlayerProfileData)source;
			var globalData = MightyGlobalData.Instance;

			bool[] unlockedElements = MightyPlayerProfile.ComputeElementsDiscovered(PlayerProfileSaveData.m_storyProgressionData);
			var defaultStash = globalData.DefaultProfileData.GetComponent<DefaultPlayerProfileHolder>().PlayerProfile.Stash;
			var neutralPets = defaultStash.m_petSets.Neutral;

			for (int i = (int)GearElement.Neutral; i < (int)GearElement.Count; ++i)
			{
				if (!unlockedElements[i])
				{
					// this element isn't discovered, no need to propagate its pets.
					continue;
				}

				PlayerProfileSaveData.m_stash.m_petSets.ReplaceSet((GearElement)i, neutralPets);
			}
		}

		/// <summary>
		/// This is the per-slot action _Optimize calls, either equipping the gear or doing nothing.
		/// </summary>
		private delegate void BestGearAction(Gear gear);
	}
}
