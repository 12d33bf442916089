/*
 * Base class for drop generation: it loads the drop tables named by a set of definitions and has
 * each table draw its amount into lists of undistributed drops keyed by DropType value. Later it
 * drains those lists into a reward pack. The call order is Initialize to create the lists,
 * LoadDropTables to fill the table dictionary and keep the definitions, then GenerateDrops.
 * Subclasses can override list creation, loading and generation, and can merge material drops with
 * RegroupMaterialDrops.
 */
using System;
using System.Collections.Generic;
using Rendavio;


namespace WelroLor
{
    [System.Serializable]
    public abstract class DropManager
    {
        protected System.Random             m_RNG                   = new System.Random();
        private Dictionary<string, MightyDropTable>   m_dropTables            = new Dictionary<string, MightyDropTable>();
        /// <summary>
        /// One list per DropType value, created in GenerateDropLists; the distributor reads list 0
        /// as gear and list 1 as material drops.
        /// </summary>
        protected Dictionary<int, List<Drop>> m_undistributedDrops    = new Dictionary<int, List<Drop>>();

        private MightyDropDefinition[]        m_dropDefinitions;

        public System.Random RNG { get { return m_RNG; } }

        public MightyDropTable GetDropTable(string id)
        {
            // Throws KeyNotFoundException for an id that LoadDropTables did not load.
            return m_dropTables[id];
        }

        public Dictionary<int, List<Drop>> UndistributedDrops
        {
            get
            {
                return m_undistributedDrops;
            }
        }

        public virtual void Initialize()
        {
            GenerateDropLists();
        }

        /// <summary>
        /// Uses Add, so running it twice on the same instance throws on the existing keys.
        /// </summary>
        protected virtual void GenerateDropLists()
        {
            const int dropTypeCount = (int)DropType.Count;

            // Create as much lists as drop types
            for (int i = 0; i < dropTypeCount; ++i)
            {
                m_undistributedDrops.Add(i, new List<Drop>());
            }
        }

        /// <summary>
        /// Clears previously loaded tables, then loads each definition's table by name into the
        /// dictionary; the definitions are kept for GenerateDrops.
        /// </summary>
        public virtual void LoadDropTables(MightyDropDefinition[] definitions)
        {
            m_dropTables.Clear();

            for (int i = 0; i < definitions.Length; ++i)
                MightyDropTable.RecursiveLoadFromId(definitions[i].DropTableName, ref m_dropTables);

            m_dropDefinitions = definitions;
        }

        public void SaveDropTables()
        {
            Dictionary<string, MightyDropTable>.Enumerator enumerator = m_dropTables.GetEnumerator();

            while (enumerator.MoveNext())
                enumerator.Current.Value.Save();
        }


        /// <summary>
        /// Refreshes the rules of every loaded table, then lets each definition's table append
        /// DrawAmount drops to the undistributed lists. Needs LoadDropTables first; dropResults is
        /// passed to each table unchanged.
        /// </summary>
        public virtual void GenerateDrops(Dictionary<string, Dictionary<DropDescription, int>> dropResults = null)
        {
            Dictionary<string, MightyDropTable>.Enumerator refreshEnum = m_dropTables.GetEnumerator();

            while (refreshEnum.MoveNext())
                refreshEnum.Current.Value.RefreshRules();

            for (int i = 0; i < m_dropDefinitions.Length; ++i)
            {
                string id = m_dropDefinitions[i].DropTableName;
                uint amount = m_dropDefinitions[i].DrawAmount;
                MightyDropTable dropTable = m_dropTables[id];
                dropTable.GenerateDrops(m_undistributedDrops, amount, this, dropResults);
            }

        }

        /// <summary>
        /// Empties every list from the back, so removals do not shift the unvisited entries; each
        /// list's drops therefore reach GatherDrop in reverse order. Only list contents change, so
        /// enumerating the dictionary stays valid.
        /// </summary>
        public void FillRewardPack(RewardPack rewardPack)
        {
            Dictionary<int, List<Drop>>.Enumerator enumerator = m_undistributedDrops.GetEnumerator();

            while (enumerator.MoveNext())
            {
                var pair = enumerator.Current;
                var list = pair.Value;

                for (int i = list.Count - 1; i >= 0; --i )
                {
                    var drop = pair.Value[i];
                    pair.Value.RemoveAt(i);
                    rewardPack.GatherDrop(drop);
                }
            }
        }

        /// <summary>
        /// Merges material drops that share MaterialType and MaterialElement into the first such
        /// drop, adding quantities onto that object. Example: matching drops with quantities 2 and
        /// 3 become one drop of 5; list 1 is then replaced by the merged list.
        /// </summary>
        protected virtual void RegroupMaterialDrops()
        {
            List<Drop> essencesDrops = UndistributedDrops[1];
            List<Drop> newDrops = new List<Drop>();

            foreach (MaterialDrop materialDrop in essencesDrops)
            {
                bool found = false;
                foreach (MaterialDrop newDrop in newDrops)
                {
                    if (materialDrop.MaterialType == newDrop.MaterialType && materialDrop.MaterialElement == newDrop.MaterialElement)
                    {
                        found = true;
                        newDrop.Quantity += materialDrop.Quantity;
                        break;
                    }
                }

                if (found == false)
                    newDrops.Add(materialDrop);
            }

            UndistributedDrops[1] = newDrops;
        }

        /// <summary>
        /// Maps each listed currency type to its drop type; any other value throws.
        /// </summary>
        public static DropType GetDropType(MightyCurrencyType currencyType)
        {
            switch(currencyType)
            {
                case MightyCurrencyType.Soft:
                    return DropType.Coins;
                case MightyCurrencyType.Shard:
                    return DropType.Shards;
                case MightyCurrencyType.Experience:
                    return DropType.Experience;
                case MightyCurrencyType.Hard:
                    return DropType.Hard;
                case MightyCurrencyType.HardGachaKey:
                    return DropType.HardGachaKey;
                case MightyCurrencyType.EventGachaKey:
                    return DropType.EventGachaKey;
                case MightyCurrencyType.GuildGachaKey:
                    return DropType.GuildGachaKey;
                case MightyCurrencyType.RaidTicket:
                    return DropType.RaidTicket;
                default:
                    throw new System.Exception("DropType not found for MightyCurrencyType: \"" + currencyType.ToString()+"\"");
            }
        }
    }
}
