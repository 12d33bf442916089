/*
 * Drives a character's visuals: Animator parameters, a per-character material tint, an optional
 * blob shadow and pooled buff effects. The constructor copies the character material, pre-creates
 * pools for effect prefabs named by animation events, and may create a blob shadow. Initialize,
 * through Reset, must run before state callbacks work: it rebinds the animator, caches the
 * controller's state behaviours and notifiers, points them at the character's callbacks and puts
 * the copied material on every renderer. The owner calls ManualUpdate each frame to fade the hit
 * blink and move the rim colour toward its target. StartBuff and StopBuff keep the active buff
 * list, which sets the rim colour, and a per-buff list of pooled effects.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Rendavio;
namespace WelroLor
{
    public class InGameVisualComponent : CharacterVisualComponent
	{
		/// <summary>
		/// Names of foot bones, searched with FindDeepChild when the blob shadow is created.
		/// </summary>
		private static class BoneNameFromGearSlot
		{
			public const string RightFoot = "Bip001 R Foot";
			public const string LeftFoot = "Bip001 L Foot";
		}
		
		/// <summary>
		/// Animator parameter names, matched by string, so each must equal a parameter in the
		/// controller. The death trigger parameter is "Die", while the matching state in StateNames
		/// is "Death".
		/// </summary>
		private static class InGameCharacterTriggers
		{
			public const string Action = "Action";
			
			public const string IsAlerted = "IsAlerted";
			
			public const string IsInAction = "IsInAction";
			public const string Roll = "Roll";
			public const string Death = "Die";
			public const string Revive = "Revive";
			public const string Spawn = "Spawn";
			
			public const string ActionType = "ActionType";
			public const string ActionIndex = "ActionIndex";
			public const string ActionDuration = "ActionDuration";
			public const string AnimationDuration = "AnimationDuration";
			public const string AnimationTimeFactor = "AnimationTimeFactor";
			public const string MoveSpeed = "MoveSpeed";
			
			public const string CanMove = "CanMove";
			public const string CanAct = "CanAct";
			public const string CanRoll = "CanRoll";
			public const string CanTurnToTarget = "CanTurnToTarget";
			
			public const string MoveCancelAvailableTime = "MoveCancelAvailableTime";
			public const string ActCancelAvailableTime = "ActCancelAvailableTime";
			public const string RollCancelLockedTimeStart = "RollCancelLockedTimeStart";
			public const string RollCancelLockedTimeEnd = "RollCancelLockedTimeEnd";
			public const string TurnToTargetMaxTime = "TurnToTargetMaxTime";
			public const string IsCancellable = "IsCancellable";
			public const string PrepareAction = "PrepareAction";
			public const string AbortAction = "AbortAction";
			public const string StartEscapeTime = "StartEscapeTime";
			public const string EndEscapeTime = "EndEscapeTime";
			public const string IsEscapeMove = "IsEscapeMove";
			public const string IsEscaping = "IsEscaping";
		}
		
		/// <summary>
		/// Compared with the StateName of cached behaviours and notifiers in
		/// SetAnimatorBehaviourData to decide which callback each one gets.
		/// </summary>
		private static class StateNames
		{
			public const string Action = "Action";
			public const string Revive = "Revive";
			public const string Death = "Death";
			public const string Roll = "Roll";
			public const string Spawn = "Spawn";
		}

		/// <summary>
		/// Shader property names written on this character's material copy.
		/// </summary>
		protected static class MaterialParameters
		{
			public const string BlinkColor = "_BlinkColor";
			public const string RimColor = "_RimLightColor";
			public const string Alpha = "_Alpha";
			
			public const string OutlineComp = "_OutlineComp";
			public const string ShadowComp = "_ShadowComp";
		}


        /// <summary>
        /// Both lists stay empty until Reset fills them from the animator, so
        /// SetAnimatorBehaviourData does nothing before then.
        /// </summary>
        private List<SetNormalizedTime> m_behaviours;
		private List<StateCompleteNotifier> m_notifiers;
		private BlobShadow m_blobShadow;

		/// <summary>
		/// Order matters: StopBuff takes the rim colour from the last buff still in this list.
		/// </summary>
		protected List<BuffData> m_currentBuffs = new List<BuffData>();
		/// <summary>
		/// Only the alpha of the blink colour is faded, toward 0, by UpdateBlink. Hit sets it to
		/// white with alpha 1.
		/// </summary>
		protected Color m_blinkColor;
		protected float m_blinkDampingFactor = 1.0f;
		protected Color m_hitBlinkColor = Color.white;
		protected float m_hitBlinkDampingFactor = 0.15f;
		/// <summary>
		/// The rim colour starts white with alpha 0, and UpdateRim damps it toward
		/// m_rimColorTarget.
		/// </summary>
		protected Color m_rimColor = new Color(1f, 1f, 1f, 0);
		protected Color m_rimColorTarget = new Color(1f, 1f, 1f, 0);
		protected float m_rimDampingFactor = 1.0f;
		protected Color m_enemyAttackRimColor = new Color(1f, 0, 0, 2);
		protected float m_enemyAttackDampingFactor = 0.2f;

		private const string c_hitReflectVfxBoneName = "Bip001_Bone_Fx_Center";
		
		/// <summary>
		/// Each buff keeps its list after it stops; StopBuffVfx only empties the list, so
		/// restarting the buff reuses it.
		/// </summary>
		private Dictionary<BuffData, List<PoolElement>> m_dictionaryBuffVfxPerBuff = new Dictionary<BuffData, List<PoolElement>>();

        public InGameVisualComponent(BaseCharacter character) : base(character)
        {
            m_behaviours = new List<SetNormalizedTime>();
			m_notifiers = new List<StateCompleteNotifier>();
			// The copy lets blink, rim, outline and shadow settings change this character only,
			// not others sharing the source material.
			m_material = new Material(character.CharacterMaterial);

			// Reads m_animator and its controller, so the base constructor must already have
			// assigned both.
			CreatePoolsForAnimationDrivenVfx();
			// A blob shadow is made only for characters that have a shadow, and only when planar
			// character shadows are off in the device parameters.
			if (character.HasShadow && !Rendavio.SingletonMonoBehaviour<MightyDeviceParams>.Instance.CharacterPlanarShadows)
			{
				this.CreateBlobShadow(((GameCharacter)character), character.gameObject.transform);
			}
        }
        
        /// <summary>
        /// Scans every event of every clip in the current controller. Only events calling
        /// StartAnimationVfx or StartAnimationVfxOnBone are used. Their object reference is either
        /// a GameObject prefab or an AnimationVfxInfo holding the prefab in m_vfx.m_fxObject. Each
        /// prefab gets a pool, made only if needed, starting at 5 elements and doubling when empty.
        /// </summary>
        private void CreatePoolsForAnimationDrivenVfx()
		{
			AnimationClip[] clips = m_animator.runtimeAnimatorController.animationClips;
			foreach (AnimationClip clip in clips)
			{
				AnimationEvent[] events = clip.events;
				foreach (AnimationEvent evt in events)
				{
					if (evt.functionName == "StartAnimationVfx" || evt.functionName == "StartAnimationVfxOnBone")
					{
						GameObject prefab = evt.objectReferenceParameter as GameObject;
						// Null here means either no reference or a reference that is not a
						// GameObject. A null AnimationVfxInfo skips the event.
						if (prefab == null)
                        {
                            AnimationVfxInfo data = (AnimationVfxInfo)evt.objectReferenceParameter;
                            if (data != null)
                            {
                                prefab = data.m_vfx.m_fxObject;
                            }
                            else
                            {
                                continue;
                            }
                        }
						
						WelroLorPoolManager._CreatePoolIfNeeded(prefab, null, PoolEmptyStrategy.Extend_Double, 5);
					}
				}
			}
		}
		
        private void CreateBlobShadow(GameCharacter character, Transform parent)
		{
			// Instantiate
			GameObject blobShadowObj = GameObject.Instantiate(SingletonMonoBehaviour<MightyDataManager>.Instance.BlobShadowPrefab) as GameObject;
			blobShadowObj.transform.SetParent(parent);
			// Sits 0.2 units below the parent's origin, in local space.
			blobShadowObj.transform.localPosition = new Vector3(0.0f, -0.2f, 0.0f);
			
			m_blobShadow = blobShadowObj.GetComponent<BlobShadow>();

			// Acquire foot individually to deal with asymmetrical characters, e.g. one-legged.
			// The method we use will only return one object, so we have to acquire the feet individually.
			Transform footLeft = transform.FindDeepChild(BoneNameFromGearSlot.LeftFoot);
			Transform footRight = transform.FindDeepChild(BoneNameFromGearSlot.RightFoot);
			// The feet are searched under this component's transform, not under the parent passed
			// in.
			m_blobShadow.SetFeet(footLeft, footRight);
		}

		public void Initialize()
        {
            //rebind animator and preloads its behaviours and notifiers
            this.Reset();
        }

        /// <summary>
        /// Lists are cleared before refilling, so calling Reset again does not duplicate cached
        /// behaviours or notifiers. The blob shadow is switched back on and rescaled here, which
        /// undoes StartDeath's hiding.
        /// </summary>
        public virtual void Reset()
		{
			//default rebinding...
			m_animator.Rebind();
			
			m_behaviours.Clear();
            SetNormalizedTime[] behaviours = m_animator.GetBehaviours<SetNormalizedTime>();
            for(int i = 0; i < behaviours.Length; i++)
            {
				m_behaviours.Add(behaviours[i]);
            }
			
			m_notifiers.Clear();
			StateCompleteNotifier[] notifiers = m_animator.GetBehaviours<StateCompleteNotifier>();
			for(int i = 0; i < notifiers.Length; i++)
			{
				m_notifiers.Add(notifiers[i]);
			}

			// Throws InvalidCastException if the character is not a GameCharacter.
			SetAnimatorBehaviourData((GameCharacter)character);



			for (int i = 0; i < m_renderers.Count; i++)
			{
				m_renderers[i].sharedMaterial = m_material;
			}
			
			// Unity's bool conversion is false both for null and for a destroyed shadow.
			if(m_blobShadow)
			{
				GameCharacter gameCharacter = (GameCharacter)character;
				m_blobShadow.SetScaleFactor(gameCharacter.GetCharacterScale());
				m_blobShadow.SetActive(true);
			}
		}

		/// <summary>
		/// Action and Roll states share one update and one length function, and both complete
		/// through ActionCompleteFunction. Revive and Spawn get no update function. States with
		/// other names keep whatever delegates they already had.
		/// </summary>
		public void SetAnimatorBehaviourData(ICharacterAnimatorCallbacks animatorCallbacks)
		{
            for (int i = 0; i < m_behaviours.Count; i++)
            {
                SetNormalizedTime behaviour = m_behaviours[i];

                switch (behaviour.StateName)
                {
                    case InGameVisualComponent.StateNames.Action:
                    case InGameVisualComponent.StateNames.Roll:
                        behaviour.UpdateFunction = new NormTimeUpdateDelegate(animatorCallbacks.ActionUpdateFunction);
                        behaviour.AnimLengthFunction = new NormTimeUpdateDelegate(animatorCallbacks.AnimLengthFunction);
                        break;
                    case InGameVisualComponent.StateNames.Revive:
                    case InGameVisualComponent.StateNames.Spawn:
                        behaviour.UpdateFunction = null;
                        break;
                }
            }
			
			for(int i = 0; i < m_notifiers.Count; i++)
			{
				StateCompleteNotifier notifier = m_notifiers[i];

				switch (notifier.StateName)
				{
				case InGameVisualComponent.StateNames.Death:
					notifier.StateCompleteFct = new StateCompleteFunction(animatorCallbacks.DeathCompleteFunction);
					break;
				case InGameVisualComponent.StateNames.Revive:
					notifier.StateCompleteFct = new StateCompleteFunction(animatorCallbacks.ReviveCompleteFunction);
					break;
					case InGameVisualComponent.StateNames.Spawn:
					notifier.StateCompleteFct = new StateCompleteFunction(animatorCallbacks.SpawnCompleteFunction);
					break;
				case InGameVisualComponent.StateNames.Action:
				case InGameVisualComponent.StateNames.Roll:
					notifier.StateCompleteFct = new StateCompleteFunction(animatorCallbacks.ActionCompleteFunction);
					break;
				}
			}
		}
		
		/// <summary>
		/// The cached behaviours and notifiers still belong to the old controller until Reset runs
		/// again. The pools made in the constructor are not rebuilt for the new controller's
		/// events.
		/// </summary>
		public void SetCharacterAnimator(RuntimeAnimatorController controller)
        {
            m_animator.runtimeAnimatorController = controller;
		}

		/// <summary>
		/// The blink and rim fades advance only when the owner calls this, using
		/// TimeManager.GameDeltaTime.
		/// </summary>
		public virtual void ManualUpdate()
        {
			UpdateBlink();
            UpdateRim();
		}
		
		public void LateUpdate()
		{
			if(m_blobShadow)
			{
				m_blobShadow.ManualLateUpdate();
			}
		}
		
		public void Move(float speed)
        {
            m_animator.SetFloat(InGameVisualComponent.InGameCharacterTriggers.MoveSpeed, speed);
		}
		
		/// <summary>
		/// These getters read back Animator flags that this component never writes, except CanAct
		/// in ResetAction.
		/// </summary>
		public bool CanTurnToTarget()
		{
			return m_animator.GetBool(InGameCharacterTriggers.CanTurnToTarget);
		}
		
		public bool CanCancelWithAction()
		{
			return m_animator.GetBool(InGameCharacterTriggers.CanAct);
		}

		public bool CanCancelWithMove()
        {
            return m_animator.GetBool(InGameVisualComponent.InGameCharacterTriggers.CanMove);
		}
		
		public bool CanCancelWithRoll()
		{
			return m_animator.GetBool(InGameCharacterTriggers.CanRoll);
		}

		public bool IsEscaping()
		{
			return m_animator.GetBool(InGameVisualComponent.InGameCharacterTriggers.IsEscaping);
		}
		
		public void SetAlerted(bool state)
        {
            m_animator.SetBool(InGameVisualComponent.InGameCharacterTriggers.IsAlerted, state);
		}

        public void Spawn()
        {
            m_animator.SetTrigger(InGameVisualComponent.InGameCharacterTriggers.Spawn);
        }

        /// <summary>
        /// The alias value holds the action type in its tens digit and the index in its units
        /// digit; for example, 23 gives ActionType 2 and ActionIndex 3. The Action state is
        /// replayed from normalized time 0 on the first layer containing it, and then every timing
        /// parameter is overwritten.
        /// </summary>
        public void StartAnimation(ActionAnimationAlias animType, bool canBeCanceled = true, float canMoveTime = 1.0f, float canActTime = 1.0f
			, float lockRollTimeStart = 0.0f, float lockRollTimeEnd = 1.0f, float actionDuration = 0.0f, float animationDuration = 0.0f
			, float animationTimeFactor = 1.0f, bool prepareAction = false, bool canEscape = false, float startEscapeTime = 0.0f, float endEscapeTime = 1.0f, float turnToTargetMaxTime = 0)
        {
            int actionType = (int)Mathf.Floor((int)animType / 10.0f);
            int actionIndex = ((int)animType) % 10;
            m_animator.Play(InGameVisualComponent.InGameCharacterTriggers.Action, -1, 0.0f);
            m_animator.SetBool(InGameVisualComponent.InGameCharacterTriggers.Action, true);

            m_animator.SetFloat(InGameVisualComponent.InGameCharacterTriggers.ActionType, (float)actionType);
            m_animator.SetFloat(InGameVisualComponent.InGameCharacterTriggers.ActionIndex, (float)actionIndex);
            m_animator.SetFloat(InGameVisualComponent.InGameCharacterTriggers.ActionDuration, actionDuration);
            m_animator.SetFloat(InGameVisualComponent.InGameCharacterTriggers.AnimationDuration, animationDuration);
            m_animator.SetFloat(InGameVisualComponent.InGameCharacterTriggers.AnimationTimeFactor, animationTimeFactor);
            m_animator.SetFloat(InGameVisualComponent.InGameCharacterTriggers.MoveCancelAvailableTime, canMoveTime);
            m_animator.SetFloat(InGameVisualComponent.InGameCharacterTriggers.ActCancelAvailableTime, canActTime);
            m_animator.SetFloat(InGameVisualComponent.InGameCharacterTriggers.RollCancelLockedTimeStart, lockRollTimeStart);
            m_animator.SetFloat(InGameVisualComponent.InGameCharacterTriggers.RollCancelLockedTimeEnd, lockRollTimeEnd);
            m_animator.SetBool(InGameVisualComponent.InGameCharacterTriggers.IsCancellable, canBeCanceled);
            m_animator.SetBool(InGameVisualComponent.InGameCharacterTriggers.PrepareAction, prepareAction);
            m_animator.SetBool(InGameVisualComponent.InGameCharacterTriggers.IsEscapeMove, canEscape);
			m_animator.SetFloat(InGameVisualComponent.InGameCharacterTriggers.StartEscapeTime, startEscapeTime);
			m_animator.SetFloat(InGameVisualComponent.InGameCharacterTriggers.EndEscapeTime, endEscapeTime);
			m_animator.SetFloat(InGameCharacterTriggers.TurnToTargetMaxTime, turnToTargetMaxTime);
		}
		
		public void ResetAction()
		{
			m_animator.SetBool(InGameCharacterTriggers.CanAct, true);
		}

		public void AbortAction()
        {
            m_animator.SetTrigger(InGameVisualComponent.InGameCharacterTriggers.AbortAction);
        }

        /// <summary>
        /// Goes through the Roll trigger instead of Play, always marks the roll cancellable, and
        /// leaves ActionType, ActionIndex, the animation duration and time factor, PrepareAction
        /// and TurnToTargetMaxTime at their last values.
        /// </summary>
        public void StartRoll(float actionDuration = 0.0f, float canMoveTime = 1.0f, float canActTime = 1.0f, float lockRollTimeStart = 0.0f, float lockRollTimeEnd = 1.0f, bool canEscape = false, float startEscapeTime = 0.0f, float endEscapeTime = 1.0f)
        {
            m_animator.SetTrigger(InGameVisualComponent.InGameCharacterTriggers.Roll);

            m_animator.SetFloat(InGameVisualComponent.InGameCharacterTriggers.ActionDuration, actionDuration);
            m_animator.SetBool(InGameVisualComponent.InGameCharacterTriggers.IsCancellable, true);
            m_animator.SetFloat(InGameVisualComponent.InGameCharacterTriggers.MoveCancelAvailableTime, canMoveTime);
            m_animator.SetFloat(InGameVisualComponent.InGameCharacterTriggers.ActCancelAvailableTime, canActTime);
            m_animator.SetFloat(InGameVisualComponent.InGameCharacterTriggers.RollCancelLockedTimeStart, lockRollTimeStart);
            m_animator.SetFloat(InGameVisualComponent.InGameCharacterTriggers.RollCancelLockedTimeEnd, lockRollTimeEnd);
            m_animator.SetBool(InGameVisualComponent.InGameCharacterTriggers.IsEscapeMove, canEscape);
            m_animator.SetFloat(InGameVisualComponent.InGameCharacterTriggers.StartEscapeTime, startEscapeTime);
            m_animator.SetFloat(InGameVisualComponent.InGameCharacterTriggers.EndEscapeTime, endEscapeTime);
        }
		
		/// <summary>
		/// Hides the shadow and resets the Action, Revive and AbortAction parameters before setting
		/// Die, so none left pending from earlier fires after the death starts.
		/// </summary>
		public virtual void StartDeath(EndFadeDelegate fct)
        {
            if (m_blobShadow)
			{
				m_blobShadow.SetActive(false);
			}
			m_animator.ResetTrigger(InGameVisualComponent.InGameCharacterTriggers.Action);
			m_animator.ResetTrigger(InGameVisualComponent.InGameCharacterTriggers.Revive);
			m_animator.ResetTrigger(InGameVisualComponent.InGameCharacterTriggers.AbortAction);
			m_animator.SetTrigger(InGameVisualComponent.InGameCharacterTriggers.Death);
		}

		public void StartRevive()
        {
			if (m_blobShadow)
			{
				m_blobShadow.SetActive(true);
			}

			m_animator.SetTrigger(InGameCharacterTriggers.Revive);
		}

        public void DisableCurrentNotifiers()
		{
			for (int i = 0; i < m_notifiers.Count; i++)
			{
				m_notifiers[i].Disable();
			}
		}

		/// <summary>
		/// The colour is written to the material at once, so the flash shows before the next
		/// ManualUpdate starts fading it at factor 0.15.
		/// </summary>
		public void Hit()
		{
			m_blinkColor = m_hitBlinkColor;
			m_blinkDampingFactor = m_hitBlinkDampingFactor;

			m_material.SetColor(MaterialParameters.BlinkColor, m_blinkColor);
		}

        /// <summary>
        /// Flashes as in Hit and, if a reflect prefab is set, takes a pooled effect to the centre
        /// bone. The scale is applied to each child rather than to the root, and the completion
        /// delegate returns the effect to its pool.
        /// </summary>
        public void HitReflect(float vfxScale)
        {
            Hit();

            GameObject vfxPrefab = SingletonMonoBehaviour<InGameVFX>.Instance.ReflectHitVfxPrefab;
            if (vfxPrefab)
            {
                GameObject vfx = WelroLorPoolManager.GetFreeElement(vfxPrefab);

                Transform vfxTransform = vfx.transform;
                vfxTransform.position = GetAttachTransform(c_hitReflectVfxBoneName).position;
                for (int i = 0; i < vfx.transform.childCount; ++i)
                {
                    Transform child = vfxTransform.GetChild(i);
                    child.localScale = Vector3.one * vfxScale;
                }
								
				ComposedVfx vfxComponent = vfx.GetComponent<ComposedVfx>();
				vfxComponent.SetCompletionDelegate(ComposedVfx.s_ReturnToPoolCompleteFunc);
                vfxComponent.ActivateVFX();
            }
        }

        /// <summary>
        /// The rim takes the colour of the first set stat effect, starting at alpha 0 with target
        /// alpha equal to BuffColors.Power and damping 0.2, so it fades in. The buff is appended
        /// even if already present; starting it twice puts it in the list twice.
        /// </summary>
        public void StartBuff(BuffData buff)
        {
            Color oldRimColor = m_rimColor;

            int index = GetBuffRimColorIndex(buff);
            Color col = GetBuffColor(index);

			float rimColorPower = SingletonMonoBehaviour<MightyDataManager>.Instance.BuffColors.Power;
            m_rimColor = new Color(col.r, col.g, col.b, 0.0f);
            m_rimColorTarget = new Color(col.r, col.g, col.b, rimColorPower);
            m_rimDampingFactor = 0.2f;

            m_currentBuffs.Add(buff);
			
			// VFX
			if (buff.BuffVfxArray != null)
			{
				List<PoolElement> buffVfxList = null;
                // A restarted buff first returns its previous effects to the pool and then reuses
                // its list.
                if (m_dictionaryBuffVfxPerBuff.ContainsKey(buff))
                {
                    buffVfxList = m_dictionaryBuffVfxPerBuff[buff];
					StopBuffVfx(buff);
                }
                else
                {
                    buffVfxList = new List<PoolElement>();
                    m_dictionaryBuffVfxPerBuff.Add(buff, buffVfxList);
                }
                
				foreach (BuffVfxData buffVfx in buff.BuffVfxArray)
				{
					if (null == buffVfx.m_fxObject)
					{
						// Effects taken from earlier array entries are already active and in the
						// list when this throws.
						throw new ArgumentNullException("VfxPrefab", "invalid BuffVfxData");
					}
					
					PoolElement vfxElement = WelroLorPoolManager.GetFreeElement<PoolElement>(buffVfx.m_fxObject);
					buffVfxList.Add(vfxElement);

					ComposedVfx vfx = vfxElement.GetComponent<ComposedVfx>();
					Transform vfxTransform = vfx.GetGameObject().transform;
					Vector3 vfxOffset = Vector3.zero;
					// "None" attaches to this component's transform. The offset is each axis of
					// (bounds size + local bounds centre) multiplied by BBoxOffsetRatio; for
					// example, size (1,2,1), centre (0,1,0) and ratio (0,0.5,0) give an offset of
					// (0,1.5,0). Without a collider the offset is zero.
					if (buffVfx.m_boneName == "None")
					{
						// Attach to root
						Vector3 size = Vector3.zero;
						if (null != character)
						{
							Collider boundingBox = character.GetComponent<Collider>();
							if (null != boundingBox)
							{
								Bounds bounds = boundingBox.bounds;
								size = (bounds.size + this.transform.InverseTransformPoint(bounds.center));
							}
						}
						vfxTransform.SetParent(this.transform, false);
						vfxOffset = Vector3.Scale(size, buffVfx.BBoxOffsetRatio);
					}
					else
					{
						// Attach to bone
						Transform attachPoint = GetAttachTransform(buffVfx.m_boneName);
						vfxTransform.SetParent(attachPoint, false);
						// The rotation is applied after parenting, so AttachedSlotRotation is
						// relative to the bone.
						vfxTransform.Rotate(buffVfx.AttachedSlotRotation);
					}
					
					// Starts from the prefab's own root position, read as a local offset; for a
					// bone attachment vfxOffset is still zero.
					vfxTransform.localPosition = buffVfx.m_fxObject.transform.position + vfxOffset;
					if (buffVfx.m_useCustomStartColor)
					{
						vfx.SetColor(buffVfx.m_startColor);
					}
					vfx.ActivateVFX();
				}
			}
        }

		/// <summary>
		/// Requires the buff to be a key, or the indexer throws. The key is kept with an empty
		/// list.
		/// </summary>
		private void StopBuffVfx(BuffData buff)
		{
			foreach (PoolElement vfx in m_dictionaryBuffVfxPerBuff[buff])
			{
				vfx.ReturnToPool();
			}
			m_dictionaryBuffVfxPerBuff[buff].Clear();
		}

        /// <summary>
        /// Remove takes out only the first occurrence and does nothing if the buff is absent. If
        /// buffs remain, the rim snaps, without a fade, to the last one's colour at full Power,
        /// since the current colour equals the target. Otherwise the target becomes transparent
        /// black and fades at damping 0.2.
        /// </summary>
        public void StopBuff(BuffData buff)
        {
            m_currentBuffs.Remove(buff);

			int count = m_currentBuffs.Count;
            if (count > 0)
            {
                BuffData lastBuff = m_currentBuffs[count - 1];
                Color col = GetBuffColor(GetBuffRimColorIndex(lastBuff));
				Color lastColor = new Color(col.r, col.g, col.b, SingletonMonoBehaviour<MightyDataManager>.Instance.BuffColors.Power);
                m_rimColor = lastColor;
                m_rimColorTarget = lastColor;

                m_material.SetColor(MaterialParameters.RimColor, m_rimColor);
            }
            else
            {
                m_rimColorTarget = new Color(0f, 0f, 0f, 0.0f);
                m_rimDampingFactor = 0.2f;
            }
			
			// VFX
			if (m_dictionaryBuffVfxPerBuff.ContainsKey(buff))
            {
				StopBuffVfx(buff);
            }
        }

        private void UpdateBlink()
		{
			// Stops writing the material once the alpha is no longer above zero.
			if (m_blinkColor.a > 0.0f)
			{
				m_blinkColor.a = ExtendedMath.Damping(m_blinkColor.a, 0, TimeManager.GameDeltaTime, m_blinkDampingFactor);
				m_material.SetColor(MaterialParameters.BlinkColor, m_blinkColor);
			}
		}

		private void UpdateRim()
        {
            Vector4 rimCol = (Vector4)m_rimColor;
            Vector4 rimColTarget = (Vector4)m_rimColorTarget;
            Vector4 rimDiff = rimCol - rimColTarget;

            // Stops once the squared RGBA distance is at most 0.001, so the rim can stay slightly
            // off target; for example, an alpha gap of 0.03 gives 0.0009 and no further update.
            if (rimDiff.sqrMagnitude > 0.001f)
            {
                m_rimColor = ExtendedMath.Damping((Vector4)m_rimColor, (Vector4)m_rimColorTarget, TimeManager.GameDeltaTime, m_rimDampingFactor);

                m_material.SetColor(MaterialParameters.RimColor, m_rimColor);
            }
        }

        /// <summary>
        /// Outline and shadow switching writes the never or equal value of
        /// MaterialCullParameterValues into the shader's comparison property.
        /// </summary>
        public void DeactivateOutline()
        {
            m_material.SetInt(MaterialParameters.OutlineComp, (int)MaterialCullParameterValues.never);
        }

        public void ActivateOutline()
        {
            m_material.SetInt(MaterialParameters.OutlineComp, (int)MaterialCullParameterValues.equal);
        }

        public void DeactivateShadow()
        {
            m_material.SetInt(MaterialParameters.ShadowComp, (int)MaterialCullParameterValues.never);
        }

        public void ActivateShadow()
        {
            m_material.SetInt(MaterialParameters.ShadowComp, (int)MaterialCullParameterValues.equal);
        }

        /// <summary>
        /// Callbacks are rewired after the animator is enabled again.
        /// </summary>
        public void EnableAnimator()
        {
            m_animator.enabled = true;
            SetAnimatorBehaviourData((GameCharacter)character);
        }

        public void DisableAnimator()
        {
            m_animator.enabled = false;
        }

		/// <summary>
		/// "None" means the bone root itself; any other name is searched for among the root's
		/// descendants.
		/// </summary>
		public Transform GetAttachTransform(string boneName)
		{
			if (boneName == "None")
			{
				return m_boneRoot;
			}
			
			Transform attachPoint = m_boneRoot.FindDeepChild(boneName);
			return attachPoint;
		}

        /// <summary>
        /// Returns the position of the first set stat effect, for example 1 for unset, set, set.
        /// When no effect is set it returns int.MaxValue, which GetBuffColor maps to black.
        /// </summary>
        public static int GetBuffRimColorIndex(BuffData buff)
		{
			int index = int.MaxValue;
			BuffStatEffectData[] effects = buff.BuffEffectsData.BuffStatEffects;
			for (int i = 0; i < effects.Length; ++i)
			{
				// only set the first valid one
				if (effects[i].IsSet())
				{
					index = i;
					break;
				}
			}
			return index;
		}
		
		/// <summary>
		/// The index is read as a GameStats value, so BuffStatEffects must follow the GameStats
		/// numbering. Only STR, CHC, CHD and DEF have colours; any other index yields Color.black.
		/// </summary>
		public static Color GetBuffColor(int index)
		{
			BuffColors buffColors = SingletonMonoBehaviour<MightyDataManager>.Instance.BuffColors;
			Color col = Color.black;
			switch ((GameStats)index)
			{
			case GameStats.STR:
				col = buffColors.STR;
				break;
			case GameStats.CHC:
				col = buffColors.CHC;
				break;
			case GameStats.CHD:
				col = buffColors.CHD;
				break;
			case GameStats.DEF:
				col = buffColors.DEF;
				break;
			}
			return col;
		}
    }


}
