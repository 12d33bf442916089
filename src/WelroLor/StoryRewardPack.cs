/*
 * RewardPack for story rewards that also keeps previous objective states as bit flags in one byte,
 * reset by Clear.
 */
using System;
using UnityEngine;
using UnityEngine.Serialization;

namespace WelroLor
{
	[Serializable]
	public class StoryRewardPack : RewardPack
	{
        [SerializeField]
        public byte PrevObjectivesStates;

        public override void Clear()
        {
            base.Clear();

            PrevObjectivesStates = 0;
        }

        public bool GetPrevObjectivesState(int index)
        {
            // Index 2 gives mask 4, so states 5 (binary 101) return true; indices 8 to 31 truncate
            // to mask 0 and always read false.
            byte mask = (byte)(1 << (int)index);
            return (PrevObjectivesStates & mask) > 0;
        }

        public void SetObjectivePrevState(int index, bool value)
        {
            byte mask = (byte)(1 << (int)index);
            if (value)
                PrevObjectivesStates = (byte)(PrevObjectivesStates | mask);
            else
            {
                // Subtracting only when the bit is set clears just that bit, e.g. 5 with index 2
                // becomes 1.
                if ((PrevObjectivesStates & mask) > 0)
                    PrevObjectivesStates = (byte)(PrevObjectivesStates - mask);
            }
        }
	}
}
