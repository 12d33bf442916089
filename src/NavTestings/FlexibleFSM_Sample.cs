/*
 * Shows FlexibleFSM in use: the states are created from a private enum, and the machine starts in
 * PrepareAttack. After more than 3 seconds there, it switches to Attack, whose enter handler at
 * once redirects to PrepareAttack or, on the third attack, to Wait.
 */
using UnityEngine;

using Rendavio;

namespace NavTestings
{
    /////////////////////////////////////////////////////////
    public class FlexibleFSM_Sample : FlexibleFSM {

        /// <summary>
        /// Attacks left before Wait; starting from 3, successive entries to Attack bring it to 2,
        /// then 1, then 0, which selects Wait.
        /// </summary>
        private int attackCountdown = 3;

        private enum FlexibleFSM_SampleStates
        {
            PrepareAttack,
            Attack,
            Wait,
        }

        /////////////////////////////////////////////////////////
        public FlexibleFSM_Sample()
        {
            InitializeSampleFSM();
        }

        /////////////////////////////////////////////////////////
        void InitializeSampleFSM()
        {
            // CreateStatesFromEnum
            CreateStatesFromEnum(typeof(FlexibleFSM_SampleStates));

            InitialState = (short)FlexibleFSM_SampleStates.PrepareAttack;
        }

        /////////////////////////////////////////////////////////
        void OnUpdatePrepareAttack()
        {
            if (ElapsedTimeInState > 3.0)
                State = (short)FlexibleFSM_SampleStates.Attack;
        }

        /////////////////////////////////////////////////////////
        void OnEnterAttack()
        {
            attackCountdown--;
            if (attackCountdown <= 0)
                State = (short)FlexibleFSM_SampleStates.Wait;
            else
                State = (short)FlexibleFSM_SampleStates.PrepareAttack;
        }
    }
}
