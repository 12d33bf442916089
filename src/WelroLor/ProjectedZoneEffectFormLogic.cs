/*
 * Places a set number of zone effects at randomized points around a target, either directly or
 * after pooled ProjectedZoneEffect objects carry them there. StartDecal or StartForm fills
 * m_positions once through ComputePositions; StartForm consumes and clears it, so decals shown
 * during the wind-up mark the same spots the effects use. Spawned effects and decals sit in lists
 * that their ReturnToPoolWatcher callbacks shrink, and Abort walks the effect list to stop
 * channeled effects. m_decalCanBeRemoved keeps decals up after a projected launch until the
 * landing callback clears them.
 */
using UnityEngine;
using System.Collections.Generic;
using Rendavio;
using System;

namespace WelroLor
{
	public class ProjectedZoneEffectFormLogic : ActionFormLogic
	{
        #region Fields

        /// <summary>
        /// One generator shared by every instance supplies the random offsets.
        /// </summary>
        private static System.Random RNG = new System.Random();
        private List<Vector3> m_positions;
        private List<Decal> m_decals;

        private List<PoolElement> m_zoneEffects;

        // effect
        private ushort m_srcId;
        private ActionEffectLogic m_effect;
        private StatsComponent m_srcStats = null;
        private Targetable m_caster = null;
        private TargetableSide m_targetSide;

        // delgate
        private OnProjectedZoneEffectEnd m_onEndDelegate;
        /// <summary>
        /// False only between a projected StartForm and the next StartDecal; while false, Reset
        /// leaves the decals up.
        /// </summary>
        private bool m_decalCanBeRemoved = true;

        #endregion

        public ProjectedZoneEffectFormLogic(ProjectedZoneEffectForm form)
            : base(form)
        {
            int decalCount = form.m_zoneEffectNumber;
            m_positions = new List<Vector3>(decalCount);
            m_decals = new List<Decal>(decalCount);
            // Caching the method-group delegate lets StartForm pass one instance to every
            // projected effect instead of allocating one per call.
            m_onEndDelegate = OnEndProjectedZoneEffect;
            m_zoneEffects = new List<PoolElement>(form.m_zoneEffectNumber);
        }

        public override void StartForm(IMightyActionSource src, ActionEffectLogic effect)
        {
            ProjectedZoneEffectForm form = (m_form as ProjectedZoneEffectForm);
            ZoneEffectData data = form.m_zoneEffectData;

            m_effect = effect;
            m_srcStats = src.GetCurrentStats();
            m_srcId = src.GetCharacterId();
            m_targetSide = src.GetTargetSideFromTargetType(data.TargetType);
            m_caster = src.GetTargetable();

            if (form.m_projectedZoneEffect)
            {
                // StartDecal computes or reuses the positions and spawns the decals, here with no
                // extra animation time.
                StartDecal(src, 0.0f);
                m_decalCanBeRemoved = false;

                Vector3 positionOffset = form.m_offsetPosition;
                Transform srcTr = src.GetTransform();
                // Launch point: the form offset rotated into the source's facing and added to its
                // position.
                Vector3 pos = srcTr.position + srcTr.rotation * positionOffset;

                // Each projected effect travels from the launch point to one computed position and
                // calls m_onEndDelegate with its position.
                for (int i = 0; i < m_positions.Count; ++i)
                {
                    ProjectedZoneEffect projectedZoneEffect = WelroLorPoolManager.GetFreeElement<ProjectedZoneEffect>(
                        form.m_projectedZoneEffect, null);


                     projectedZoneEffect.StartProjectedZoneEffect(data, pos, m_positions[i], form.m_timeToImpact, form.m_maxHeight, m_onEndDelegate);
                     projectedZoneEffect.ReturnToPoolWatcher.Add(NoticeStopForm);

					m_zoneEffects.Add(projectedZoneEffect);
                }
            }
            else
            {
                // Decals are removed at once and a zone effect starts at every computed position;
                // if no target was found the list is empty and nothing spawns.
                ComputePositions( src );
                StopAllDecals();
                for (int i = 0; i < m_positions.Count; ++i)
                {
                    SpawnZoneEffect(m_positions[i]);
                }
            }
            // Clearing makes the next StartDecal or StartForm compute fresh positions, since
            // ComputePositions returns early while the list has entries.
            m_positions.Clear();
        }

        private void OnEndProjectedZoneEffect(Vector3 position)
        {
            StopAllDecals();
            SpawnZoneEffect(position);
        }

        private void SpawnZoneEffect(Vector3 position)
        {
            ProjectedZoneEffectForm form = (m_form as ProjectedZoneEffectForm);
            ZoneEffectData data = form.m_zoneEffectData;

            ZoneEffect zoneEffect = ZoneEffect.GetZoneEffect(data.ShapeType);
            zoneEffect.SourceId = m_srcId;
            zoneEffect.SetSourceStats(m_srcStats);
            zoneEffect.transform.position = position;
            zoneEffect.StartZoneEffect(data, m_effect, m_targetSide, m_caster);
			zoneEffect.ReturnToPoolWatcher.Add( NoticeStopForm );

            m_zoneEffects.Add(zoneEffect);
        }

        /// <summary>
        /// Drops an effect from tracking once it returns to the pool, so Abort does not touch
        /// objects already handed back.
        /// </summary>
        private void NoticeStopForm(PoolElement poolElement)
        {
            m_zoneEffects.Remove(poolElement);
        }

        private delegate void AbortDelegate( IMightyActionSource source, ActionEffectLogic effect, PoolElement poolElement );

        public override void CreateSpawnedPrefabPools()
        {
            ProjectedZoneEffectForm form = (m_form as ProjectedZoneEffectForm);

            if ( form.m_projectedZoneEffect != null )
            {
                WelroLorPoolManager._CreatePoolIfNeeded(form.m_projectedZoneEffect, null, PoolEmptyStrategy.Extend_Double, 10);
            }

            if (form.m_decal != null)
            {
                WelroLorPoolManager._CreatePoolIfNeeded(form.m_decal, null, PoolEmptyStrategy.Extend_Double, 10);
            }

            form.m_zoneEffectData.Vfx.CreatePools( PoolEmptyStrategy.Extend_Double, 10 );
        }

        public override void StartDecal(IMightyActionSource src, float animationDuration)
        {
            m_decalCanBeRemoved = true;
            ComputePositions( src );

            ProjectedZoneEffectForm form = (m_form as ProjectedZoneEffectForm);
            // The count check keeps a second StartDecal from spawning another set while the first
            // set is still up.
            if (form.m_decal && m_decals.Count == 0)
            {
                for (int i = 0; i < m_positions.Count; ++i)
                {
                    Decal decal = WelroLorPoolManager.GetFreeElement<Decal>(form.m_decal, null);
                    decal.transform.position = m_positions[i];
                    // Decals last through the animation plus the time to impact.
                    decal.StartAnimation(animationDuration + form.m_timeToImpact);

                    decal.ReturnToPoolWatcher.Add(NoticeStopDecal);

                    m_decals.Add(decal);
                }
            }         
        }

        private void NoticeStopDecal( PoolElement poolElement )
        {
            m_decals.Remove( poolElement as Decal );
        }

        public override void StopDecal()
        {
           
        }

		public override void Reset() 
		{
            if (m_decalCanBeRemoved)
            {
                StopAllDecals();
            }
        }

		public override void Abort( IMightyActionSource source, ActionEffectLogic effect )
		{
			// Decals are removed on a removable or channeled abort; a non-channeled abort returns
			// here and leaves spawned effects running.
			if (m_decalCanBeRemoved || m_form.m_channeled)
			{
				StopAllDecals();
			}

			if (!m_form.m_channeled)
			{
				return;
			}

			ProjectedZoneEffectForm form = (m_form as ProjectedZoneEffectForm);
            AbortDelegate abortDelegate = null;
			if (form.m_projectedZoneEffect)
			{
				abortDelegate = Abort_ProjectedZoneEffects;
			}
			else
			{
				abortDelegate = Abort_ZoneEffect;
			}

			int zoneEffectCount = m_zoneEffects.Count;
			// Walking backward keeps indices valid while RemoveAt shrinks the list, and unhooking
			// NoticeStopForm first keeps the callback from removing entries during the loop.
			for (int i = zoneEffectCount - 1; i >= 0; --i)
			{
				PoolElement poolElement = m_zoneEffects[i];
				poolElement.ReturnToPoolWatcher.Remove( NoticeStopForm );
				abortDelegate( source, effect, poolElement );
				m_zoneEffects.RemoveAt(i);
			}
		}

		private void Abort_ZoneEffect( IMightyActionSource source, ActionEffectLogic effect, PoolElement poolElement )
		{
			ZoneEffect zoneEffect = poolElement as ZoneEffect;
			zoneEffect.AbortZoneEffect( source, m_form.m_channeled );
		}

		private void Abort_ProjectedZoneEffects( IMightyActionSource source, ActionEffectLogic effect, PoolElement poolElement )
		{
			ProjectedZoneEffect zoneEffect = poolElement as ProjectedZoneEffect;
			if (zoneEffect == null)
			{
				// Landed projectiles leave plain zone effects in the same list.
				Abort_ZoneEffect( source, effect, poolElement );
				return;
			}
			zoneEffect.AbortProjectedZoneEffect( source, m_form.m_channeled );
		}

        private void ComputePositions( IMightyActionSource src )
        {
            // Positions already computed by StartDecal are reused.
            if (m_positions.Count > 0)
            {
                return;
            }
            GameCharacter character = WelroLorEntitiesManager.Instance.GetCharacter(src.GetCharacterId());
            ProjectedZoneEffectForm form = (m_form as ProjectedZoneEffectForm);
            Targetable targetable = null;
            if (form.m_focusSelf)
            {
                targetable = src.GetTargetable();
            }
            else
            {
                // Without focusSelf the AI target is preferred, then the current target; with
                // neither, no positions are added.
                targetable = character.TargetComponent.AITarget;
                if (targetable == null)
                {
                    targetable = character.TargetComponent.CurrentTarget;
                    if (targetable == null)
                    {
                        return;
                    }
                }
            }

            for (int i = 0; i < form.m_zoneEffectNumber; ++i)
            {
                float rx = (float)RNG.NextDouble() * (form.m_randomMaxOffsetXY.x - form.m_randomMinOffsetXY.x) + form.m_randomMinOffsetXY.x;
                float rz = (float)RNG.NextDouble() * (form.m_randomMaxOffsetXY.y - form.m_randomMinOffsetXY.y) + form.m_randomMinOffsetXY.y;
                // Next(1, 3) returns 1 or 2, so each axis is negated half the time. Example:
                // minimum 1, maximum 3 and NextDouble 0.5 give 2, which becomes 2 or -2, so
                // magnitude stays between minimum and maximum.
                rx *= Mathf.Pow(-1.0f, (float)RNG.Next(1, 3));
                rz *= Mathf.Pow(-1.0f, (float)RNG.Next(1, 3));
                Vector3 offset = new Vector3(rx, 0.0f, rz);
                m_positions.Add(targetable.transform.position + offset);
            }
        }

        private void StopAllDecals()
        {
            ProjectedZoneEffectForm form = (m_form as ProjectedZoneEffectForm);
            if (form.m_decal)
            {
                // The loop relies on NoticeStopDecal, registered on each decal's watcher, removing
                // the decal from m_decals when it returns to the pool.
                while (m_decals.Count > 0)
                {
                    Decal d = m_decals[0];
                    d.ReturnToPool();
                }
            }
        }


    }
}
