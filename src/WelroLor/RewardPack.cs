/*
 * Serializable record of rewards gathered from one source: experience, gear and material drops and
 * a resource pack, plus an emptiness flag and four unserialized lists of watchers. Gathering
 * routes each Drop by its DropType into a list or a total and then notifies the matching watchers,
 * and registering a watcher replays the current state to it at once. Clear empties the rewards but
 * keeps the source id, seed and watchers.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

namespace WelroLor
{
	[Serializable]
	public class RewardPack
	{
		[SerializeField]
		public uint Experience;
		[SerializeField]
		public string m_rewardSourceGUID;
		[SerializeField]
		public int RngSeed;
    	[SerializeField]
    	public List<GearDrop> GearDrops = new List<GearDrop>();
        [SerializeField]
        public List<MaterialDrop> MaterialDrops = new List<MaterialDrop>();
        [SerializeField]
        public MightyResourcesPack Resources = new MightyResourcesPack();

        /// <summary>
        /// False once anything is gathered or rewarded, even a zero amount; only Clear sets it
        /// back.
        /// </summary>
        [NonSerialized]
        private bool m_isEmpty = true;
        public bool IsEmpty { get { return m_isEmpty; } }

        [NonSerialized]
        private List<OnGearDropGathered> m_GearDropWatchers = new List<OnGearDropGathered>();
        [NonSerialized]
        private List<OnMaterialDropGathered> m_MaterialDropWatchers = new List<OnMaterialDropGathered>();
        [NonSerialized]
        private List<OnCurrencyGathered> m_CurrencyDropWatchers = new List<OnCurrencyGathered>();
        [NonSerialized]
        private List<OnExperienceGathered> m_ExperienceDropWatchers = new List<OnExperienceGathered>();

        /// <summary>
        /// The new watcher is called once per existing drop index, e.g. three gear drops give calls
        /// with 0, 1 and 2, so it catches up before later notifications.
        /// </summary>
        public void RegisterGearDropWatcher(OnGearDropGathered watcher)
        {
            m_GearDropWatchers.Add(watcher);

            int dropCount = GearDrops.Count;
            for(int i = 0; i < dropCount; i++)
            {
                watcher(i);
            }
        }

        public void RegisterMaterialDropWatcher(OnMaterialDropGathered watcher)
        {
            m_MaterialDropWatchers.Add(watcher);

            int dropCount = MaterialDrops.Count;
            for(int i = 0; i < dropCount; i++)
            {
                watcher(i);
            }
        }

        /// <summary>
        /// Currency watchers get the soft currency amount as an int, both now and on each later
        /// notify.
        /// </summary>
        public void RegisterCurrencyDropWatcher(OnCurrencyGathered watcher)
        {
            m_CurrencyDropWatchers.Add(watcher);

            //On register, initialize UI.
            watcher((int)Resources.SoftCurrency);
        }

        /// <summary>
        /// Experience watchers get Experience as an int now and after every nonzero reward.
        /// </summary>
        public void RegisterExperienceDropWatcher(OnExperienceGathered watcher)
        {
            m_ExperienceDropWatchers.Add(watcher);

            //On register, initialize UI.
            watcher((int)Experience);
        }

        public void ClearWatchers()
        {
            m_GearDropWatchers.Clear();
            m_MaterialDropWatchers.Clear();
            m_CurrencyDropWatchers.Clear();
            m_ExperienceDropWatchers.Clear();
        }

        /// <summary>
        /// Called with the index of a gear drop already in GearDrops.
        /// </summary>
        public void OnGearDropGathered(int gearDropIndex)
        {
            for(int i = 0; i < m_GearDropWatchers.Count; i++)
            {
                m_GearDropWatchers[i](gearDropIndex);
            }
        }

        public void OnMaterialDropGathered(int materialDropIndex)
        {
            for(int i = 0; i < m_MaterialDropWatchers.Count; i++)
            {
                m_MaterialDropWatchers[i](materialDropIndex);
            }
        }

        /// <summary>
        /// Soft and shard rewards both land here and report Resources.SoftCurrency.
        /// </summary>
        public void OnCurrencyGathered()
        {
            for (int i = 0; i < m_CurrencyDropWatchers.Count; i++)
            {
                m_CurrencyDropWatchers[i]((int)Resources.SoftCurrency);
            }
        }

        public void OnHardDropGathered()
        {
        }

        public void OnExperienceDropGathered()
        {
            for (int i = 0; i < m_ExperienceDropWatchers.Count; i++)
            {
                m_ExperienceDropWatchers[i]((int)Experience);
            }
        }

        /// <summary>
        /// Marks the pack non-empty before the type is checked, so even a drop that throws leaves
        /// it non-empty.
        /// </summary>
        public void GatherDrop(Drop drop)
        {
            m_isEmpty = false;

            DropType type = drop.GetDropType();
            switch (type)
            {
                case DropType.Gear:
                    {
                        GearDrops.Add(drop as GearDrop);
                        // The drop is appended first so the index passed, Count - 1, points at it.
                        OnGearDropGathered(GearDrops.Count - 1);
                        break;
                    }
                case DropType.Material:
                    {
                        MaterialDrops.Add(drop as MaterialDrop);
                        OnMaterialDropGathered(MaterialDrops.Count - 1);
                        break;
                    }
                case DropType.Experience:
                    {
                        WelroLor.CurrencyDrop currencyDrop = drop as WelroLor.CurrencyDrop;
                        RewardExperience(currencyDrop.Quantity);
                        break;
                    }
                case DropType.Coins:
                case DropType.Shards:
                case DropType.Hard:
                case DropType.HardGachaKey:
                case DropType.EventGachaKey:
                case DropType.GuildGachaKey:
                // The currency kind comes from the drop's CurrencyType, not the DropType that
                // chose this branch; a drop that is not a CurrencyDrop makes the cast throw.
                case DropType.RaidTicket:
                    {
                        WelroLor.CurrencyDrop currencyDrop = (WelroLor.CurrencyDrop)drop;
                        RewardCurrency(currencyDrop.CurrencyType, currencyDrop.Quantity);
                        break;
                    }
                default:
                    {
                        throw new ArgumentOutOfRangeException("Invalid drop type " + type.ToString());
                    }
            }
        }

        public void RewardExperience(uint experience)
        {
            m_isEmpty = false;

            // Zero changes nothing and notifies no one, yet the pack still counts as non-empty.
            if (experience == 0)
            {
                return;
            }

            Experience += experience;
            OnExperienceDropGathered();
        }

        public void RewardCurrency(MightyCurrencyType type, uint quantity)
        {
            m_isEmpty = false;

            if (quantity == 0)
            {
                return;
            }

            Resources.AddCurrency(type, quantity);
            // Shard also calls OnCurrencyGathered, whose watchers receive the soft amount; Hard
            // goes to OnHardDropGathered, which does nothing; other types update Resources
            // silently.
            switch (type)
            {
                case MightyCurrencyType.Soft:
                    OnCurrencyGathered();
                    break;
                case MightyCurrencyType.Hard:
                    OnHardDropGathered();
                    break;
                case MightyCurrencyType.Shard:
                    OnCurrencyGathered();
                    break;
                default:
                    break;
            }
        }

        public void Initialize(RewardSource rewardSource)
        {
            // Only the source's Guid is kept.
            if (null == rewardSource)
            {
                throw new ArgumentNullException("RewardSource");
            }

            Initialize(rewardSource.Guid);
        }

        /// <summary>
        /// Overwrites any earlier source id without touching gathered rewards.
        /// </summary>
        public void Initialize(string rewardSourceGUID)
        {
            m_rewardSourceGUID = rewardSourceGUID;
        }

        /// <summary>
        /// Keeps m_rewardSourceGUID, RngSeed and watchers, and notifies no watcher of the reset.
        /// </summary>
        public virtual void Clear()
        {
            m_isEmpty = true;

            Experience = 0;
            GearDrops.Clear();
            MaterialDrops.Clear();
            Resources.Reset();
        }

        public override string ToString()
        {
            string message = "Collected drops:";
            message += "\nGears:";
            foreach (var drop in GearDrops)
            {
                message += "\n- " + drop.ToString();
            }
            message += "\nMaterials:";
            foreach (var drop in MaterialDrops)
            {
                message += "\n- " + drop.ToString();
            }
            message += "\nResources:" + Resources.ToString();
            message += "\nExperience: " + Experience.ToString() + " xp";

            return message;
        }
	}
}
