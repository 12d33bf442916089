/*
 * Runtime object for one action asset. It builds form and effect logic from MightyActionData and
 * drives the action's VFX, sound, cooldown and progress notifications. Initialize must run before
 * StartAction, which otherwise throws. StartAction activates the effect right away or leaves it to
 * OnNormalizedTimeUpdate. The caller then feeds normalized animation time into
 * OnNormalizedTimeUpdate, which activates a timestamped effect once its stamp is passed, reports
 * effect progress, and starts and ends the effect VFX and sound at their stamps. The cooldown
 * stays between 0 and the data's cooldown value. Each watcher slot holds one delegate, and
 * registering a new one replaces the old.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rendavio;
using UnityEngine;

namespace WelroLor
{
    public class MightyAction
    {
        //constructor
        public MightyAction(MightyActionData data)
        {
            this.m_data = data;
            m_formLogic = data.m_form.CreateActionFormLogic();
            m_effectLogic = data.m_effect.CreateActionEffectLogic();
            // Both logic objects get the same Guid from the data.
            m_formLogic.SetActionGuid(data.Guid);
            m_effectLogic.SetActionGuid(data.Guid);
        }
        
        
        /// <summary>
        /// can be updated anytime, will be correctly changed
        /// </summary>
        public List<ICharacterConsumableEventData_MightyActionModifier> ConsumableEventDataList { get { return m_consumableEventDataList; } }
        /// <summary>
        /// Applied in reverse order, then emptied, during each StartAction, so entries affect only
        /// the next run.
        /// </summary>
        private List<ICharacterConsumableEventData_MightyActionModifier> m_consumableEventDataList = new List<ICharacterConsumableEventData_MightyActionModifier>();

        public ActionEffect ActionEffect
        {
            get { return m_data.m_effect; }
        }

        public ActionForm ActionForm
        {
            get { return m_data.m_form; }
        }

        public ActionEffectLogic ActionEffectLogic
        {
            get { return m_effectLogic; }
        }

        public float AnimationCustomDuration {
            get {return m_data.m_animationCustomDuration;}
            // The setter writes into the referenced MightyActionData object, so every holder of
            // that object sees the change.
            set {m_data.m_animationCustomDuration = value;}
        }
        
        public float ActionCustomDuration {
            get {return m_data.m_actionCustomDuration;}
        }
        
        public float TargetingDistance {
            get {return m_data.m_form.TargetingDistance; }
        }
        
        public bool SnapToTarget {
            get {return m_data.m_isSnappingToTarget; }
        }
        public bool SnapWithNoTarget {
            get {return m_data.m_isSnappingWithNoTarget; }
        }

        public float SnapDistance {
            get {return m_data.m_snapDistance; }
        }
        
        public float SnapDuration {
            get {return m_data.m_snapDuration; }
        }
        public float SnapStartNormTime {
            get {return m_data.m_snapStartNormTime; }
        }

        public float SnapNoTargetDistance {
            get {return m_data.m_snapNoTargetDistance; }
        }
        
        public float SnapNoTargetDuration {
            get {return m_data.m_snapNoTargetDuration; }
        }
        public float SnapNoTargetStartNormTime {
            get {return m_data.m_snapNoTargetStartNormTime; }
        }

        public List<ActionEffectTypes> ActionEffectTypes {
            get {return m_data.m_actionTypes; }
        }
        public bool AreMovementsAllowed {
            get {return m_data.m_areMovementsAllowed; }
        }
        /// <summary>
        /// Any of the three VFX components can be null when its data has no fx object. The audio
        /// component is fetched only if the effect has a sound, and VfxUpdate tests it for null
        /// before playing.
        /// </summary>
        public virtual void Initialize(IMightyActionSource source)
        {
            _Initialized = true;
            m_formLogic.CreateSpawnedPrefabPools();
            m_effectLogic.Initialize(source);
            m_vfxComponent = AttachVfx(m_data.m_effect.m_effectVfx,source);
            
            m_prepareVfxComponent = AttachVfx(m_data.m_prepareActionVFX, source);
            m_chargeVfxComponent = AttachVfx(m_data.m_chargeActionVFX, source);
            
            if (ActionEffect.m_effectSound != null)
            {
                m_sfxComponent = source.GetAudioComponent();
            }
        }

        /// <summary>
        /// Reuses a child of the attachment transform whose name matches the prefab. Otherwise it
        /// instantiates the prefab and gives it the prefab's name, so a later Find under the same
        /// parent can locate it. Throws if the object has no VfxComponentBase.
        /// </summary>
        protected virtual VfxComponentBase AttachVfx(ActionVfxData vfxData, IMightyActionSource source, Transform attachmentTransform = null)
        {
            if (vfxData == null || vfxData.m_fxObject == null)
                return null;

            if (attachmentTransform == null)
            {
                attachmentTransform = source.GetTransform();
            }
            
            GameObject fxObject = vfxData.m_fxObject;
            Transform vfxObjectTransform = attachmentTransform.Find(fxObject.name);
            if (vfxObjectTransform == null)
            {
                m_vfxInstance = UnityEngine.Object.Instantiate(fxObject);
                m_vfxInstance.name = fxObject.name;
                vfxObjectTransform = m_vfxInstance.transform;
                // Records the intended anchor before a detached VFX is reparented, so
                // StartActionVfx can move it to that anchor's pose.
                m_vfxAttachTransform = attachmentTransform;

                if (!vfxData.m_isAttached)
                {
                    // Detached VFX are parented under the game singleton's transform, so they do
                    // not follow the source.
                    attachmentTransform = SingletonMonoBehaviour<MightyBaseGame>.Instance.transform;
                }

                // With worldPositionStays false, the prefab's local position and rotation are kept
                // relative to the new parent.
                vfxObjectTransform.SetParent(attachmentTransform, false);
            }
            else
            {
                m_vfxInstance = vfxObjectTransform.gameObject;
            }

            VfxComponentBase vfxComponent = m_vfxInstance.GetComponent<VfxComponentBase>();
            if (vfxComponent == null)
            {
                throw new Exception("no VfxComponentBase");
            }

            if (vfxData.m_useCustomStartColor)
            {
                vfxComponent.SetColor(vfxData.m_startColor);
            }

            return vfxComponent;
        }
        
        /// <summary>
        /// Per-run flags are reset so VfxUpdate and EffectUpdate can fire again. The cooldown
        /// starts here, at the start of the action, and not when it ends. Consumable modifiers run
        /// after the cooldown has started. The run ends by reporting an active effect with progress
        /// 0.
        /// </summary>
        public virtual void StartAction(IMightyActionSource source, out bool isFollowingTarget, bool prepareAction = false, float actionTimeFactor = 1.0f)
        {
            if (!_Initialized)
            {
                throw new Exception("not initialized!");
            }

            isFollowingTarget = m_data.m_isFollowingTarget;
            
            m_vfxStarted = false;
            m_vfxStopped = false;
            m_sfxStarted = false;
            
            m_effectActivated = false;
            m_formLogic.ActionAdditionalData = AdditionalData;
            m_effectLogic.ActionAdditionalData = AdditionalData;
            
            m_effectLogic.PrepareWithSource(source);
            
            if (!m_data.m_effect.m_hasTimeStampActivation)
            {
                // Without a timestamp, the effect activates immediately. Otherwise EffectUpdate
                // activates it later.
                ActivateEffect(source);
            }
            StartCooldown();
            
            for(int iCons = ConsumableEventDataList.Count - 1; iCons >= 0; iCons--)
            {
                ConsumableEventDataList[iCons].ModifyAction(this);
            }
            ConsumableEventDataList.Clear();

            NoticeActionEffectProgressChanged(true, 0);
        }

        /// <summary>
        /// A detached VFX is moved to the anchor's current position and rotation before each
        /// activation, because it does not follow the anchor.
        /// </summary>
        protected void StartActionVfx()
        {
            if (m_vfxComponent == null)
                return;
            var effectVfx = m_data.m_effect.m_effectVfx;
            if (!effectVfx.m_isAttached)
            {
                var go = m_vfxComponent.GetGameObject();
                go.transform.position = m_vfxAttachTransform.position;
                go.transform.rotation = m_vfxAttachTransform.rotation;
            }
            m_vfxComponent.ActivateVFX();
        }
        
        public virtual void AbortAction(IMightyActionSource source)
        {
            m_formLogic.Abort(source, m_effectLogic);
        }
        
        public void ResetAction(IMightyActionSource source = null)
        {
            m_formLogic.Reset();
            m_effectLogic.Reset();
            NoticeActionEffectProgressChanged(false, 0);
        }
        
        /// <summary>
        /// The decal lasts for the animation plus the delay before a timestamped effect fires. For
        /// example, with a stamp of 0.4, a custom duration of 1.5 and animDuration 2, the delay is
        /// 0.6 and the decal lasts 2.6.
        /// </summary>
        public void OnPrepareActionStart(IMightyActionSource src, float animDuration)
        {
            if ((m_prepareVfxComponent != null) && 
                (m_data.m_prepareActionVFX.m_startDuringAnim == PrepareVfxType.Start))//VFX
            {
                m_prepareVfxComponent.ActivateVFX();
            }
            float activationDelayDuration = 0f;
            if (m_data.m_effect.m_hasTimeStampActivation)
                activationDelayDuration = m_data.m_effect.m_activationTimeStamp * m_data.m_animationCustomDuration;
            m_formLogic.StartDecal(src, animDuration + activationDelayDuration);
        }

        public void OnPrepareActionLoop(IMightyActionSource src)
        {
            if((m_prepareVfxComponent != null) && 
                (m_data.m_prepareActionVFX.m_startDuringAnim == PrepareVfxType.Loop))//VFX
            {
                m_prepareVfxComponent.ActivateVFX();
            }
        }
        
        public void OnPrepareActionEnd(IMightyActionSource src)
        {
            if(m_prepareVfxComponent != null)//VFX
            {
                m_prepareVfxComponent.EndVfx();
            }
        }
        
        public void OnPrepareActionAbort(IMightyActionSource src)
        {
            m_formLogic.Abort(src, m_effectLogic);
            if(m_prepareVfxComponent != null)//VFX
            {
                m_prepareVfxComponent.EndVfx();
            }
        }
        
        public void OnChargeActionLoop(IMightyActionSource src)
        {
            if(m_chargeVfxComponent != null)//VFX
            {
                m_chargeVfxComponent.ActivateVFX();
            }
        }
        
        public void OnChargeActionEnd(IMightyActionSource src)
        {
            if(m_chargeVfxComponent != null)//VFX
            {
                m_chargeVfxComponent.EndVfx();
            }
        }
        
        public void OnNormalizedTimeUpdate(float normalizedTime, IMightyActionSource source)
        {
            EffectUpdate(normalizedTime, source);
            VfxUpdate(normalizedTime);
        }

        /// <summary>
        /// The flag is set first so EffectUpdate does not activate the effect twice. The decal is
        /// stopped before the form starts.
        /// </summary>
        private void ActivateEffect(IMightyActionSource source)
        {
            m_effectActivated = true;
            m_effectLogic.OnEffectActivated(source.GetCharacterId());
            m_formLogic.StopDecal();
            m_formLogic.StartForm(source, m_effectLogic);
        }
        

        /// <summary>
        /// Effect progress runs from the activation stamp to the earliest of the roll-lock end,
        /// move-denial and next-attack frames. For example, with activation 0.2, a deactivation of
        /// min(1, 0.6, 0.8) = 0.6 and time 0.4, progress is 0.2 / 0.4 = 0.5. Past the deactivation
        /// frame, progress goes above 1; time 0.8 gives 1.5.
        /// </summary>
        private void EffectUpdate(float normalizedTime, IMightyActionSource source)
        {
            if (m_data.m_effect.m_hasTimeStampActivation)
            {
                if (!m_effectActivated && m_data.m_effect.m_activationTimeStamp < normalizedTime)
                {
                    ActivateEffect(source);
                }
            }

            // Nothing is reported until time passes the activation stamp, even for effects without
            // timestamp activation.
            if(m_data.m_effect.m_activationTimeStamp >= normalizedTime)//anim is activating
            {
                return;
            }
               
            float deactivationTimeStamp = Mathf.Min(m_data.m_rollLockedNormEnd, m_data.m_moveDenialNormFrame, m_data.m_nextAttackNormFrame);
            float progressDuration = deactivationTimeStamp - m_data.m_effect.m_activationTimeStamp;
            float progress = (normalizedTime - m_data.m_effect.m_activationTimeStamp) / progressDuration;
            
            // The effect counts as active until normalized time reaches 1.
            bool isActive = normalizedTime < 1;
            float effectProgress = progress;
            
            NoticeActionEffectProgressChanged(isActive, effectProgress);
        }
        
        /// <summary>
        /// Starts the effect VFX once its start stamp is reached. Because of the else-if, it cannot
        /// end in the same tick it starts, and it ends only if the end stamp is after the start
        /// stamp. Camera-oriented VFX copy only the main camera's yaw. The sound uses the VFX start
        /// stamp even when there is no fx object.
        /// </summary>
        private void VfxUpdate(float normalizedTime)
        {
            if (m_data.m_effect.m_effectVfx.m_fxObject != null)
            {
                if (!m_vfxStarted && m_data.m_effect.m_effectVfx.m_startTimeStamp <= normalizedTime)
                {
                    StartActionVfx();
                    m_vfxStarted = true;
                }
                else if(m_data.m_effect.m_effectVfx.m_endTimeStamp > m_data.m_effect.m_effectVfx.m_startTimeStamp
                        && !m_vfxStopped && m_data.m_effect.m_effectVfx.m_endTimeStamp <= normalizedTime)
                {
                    m_vfxComponent.EndVfx();
                    m_vfxStopped = true;
                }
                
                if (m_data.m_effect.m_effectVfx.m_cameraOriented)
                {
                    var vfxLayInstanceTransform = m_vfxComponent.GetGameObject().transform;
                    vfxLayInstanceTransform.rotation = UnityEngine.Quaternion.Euler(0, 
                        UnityEngine.Camera.main.transform.rotation.eulerAngles.y,
                        0);
                }
            }

            if (!m_sfxStarted && m_sfxComponent != null && m_data.m_effect.m_effectVfx.m_startTimeStamp <= normalizedTime)
            {
                m_sfxStarted = true;
                m_sfxComponent.Play(ActionEffect.m_effectSound);
            }
        }
        
        public CooldownType ActionCooldownType
        {
            get { return m_data.m_cooldownType; }
        }
        
        /// <summary>
        /// Sets the cooldown to the full value and notifies the single cooldown watcher.
        /// </summary>
        public virtual void StartCooldown()
        {
            m_Cooldown = m_data.m_cooldownValue;
            
            if (m_OnActionCooldownProgressChanged != null)
            {
                m_OnActionCooldownProgressChanged();
            }
        }
        
        public void ResetCooldown()
        {
            // Subtracting the full value always clamps the cooldown to 0.
            DecreaseCooldown(m_data.m_cooldownValue);
        }
        
        /// <summary>
        /// Action Cooldown lower it based on value
        /// </summary>
        public virtual bool DecreaseCooldown(float value)
        {
            return ModifyCooldown(value, false);
        }

        /// <param name="isValueRelative">if true, it will calculate the value as a percentage of cooldown pleaser, else will use value as is</param>
        public virtual bool ModifyCooldown(float value, bool isValueRelative)
        {
            if (isValueRelative)
            {
                value = m_data.m_cooldownValue * value;
            }

            m_Cooldown = Mathf.Min(m_data.m_cooldownValue, Mathf.Max(0, m_Cooldown - value));
            
            if (m_OnActionCooldownProgressChanged != null)
            {
                m_OnActionCooldownProgressChanged();
            }

            return !IsInCooldown();
        }
        
        public bool IsInCooldown()
        {
            // An action with CooldownType.None is never in cooldown, whatever m_Cooldown holds.
            return ActionCooldownType != CooldownType.None && m_Cooldown > 0;
        }

        /// <summary>
        /// Progress is 1 minus remaining over total. For example, 2.5 remaining of 10 gives 0.75.
        /// It is 1 for CooldownType.None or a zero total, which also avoids dividing by zero.
        /// </summary>
        public float GetCooldownProgress()
        {
            if (ActionCooldownType == CooldownType.None || Math.Abs(m_data.m_cooldownValue) < float.Epsilon)
            {
                return 1.0f;
            }
            else
            {
                return  1 - m_Cooldown/m_data.m_cooldownValue;
            }
        }
        
        public void RegisterActionCooldownProgressWatcher(OnActionCooldownProgressChanged onActionCooldownProgressChanged)
        {
            // Replaces any earlier watcher; only one is kept.
            m_OnActionCooldownProgressChanged = onActionCooldownProgressChanged;
        }

        public void RegisterActionEffectProgressWatcher(OnActionEffectProgressChanged onActionEffectProgressChanged)
        {
            m_OnActionEffectProgressChanged = onActionEffectProgressChanged;
        }
        
        protected void NoticeActionEffectProgressChanged(bool isActive, float progress)
        {
            if (m_OnActionEffectProgressChanged != null)
            {
                m_OnActionEffectProgressChanged.Invoke(isActive, progress);
            }
        }

        public void RegisterActionActivityWatcher(OnActionActivityChanged onActionActivityChanged)
        {
            m_OnActionActivityChanged = onActionActivityChanged;
        }
        
        protected void NoticeActionActivityChanged(bool isActive)
        {
            if (m_OnActionActivityChanged != null)
            {
                m_OnActionActivityChanged.Invoke(isActive);
            }
        }
        
        public void SetActionTrackingMarkers(MightyActionTrackingMarkers actionTrackingMarkers)
        {
            m_effectLogic.SetActionTrackingMarkers(actionTrackingMarkers);
        }
        
        #region Members
        
        protected ActionEffectLogic m_effectLogic;
        protected ActionFormLogic m_formLogic;
        protected MightyActionData m_data;
        /// <summary>
        /// Set only by Initialize; StartAction checks it.
        /// </summary>
        private bool _Initialized;
        
        /// <summary>
        /// Stops EffectUpdate from activating a timestamped effect more than once per run.
        /// </summary>
        private bool m_effectActivated;
        
        /// <summary>
        /// Each AttachVfx call overwrites this and m_vfxAttachTransform.
        /// </summary>
        private GameObject m_vfxInstance;
        private VfxComponentBase m_vfxComponent;
        private VfxComponentBase m_prepareVfxComponent;
        private VfxComponentBase m_chargeVfxComponent;
        private Transform m_vfxAttachTransform;
        private bool m_vfxStarted;
        private bool m_vfxStopped;
        
        private AudioComponent m_sfxComponent;
        private bool m_sfxStarted;

        protected OnActionCooldownProgressChanged m_OnActionCooldownProgressChanged;
        /// <summary>
        /// Remaining cooldown, in the same units as m_cooldownValue. Kept between 0 and that value
        /// by ModifyCooldown.
        /// </summary>
        protected float m_Cooldown;
        protected OnActionEffectProgressChanged m_OnActionEffectProgressChanged;
        protected OnActionActivityChanged       m_OnActionActivityChanged;
        
        /// <summary>
        /// Handed to both the form logic and the effect logic on every StartAction.
        /// </summary>
        public ActionAdditionalData AdditionalData = new ActionAdditionalData();
        
        #endregion
    }
}
