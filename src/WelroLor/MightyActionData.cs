/*
 * Asset fields that configure an action, together with a bitmask of fetters indexed by
 * ActionEffectTypes. MightyAction and MightyCharacterAction read the timing fields: the activation
 * stamp and the earliest of the roll-lock end, move-denial and next-attack frames bound the effect
 * progress, and the rest are passed to the character's animation calls.
 * MightyActionFettersComponent keeps one bit per action type in a serialized int. Int32.MaxValue
 * means all are fettered.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace WelroLor
{
    public class MightyActionData : MightyScriptableObject 
    {
        public List<ActionEffectTypes> m_actionTypes;
        
        public ActionEffect m_effect;
        public ActionForm m_form;
        public string m_characterName = "Player";

        [Header("Misc")]
        public ActionAnimationAlias m_animationMessage;
        public float m_animationCustomDuration;
        public float m_actionCustomDuration;
        public bool m_isFollowingTarget;
        public bool m_isShakingCamera;
        public bool m_isCancellingDisabled;
        public bool m_areMovementsAllowed;
        [Header("VFX")]
        public PrepareVfxData m_prepareActionVFX;
        public ActionVfxData m_chargeActionVFX;
        
        [Header("Snaping")]
        public bool m_isSnappingToTarget;
        /// <summary>
        /// The snap settings are only exposed through MightyAction's getters; no code here reads
        /// them for movement.
        /// </summary>
        public float m_snapDistance = 2.0f;
        public float m_snapDuration = .083f;
        [Range(0, 1)]public float m_snapStartNormTime;
        public bool m_isSnappingWithNoTarget;
        public float m_snapNoTargetDistance = 2.0f;
        public float m_snapNoTargetDuration = .083f;
        [Range(0, 1)]public float m_snapNoTargetStartNormTime;
        
        [Header("Gameplay timing")]
        public float m_customActionDuration;
        /// <summary>
        /// The Range attribute limits only the inspector slider, so these defaults of 1 lie outside
        /// it. MightyAction takes the smallest of the next-attack, move-denial and roll-lock-end
        /// frames as the end of effect progress.
        /// </summary>
        [Range(0, .95f)]public float m_nextAttackNormFrame = 1f;
        [Range(0, .95f)]public float m_moveDenialNormFrame = 1f;
        [Range(0, .95f)]public float m_rollLockedNormStart;
        [Range(0, .95f)]public float m_rollLockedNormEnd = 1f;
        public bool m_isEscapeMove;
        [Range(0, 1)]public float m_startEscapeTime;
        [Range(0, 1)]public float m_endEscapeTime = 1f;
        [Range(0,1)]public float m_turnToTargetMaxTime;
        
        [Header("Cooldown")]
        public CooldownType m_cooldownType;
        /// <summary>
        /// Full cooldown length. StartCooldown sets this value, and relative modifications are
        /// measured as fractions of it.
        /// </summary>
        public float m_cooldownValue;
    }
    
    [Serializable]
    public sealed class MightyActionFettersComponent
    {
        public MightyActionFettersComponent() {}
        
        public MightyActionFettersComponent(int actionFetters)
        {
            m_ActionFetters = actionFetters;
        }
        
        public void SetActionFetter(ActionEffectTypes actionFetter, bool isFettered)
        {
            SetActionFetter((int)actionFetter, isFettered);
        }
        
        /// <summary>
        /// Index 2 gives mask 4. Setting ORs in the mask, and clearing ANDs with its complement. C#
        /// masks an int shift count to its low five bits, so index 32 acts like index 0.
        /// </summary>
        public void SetActionFetter(int actionFetterIndex, bool isFettered)
        {
            int actionFetterByte = actionFetterIndex;
            int actionFetterValue = 0;
            if (isFettered)
            {
                actionFetterValue = 1 << actionFetterByte;
                m_ActionFetters |= actionFetterValue;
            }
            else
            {
                actionFetterValue = ~(1 << actionFetterByte);
                m_ActionFetters &= actionFetterValue;
            }
        }
        
        /// <summary>
        /// Int32.MaxValue sets bits 0 to 30 only.
        /// </summary>
        public void SetAllActionFetter(bool isFettered)
        {
            if (isFettered)
            {
                m_ActionFetters = Int32.MaxValue;
            }
            else
            {
                m_ActionFetters = 0;
            }
        }
        
        public bool IsFettered(ActionEffectTypes actionFetter)
        {
            int actionValue = (1 << GetActionFetterByteIndex(actionFetter));
            return (m_ActionFetters & actionValue) != 0;
        }
        
        public bool IsFetteredAll()
        {
            // True only for exactly Int32.MaxValue, so setting the flags one at a time reports all
            // only once all 31 low bits are set.
            return m_ActionFetters == Int32.MaxValue;
        }
        
        public static int GetActionFetterByteValue(ActionEffectTypes actionFetter)
        {
            // Gives the same mask IsFettered uses, computed as 2 to the power of the index through
            // a float Pow.
            return (int)Mathf.Pow(2, (int)actionFetter);
        }
        
        private int GetActionFetterByteIndex(ActionEffectTypes actionFetter)
        {
            return (int)actionFetter;
        }
        
        [SerializeField]
        private int m_ActionFetters;
    }
}
