/*
 * Post-processes the generic drop generation for story levels and hands the results to a
 * DropDistributor. GenerateDrops lets the base class fill UndistributedDrops by type, sums all
 * coin quantities, replaces the coin list with newly split currency drops, builds bonus coin packs
 * from a fraction of that same total, regroups materials and sets gear and material rarity from
 * their position in the quest's best-drop list. It then copies everything into per-session lists,
 * which InitializeDistribute passes by reference to the distributor; ResetDrops refills those
 * copies and redistributes. OnLevelComplete scatters the distributor's best-drops pack around the
 * last tracked object.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Rendavio;

namespace WelroLor
{
    [Serializable]
    public sealed class StoryDropManager : GameDropManager
    {
        [Header("Story drop settings")]
        [SerializeField]
        private DropDistributor m_dropDistributor = null;

        /// <summary>
        /// Per-session copy of m_bonusCoins, created lazily in ResetSessionBonusDrops and handed by
        /// reference to the distributor in InitializeDistribute.
        /// </summary>
        [System.NonSerializedAttribute]
        private List<Drop> m_bonusCoinsSession;

        // Input parameters
        public uint BonusCoinsPackCount = 10;
        /// <summary>
        /// Fraction of the level's total soft currency that is turned into bonus coin packs.
        /// </summary>
        [Range(0.0f, 1.0f)]
        public float BonusCoinsFactor = 0.25f;

        // Output
        [System.NonSerializedAttribute]
        private List<Drop> m_bonusCoins = new List<Drop>();

        /// <summary>
        /// Passed, with the uncommon percentage, to DropTools.GenerateDroppedCurrencyList when the
        /// coin total is split into individual drops.
        /// </summary>
        [SerializeField]
        private uint m_currencyRareAmountPercentage = 21;

        [SerializeField]
        private uint m_currencyUncommonAmountPercentage = 11;

        /// <summary>
        /// Upper rank bounds in percent used by AssignDropRarity: up to 5 gives Rare, up to 35
        /// gives Uncommon, anything higher gives Common.
        /// </summary>
        [SerializeField]
        private uint m_itemRarePercentage = 5;
        [SerializeField]
        private uint m_itemUncommonPercentage = 35;

        /// <summary>
        /// Container for drop distribution of story levels
        /// </summary>
        public DropDistributor DropDistributor
        {
            get
            {
                return m_dropDistributor;
            }
        }

		/// <summary>
		/// Resets the drops and the session bonus drops, then recomputes drop distributions..
		/// </summary>
        public override void ResetDrops()
        {
            // Order matters: the bonus session copy must be rebuilt before InitializeDistribute
            // hands it to the freshly reset distributor.
            base.ResetDrops();
            ResetSessionBonusDrops();
			this.DropDistributor.Reset();
            InitializeDistribute();
        }

        /// <summary>
        /// Generates and get the count of drops
        /// </summary>
        public override void GenerateDrops(Dictionary<string, Dictionary<DropDescription, int>> dropResults = null)
        {
            base.GenerateDrops(dropResults);

            // Story's drop manager splits the list of drops of it's own way

            // "Currencies" drop list needs to be splitted in chosen currencies amount group : first core, second soft then finally hard
            uint totalCurrencyAmount = GetSoftCurrencyDropAmount();
            // The total is read first because SplitSoftCurrencyDrops clears the coin list it was
            // summed from.
            SplitSoftCurrencyDrops(totalCurrencyAmount);

            GenerateBonusDrops(totalCurrencyAmount);
            RegroupMaterialDrops();

            // assign drops their rarity based on their level drop rank
            AssignDropRarity();

            // The session copies are taken last so they carry the split coins, bonus packs and
            // assigned rarities.
            ResetSessionUndistributedDrops();
            ResetSessionBonusDrops();
        }

        private uint GetSoftCurrencyDropAmount()
        {
            var list = UndistributedDrops[(int)DropType.Coins];
            uint amount = 0;
            // Each entry is cast to CurrencyDrop, so a drop of another type in the coin list would
            // throw InvalidCastException.
            foreach(CurrencyDrop drop in list)
            {
                amount += drop.Quantity;
            }
            return amount;
        }

        private void SplitSoftCurrencyDrops(uint amount)
        {
            // Clears and refills the same list object held by UndistributedDrops, so the split
            // drops replace the originals in place.
            var list = (List<Drop>)UndistributedDrops[(int)DropType.Coins];
            list.Clear();
            DropTools.GenerateDroppedCurrencyList(ref list, amount, 15, 25, 40, m_currencyRareAmountPercentage, m_currencyUncommonAmountPercentage, RNG);
        }

        private void ResetSessionBonusDrops()
        {
            if( m_bonusCoinsSession == null )
                m_bonusCoinsSession = new List<Drop>(m_bonusCoins.Count);

            m_bonusCoinsSession.Clear();

            // Copies the entries into a separate list, so changes to the session list's membership
            // leave m_bonusCoins as generated.
            for (int i = 0; i < m_bonusCoins.Count; ++i)
            {
                m_bonusCoinsSession.Add(m_bonusCoins[i]);
            }
        }

        private void GenerateBonusDrops(uint amount)
        {
            float factor = BonusCoinsFactor;
            uint packCount = BonusCoinsPackCount;
            m_bonusCoins.Clear();

            // At least packCount coins are handed out; with 100 coins and factor 0.25 the bonus is
            // 25, with 20 coins the product 5 is raised to 10, and 30 coins truncate 7.5 to 7,
            // raised to 10.
            amount = Math.Max(packCount, (uint)(amount * factor));

            List<uint> amounts = new List<uint>((int)packCount);
            DropTools.GenerateDroppedCurrencyList(ref amounts, amount, (int)packCount, 20, RNG);

            for (int i = 0; i < amounts.Count; ++i)
            {
                // AddingDrop
                m_bonusCoins.Add(new CurrencyDrop(amounts[i], m_currencyType, DropRarity.Common));
            }
        }

        private void AssignDropRarity()
        {
            QuestData quest = SingletonMonoBehaviour<MightyGlobalData>.Instance.CurrentLevelDesc.GetQuestData() as QuestData;

            // Assign rarity from current level and difficulty
            if (GearDropCount > 0 || MaterialDropCount > 0)
            {
                if (SingletonMonoBehaviour<MightyGlobalData>.IsCreated())
                {
                    if (SingletonMonoBehaviour<MightyGlobalData>.Instance.CurrentLevelDesc.Initialized && quest != null)
                    {
                        LevelDescriptionData levelDescriptionData = SingletonMonoBehaviour<MightyGlobalData>.Instance.CurrentLevelDesc;
                         StoryCastleDifficulty diff = levelDescriptionData.CastleDifficulty;

                        if (GearDropCount > 0)
                        {
                            var bestGearsId = quest.GetBestGearDrops(diff);
                            var gearsDrops = UndistributedDrops[(int)DropType.Gear];
                            AssignDropRarity(bestGearsId, gearsDrops);
                        }

                        if (MaterialDropCount > 0)
                        {
                            var bestMaterialsId = quest.GetBestMaterialDrops(diff);
                            var materialsDrops = UndistributedDrops[(int)DropType.Material];
                            AssignDropRarity(bestMaterialsId, materialsDrops);
                        }
                    }
                }
            }
        }

        private void AssignDropRarity(string[] bestDropIds, List<Drop> drops)
        {
            foreach (Drop drop in drops)
            {
                // Drops are matched against the quest's best-drop ids through their ToString
                // value.
                string dropId = drop.ToString();
                float rank = 0;

                for (int i = 0; i < bestDropIds.Length; ++i)
                {
                    string bestDropId = bestDropIds[i];
                    if (bestDropId == dropId)
                    {
                        // Rank is the 1-based position in the list, later turned into a percentage
                        // of its length.
                        rank = i + 1;
                        break;
                    }
                }

                // Fill the rarity in percentage
                rank = 100.0f * rank / bestDropIds.Length;
                // With 20 best ids, position 1 gives 5 percent and stays Rare, position 2 gives 10
                // and becomes Uncommon, position 8 gives 40 and becomes Common.
                var rarity = DropRarity.Rare;
                if (rank > m_itemRarePercentage)
                    rarity = DropRarity.Uncommon;
                if (rank > m_itemUncommonPercentage)
                    rarity = DropRarity.Common;
                drop.DropRarity = rarity;
            }
        }

        /// <summary>
        /// Applies the post generation drop bias for story mode
        /// </summary>
        public override void OnLevelComplete(ITrackedObject lastTrackedObject)
        {
            base.OnLevelComplete(lastTrackedObject);

            // Returning here, before the argument check, lets levels without a best-drops pack
            // complete with a null tracked object.
            if (DropDistributor.BestDropsPack.Drops == null)
                return;

            if (lastTrackedObject == null)
                throw new ArgumentNullException("lastTrackedObject");

            List<Vector3> positions = new List<Vector3>();
            Transform lastTransform = lastTrackedObject.GetLinkedTransform();

            if (null == lastTransform)
                throw new System.NullReferenceException("lastTrackedObject doesn't have a linked transform!");

            // Asks for one navmesh position per best drop around the last tracked object, then
            // drops the whole pack at those positions.
            UPMUtilities.ComputeSurroundingPositionsInNavmesh(ref positions, DropDistributor.BestDropsPack.Drops.Count, lastTransform.position, false);
            DropAll(DropDistributor.BestDropsPack, lastTransform.position, ref positions);
        }

        /// <summary>
        /// Initialize drop distribution of the session
        /// </summary>
        public override void InitializeDistribute()
        {
            m_dropDistributor.Initialize();
            m_dropDistributor.ComputeDropSourceCount();
            // The distributor shares this manager's RNG, so distribution follows the same random
            // sequence as generation.
            m_dropDistributor.RNG = RNG;
            // Best drops are placed before the bonus coins, both taken from the session lists by
            // reference.
            m_dropDistributor.DistributeBestDrops(ref m_undistributedDropsSession);
            m_dropDistributor.DistributeBonusDrops(ref m_bonusCoinsSession);
        }

		/// <summary>
		/// Distribute drops of the session to the drop distributor container
		/// </summary>
		public override void DistributeDrops(int floorIndex)
		{
			// Unlike InitializeDistribute, this does not reset or reinitialize the distributor, so
			// InitializeDistribute must have run first.
			m_dropDistributor.DistributeDrops(floorIndex, ref m_undistributedDropsSession);
		}

        /// <summary>
        /// Retrieve vary drops of the session from the drop distribution container
        /// </summary>
        /// <param name="sourceType">The gameplay element type to retrieve from</param>
        /// <returns>A pack of drops for the given gameplay element type</returns>
        public override DropsPack RetrieveDropsPack(GameplayElementType sourceType)
        {
            return m_dropDistributor.RetrieveDropsPack(sourceType);
        }
    }
}
