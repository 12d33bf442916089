/*
 * Condition that passes when the player's main-hand gear has the configured gear type. The check
 * runs once, in Initialize, and IsReached returns that cached answer. A weapon change after
 * initialization is therefore not seen until Initialize runs again.
 */
namespace WelroLor
{
    using System;
    using UnityEngine;

    public class AffixCondition_isWeaponEquipped : BaseAffixCondition
    {
        bool m_isGearEquipped = false;
        public GearType m_gearType = GearType.OneHandSword;

        public override bool SetParameter(string parameter)
        {
            try
            {
                m_gearType = (GearType)Enum.Parse(typeof(GearType), parameter);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// SetParameter must run before this, because the gear type is read here.
        /// </summary>
        public override void Initialize(HumanGamePlayer player)
        {
            base.Initialize(player);
            m_isGearEquipped = IsGearEquipped(player, m_gearType);
        }

        private static bool IsGearEquipped(HumanGamePlayer player, GearType gearType)
        {
            // A player without equipment, or with nothing in the MainHand slot, fails the
            // condition. Missing equipment components throw instead.
            if (player.HasEquipment == false)
                return false;

            if (player.EquipmentComponent == null)
                throw new System.Exception("no EquipmentComponent");
            if (player.EquipmentComponent.GearEquipment == null)
                throw new System.Exception("no GearEquipment");

            if (player.EquipmentComponent.GearEquipment.ContainsKey(GearSlot.MainHand) == false)
                return false;

            Gear gear = player.EquipmentComponent.GearEquipment[GearSlot.MainHand];

            return gear.EquipmentType == gearType;
        }

        public override bool IsReached(IBaseAffixEventReport report)
        {
            return m_isGearEquipped;
        }
    }
}
