/*
 * Specializes an action for a GameCharacter source. Initialize also registers the action's
 * cooldown with the character. StartAction starts a roll, plays the effect VFX directly, or starts
 * a named animation, depending on the animation alias. Abort also stops the character's visual
 * action. VFX can be attached to a named bone instead of the source transform. Every override
 * casts the source with as, so a source that is not a GameCharacter becomes null here.
 */
using System.Linq;
using Rendavio;
using UnityEngine;

namespace WelroLor
{
    public class MightyCharacterAction : MightyAction
    {
        public MightyCharacterAction(MightyActionData data) : base(data)
        {
            m_data = data;
        }

        public ActionAnimationAlias AnimationName {
            get {return m_data.m_animationMessage; }
        }
        
        public override void Initialize(IMightyActionSource source)
        {
            var protaSource = source as GameCharacter;
            
            base.Initialize(protaSource);
            
            // Runs after base.Initialize, so the cooldown is registered once the logic and VFX are
            // set up.
            protaSource.RegisterActionCooldown(this);
        }

        public override void StartAction(IMightyActionSource source, out bool isFollowingTarget, bool prepareAction = false, float actionTimeFactor = 1.0f)
        {
            var protaSource = source as GameCharacter;
            
            // prepareAction and actionTimeFactor are not passed to the base, so it receives its
            // defaults. They reach only the generic animation call below.
            base.StartAction(source, out isFollowingTarget);
            switch (m_data.m_animationMessage)
            {
                case ActionAnimationAlias.Roll:
                    // Rolls receive their own timing set, without the cancel flag, action duration
                    // or turn-to-target time.
                    protaSource.VisualComponent.StartRoll(
                        m_data.m_animationCustomDuration,
                        m_data.m_moveDenialNormFrame,
                        m_data.m_nextAttackNormFrame,
                        m_data.m_rollLockedNormStart,
                        m_data.m_rollLockedNormEnd,
                        m_data.m_isEscapeMove,
                        m_data.m_startEscapeTime,
                        m_data.m_endEscapeTime
                        );
                    break;
                case ActionAnimationAlias.NoAnimation:
                    // With no animation, the effect VFX is started here, during StartAction.
                    StartActionVfx();
                    break;
                default:
                    // ReSharper disable once RedundantArgumentDefaultValue
                    protaSource.VisualComponent.StartAnimation(
                        m_data.m_animationMessage,
                        !m_data.m_isCancellingDisabled,
                        m_data.m_moveDenialNormFrame,
                        m_data.m_nextAttackNormFrame,
                        m_data.m_rollLockedNormStart,
                        m_data.m_rollLockedNormEnd,
                        m_data.m_actionCustomDuration,
                        m_data.m_animationCustomDuration,
                        actionTimeFactor,
                        prepareAction,
                        m_data.m_isEscapeMove,
                        m_data.m_startEscapeTime,
                        m_data.m_endEscapeTime,
                        m_data.m_turnToTargetMaxTime
                    );
                    break;
            }

            
        }

        public override void AbortAction(IMightyActionSource source)
        {
            var protaSource = source as GameCharacter;
            
            // Form and effect logic abort before the character's animation.
            base.AbortAction(source);
            protaSource.VisualComponent.AbortAction();
        }
        
        /// <param name="attachmentTransform">by default will only get the VisualTransform, unless the BoneName is different from None</param>
        protected override VfxComponentBase AttachVfx(ActionVfxData vfxData, IMightyActionSource source, Transform attachmentTransform = null)
        {
            if (vfxData == null || vfxData.m_fxObject == null)
                return null;

            // The bone name always comes from the effect VFX data, so the prepare and charge VFX
            // are placed on the same bone as the effect. The value "None" falls back to the source
            // transform.
            string boneName = m_data.m_effect.m_effectVfx.m_boneName;
            if (boneName == "None")
                return base.AttachVfx(vfxData, source);
            
            // This is a direct cast, unlike the as casts in the other overrides, so a
            // non-character source throws InvalidCastException here.
            GameCharacter character = (GameCharacter)source;
            Transform attachTransform = character.VisualComponent.GetAttachTransform(boneName);
            VfxComponentBase comp = base.AttachVfx(vfxData, source, attachTransform);
            return comp;
        }
    }
}
