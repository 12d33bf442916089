/*
 * Turns an attack effect into damage and hit feedback on each target. ApplyActionEffectToTargets
 * computes one base damage per activation from the effect's damage mode. For each target it then
 * scales that damage, calls Targetable.Hit to fill a shared AttackReport, and plays VFX and SFX
 * from that report. It also shortens the source's HitEnemy cooldowns and reports the summed damage
 * for tracking. Initialize creates the VFX pools that StartHitVFX draws from.
 */
using UnityEngine;
using Rendavio;

namespace WelroLor {
	public struct AttackReport {
		public float Damages;
		public bool IsCritical;
		public bool IsKillingBlow;
		public ActionAdditionalData ActionAdditionalData;
		
		/// <summary>
		/// Clears only the per-hit results; ActionAdditionalData is assigned once per activation
		/// and kept.
		/// </summary>
		public void ClearReport() {
			Damages = 0.0f;
			IsCritical = false;
			IsKillingBlow = false;
		}
	}

	public class AttackEffectLogic : ActionEffectLogic {
        private const string c_hitVfxBoneName = "Bip001_Bone_Fx_Center";

        private float m_randomDamageVariation = 0.1f;
        /// <summary>
        /// One report is reused for all targets: Hit fills it by ref, and ClearReport empties it
        /// before the next target.
        /// </summary>
        private AttackReport m_AttackReportBuffer = new AttackReport();

		public AttackEffectLogic(AttackEffect effect) : base(effect) {
		}

        public override void Initialize(IMightyActionSource source) {
            CreateSpawnedPrefabPools();
        }

        /// <summary>
        /// Creates pools of 10, doubling when empty, for each assigned VFX prefab; this also runs
        /// for subclasses through Initialize.
        /// </summary>
        protected virtual void CreateSpawnedPrefabPools() {
            AttackEffect attackEffect = (AttackEffect)m_effect;

            InitializeHitVFX(attackEffect.m_hitVFX);
            InitializeHitVFX(attackEffect.m_criticalVFX);
            InitializeHitVFX(attackEffect.m_deadlyVFX);
            InitializeHitVFX(attackEffect.m_environmentHitVFX);
            InitializeHitVFX(attackEffect.m_destructibleHitVFX);
        }

        private void InitializeHitVFX(GameObject hitvfx) {
            if(hitvfx == null) {
                return;
            }

            WelroLorPoolManager._CreatePoolIfNeeded(
                hitvfx, 
                null,
                PoolEmptyStrategy.Extend_Double, 
                10);
        }

		public override void OnEffectActivated(ushort sourceId) {
			GameCharacter character = WelroLorEntitiesManager.Instance.GetCharacter(sourceId);
			if(null != character) {
				character.NotifyActionEffectActivation(m_effect);
			}
		}

        public override void ApplyActionEffectToTargets(StatsComponent sourceStats, ushort sourceId, ActionFormReport sourceActionFormReport) {
			AttackEffect attackEffect = (AttackEffect)m_effect;
			GameCharacter sourceCharacter = WelroLorEntitiesManager.Instance.GetCharacter(sourceId);
            
            bool isCrit = false;
            float baseDamage;
            
            // None ends the method before any hit, VFX, cooldown change or tracking. Fixed and
            // unlisted types use the value as is, never critical and without random spread.
            switch (attackEffect.m_damageParametersType) {
                case DamageParametersType.None:
                    return;

                case DamageParametersType.Stats:
                    // mode STATS: la source droit calculer normalement ses dégâts en prenant en compte ses Stats, etc...
                    baseDamage = sourceStats.ComputeAttackDamage(out isCrit);
                    baseDamage *= attackEffect.m_damageParametersValue;
                    // The lower bound is a literal 0.9, so the factor spans [0.9, 0.9 + 2 ×
                    // m_randomDamageVariation]. Example: damage 100, value 1.5 and Random.value
                    // 0.25 give 100 × 1.5 × 0.95 = 142.5.
                    baseDamage *= 0.9f + (UnityEngine.Random.value * m_randomDamageVariation * 2.0f);            // variation d'environ 0.1 en plus ou en moins
                    break;

                case DamageParametersType.Fixed:
                default:
                    // mode Fixed: la valeur absolue est ce qu'on va utiliser
                    baseDamage = attackEffect.m_damageParametersValue;
                    break;
            }

            m_AttackReportBuffer.ActionAdditionalData = this.ActionAdditionalData;

            float totalDamages = 0f;
            
            for (int i = 0, targets = m_effectTargets.Count; i < targets; i++) {
                if(i > m_effectTargets.Count) {
                    break;
                }
                Targetable target = m_effectTargets[i];
                
                float secondaryStrikeModifier = attackEffect.m_secondaryStrikeModifier;

                // The source's current target gets full damage. Other targets, or all targets when
                // the source character is not found, get the secondary modifier. Example: 142.5
                // with modifier 0.5 and PowerRatio 1 sends 71.25.
                if(sourceCharacter != null && sourceCharacter.TargetComponent.CurrentTarget == target) {
                    secondaryStrikeModifier = 1f;
                }
                target.Hit(ActionEffectTypes.Physical, baseDamage * secondaryStrikeModifier * attackEffect.PowerRatio, isCrit, sourceId, attackEffect.m_onHitShakeFactor, attackEffect.m_canBeEscaped, ref m_AttackReportBuffer);

				// From here on, the report's actual damage, critical and killing-blow values drive
				// effects, cooldowns and the total, not the computed amount.
				StartHitVFX(target, m_AttackReportBuffer.Damages, m_AttackReportBuffer.IsCritical, m_AttackReportBuffer.IsKillingBlow);
				StartHitSFX(target, m_AttackReportBuffer.Damages, m_AttackReportBuffer.IsCritical, m_AttackReportBuffer.IsKillingBlow);
                
                if(sourceCharacter != null && (!m_AttackReportBuffer.Damages.FloatLessOrEquals(0f))) {
                    sourceCharacter.DecreaseActionCooldowns(CooldownType.HitEnemy, m_effect.m_cooldownDecreasePerHit);
                }

                totalDamages += m_AttackReportBuffer.Damages;

                m_AttackReportBuffer.ClearReport();
            }
            // The per-effect reduction applies once if the summed damage is positive, on top of
            // one per-hit reduction for each damaged target; tracking gets the total even when it
            // is zero.
            if(sourceCharacter != null && (!totalDamages.FloatLessOrEquals(0f))) {
                sourceCharacter.DecreaseActionCooldowns(CooldownType.HitEnemy, m_effect.m_cooldownDecreasePerEffect);
            }

            MightyBaseGame.Instance.TrackDamage(m_actionTrackingMarkers, totalDamages);
        }

        public override void Reset() {
        }

        /// <summary>
        /// Spawns one pooled VFX at position, sets each direct child's local scale to scale, and
        /// returns the element to its pool on completion.
        /// </summary>
        public void StartHitVFX(Vector3 position, TargetableSide side = TargetableSide.None, float damage = 0.0f, float scale = 1.0f, bool isCritical = false, bool killingBlow = false) {
            // Zero damage shows nothing except on Destructible or None sides.
            if(damage == 0.0f && side != TargetableSide.Destructible && side != TargetableSide.None) {
                return;
            }
            
            GameObject vfxInstance = null;
            AttackEffect attackEffect = (AttackEffect)m_effect;

            // Priority is killing blow, then critical, both skipped for Destructible. Next come
            // the Destructible prefab and the environment prefab for side None, else the plain hit
            // prefab, which may be unset.
            if(killingBlow && side != TargetableSide.Destructible && attackEffect.m_deadlyVFX != null) {
                vfxInstance = attackEffect.m_deadlyVFX;
            } else if(isCritical && side != TargetableSide.Destructible && attackEffect.m_criticalVFX != null) {
                vfxInstance = attackEffect.m_criticalVFX;
            } else if(side == TargetableSide.Destructible && attackEffect.m_destructibleHitVFX != null) {
                vfxInstance = attackEffect.m_destructibleHitVFX;
            } else if(side == TargetableSide.None && attackEffect.m_environmentHitVFX != null) {
                vfxInstance = attackEffect.m_environmentHitVFX;
            } else {
                vfxInstance = attackEffect.m_hitVFX;
            }
            
            if(vfxInstance != null) {
                GameObject poolElement = WelroLorPoolManager.GetFreeElement(vfxInstance);
                Transform poolElementTransform = poolElement.transform;
                poolElementTransform.position = position;
                for (int i = 0; i < poolElement.transform.childCount; i++) {
                    Transform child = poolElementTransform.GetChild(i);
                                        
                    child.localScale = Vector3.one * scale;
                }
                ComposedVfx poolVfx = poolElement.GetComponent<ComposedVfx>();
                poolVfx.SetCompletionDelegate(ComposedVfx.s_ReturnToPoolCompleteFunc);
                poolVfx.ActivateVFX();
            }
        }

        /// <summary>
        /// Spawns one unit above the target's origin unless its hierarchy contains the named hit
        /// bone.
        /// </summary>
        private void StartHitVFX(Targetable targetable, float damage, bool isCritical, bool killingBlow) {
            Vector3 targetableExclusivePosition = Vector3.up;
            Vector3 position = targetable.transform.position + targetableExclusivePosition;

            Transform hitVfxBone = targetable.transform.FindDeepChild(c_hitVfxBoneName);
            if(hitVfxBone != null) {
                position = hitVfxBone.position;
            }
            
            StartHitVFX(position, targetable.Side, damage, targetable.GetHitVFXScale(), isCritical, killingBlow);
        }

        /// <summary>
        /// Plays on the target's own audio component. Zero damage is silent unless the target is
        /// Destructible, and without m_hitSFX nothing plays even if other clips are set. Clip
        /// priority follows the VFX: killing blow, critical, then plain hit.
        /// </summary>
        private void StartHitSFX(Targetable targetable, float damage, bool isCritical, bool killingBlow) {
            if(damage == 0.0f && targetable.Side != TargetableSide.Destructible) {
                return;
            }
            
            AttackEffect attackEffect = (AttackEffect)m_effect;
            
            if(attackEffect.m_hitSFX == null) {
                return;
            }

            AudioComponent audioComponent = targetable.GetAudioComponentDelegate();
            if(audioComponent == null) {
                return;
            }

            if(killingBlow && targetable.Side != TargetableSide.Destructible && attackEffect.m_deadlySFX) {
                audioComponent.Play(attackEffect.m_deadlySFX);
            } else if(isCritical && targetable.Side != TargetableSide.Destructible && attackEffect.m_criticalSFX != null) {
                audioComponent.Play(attackEffect.m_criticalSFX);
            } else {
                audioComponent.Play(attackEffect.m_hitSFX);
            }
        }
	}
}
