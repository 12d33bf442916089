/*
 * Holds a character's gear by slot and keeps a summed stats total for it. Every equip or unequip
 * call rebuilds the total from scratch with RecomputeStats. That method refreshes each item's
 * scores, adds its stats, and then replaces CHC with the value from GearGenerator.
 */
using Rendavio;
using System.Collections.Generic;
using UnityEngine;

namespace WelroLor
{
    public class CharacterEquipmentComponent : CharacterBaseComponent
    {
        private StatsComponent m_equipmentStats;
        private Dictionary<GearSlot, Gear> m_gearEquipment;

        public CharacterEquipmentComponent( BaseCharacter character )
            : base( character )
        {
            m_equipmentStats = new StatsComponent();
            m_gearEquipment = new Dictionary<GearSlot, Gear>();

            // Slots 0 to 8 are pre-filled with null, so later indexer writes and the loop in
            // RecomputeStats see every slot.
            var gearSlotCount = 9;
            for( int i = 0; i < gearSlotCount; i++ )
            {
                m_gearEquipment.Add( ( GearSlot )i, null );
            }
        }

        public StatsComponent EquipmentStats
        {
            get
            {
                return m_equipmentStats;
            }
        }

        /// <summary>
        /// Returns the live dictionary; changes made through it do not trigger RecomputeStats.
        /// </summary>
        public Dictionary<GearSlot, Gear> GearEquipment
        {
            get
            {
                return m_gearEquipment;
            }
        }

        public void UnEquipSlot( GearSlot slot )
        {
            m_gearEquipment[ slot ] = null;
            RecomputeStats();
        }

        public void EquipStuff( GearSlot slot, Gear item )
        {
            m_gearEquipment[ slot ] = item;
            RecomputeStats();
        }

        public void EquipStuff( Gear[] items )
        {
            for( int i = 0; i < items.Length; i++ )
            {
                Gear currentItem = items[ i ];

                if( currentItem != null )
                {
                    // Each item goes to its own GearSlot, nulls are skipped, and slots not in the
                    // array keep their gear. Stats are recomputed once at the end.
                    m_gearEquipment[ currentItem.GearSlot ] = currentItem;
                }
            }

            RecomputeStats();
        }

        private void RecomputeStats()
        {
            m_equipmentStats.Reset();

            var levelData = SingletonMonoBehaviour<MightyGlobalData>.Instance.PlayerProfile.LevelDescriptionData;
            var elementSelection = GearElement.Neutral;
            var difficultySelection = StoryCastleDifficulty.NORMAL;

            var castleData = levelData.GetCastleData();
            if( castleData != null )
            {
                elementSelection = castleData.Element;
                difficultySelection = levelData.CastleDifficulty;
            }

            foreach( KeyValuePair<GearSlot, Gear> keyValuePair in m_gearEquipment )
            {
                var gear = keyValuePair.Value;
                if( gear == null )
                    continue;

                gear.UpdateGearScores();
                m_equipmentStats.AddInPlace( gear.Stats );
            }

            // Set after the sum, so any CHC from gear stats is overwritten.
            m_equipmentStats.CHC = GearGenerator.GetCHC();
        }
    }
}
