/*
 * Serializable per-character record of which affliction types may be applied. It packs one bit per
 * AfflictionType into a 32-bit int, indexed by the enum's integer value.
 */
using System;
using UnityEngine;

namespace WelroLor
{
    [Serializable]
    public sealed class AfflictionLiabilitiesComponent
    {
        #region Fields

        [SerializeField]
        private int m_AfflictionLiabilities = 0; // 4 Byte bitfield                 

        #endregion

        #region Public methods

        public AfflictionLiabilitiesComponent()
        {
            
        }

        #region Setter Getter

        public void SetAfflictionLiability(AfflictionType afflictionLiability, bool isLiable)
        {
            SetAfflictionLiability((int)afflictionLiability, isLiable);
        }

        /// <summary>
        /// Setting ORs in the bit and clearing ANDs with its complement; e.g. index 3 uses mask
        /// 0b1000. C# masks an int shift count to five bits, so an index of 32 or more wraps onto a
        /// lower bit.
        /// </summary>
        public void SetAfflictionLiability(int afflictionLiabilityIndex, bool isLiable)
        {
            int index = afflictionLiabilityIndex;
            int bitwiseData = 0;

            if (isLiable)
            {
                bitwiseData = (1 << index);
                m_AfflictionLiabilities |= bitwiseData;
            }
            else
            {
                bitwiseData = ~(1 << index);
                m_AfflictionLiabilities &= bitwiseData;
            }
        }

        public void SetAllAfflictionLiability(bool isLiable)
        {
            if (isLiable)
            {
                // int.MaxValue sets bits 0 to 30, leaving bit 31 clear.
                m_AfflictionLiabilities = int.MaxValue;
            }
            else
            {
                m_AfflictionLiabilities = 0x0;
            }
        }

        #endregion

        #region Queries

        public bool IsLiableTo(AfflictionType afflictionLiability)
        {
            return ((m_AfflictionLiabilities & (1 << GetAfflictionByteIndex(afflictionLiability))) != 0);
        }

        public bool IsLiableToAll()
        {
            // True only for exactly int.MaxValue, so a value that also has bit 31 set does not
            // count.
            return (m_AfflictionLiabilities == int.MaxValue);
        }

        #endregion


        #endregion

        #region Private methods

        private int GetAfflictionByteIndex(AfflictionType afflictionLiability)
        {
            return (int)afflictionLiability;
        }

        #endregion
    }
}
