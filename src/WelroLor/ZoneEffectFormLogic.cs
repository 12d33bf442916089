/*
 * Starts a single pooled zone effect at or on the caster and shows an optional decal there during
 * the wind-up. The zone effect is only remembered when the form is channeled or interruptible. Its
 * return-to-pool callback then clears the reference, Reset forgets it without stopping it, and
 * Abort stops it.
 */
using Rendavio;
using UnityEngine;

namespace WelroLor
{
	public class ZoneEffectFormLogic : ActionFormLogic
	{
        private Decal m_spawnedDecal = null;
		private ZoneEffect m_zoneEffect = null;

		#region events
		public ZoneEffectFormLogic( ZoneEffectForm form ) : base( form )
		{
		}

		public override void CreateSpawnedPrefabPools()
		{
			ZoneEffectForm form = (m_form as ZoneEffectForm);
			form.m_zoneEffectData.Vfx.CreatePools( PoolEmptyStrategy.Extend_Double, 10 );

			if (form.m_decal != null)
			{
				WelroLorPoolManager._CreatePoolIfNeeded(form.m_decal, null, PoolEmptyStrategy.Extend_Double, 10);
			}
		}

		public override void StartForm( IMightyActionSource src, ActionEffectLogic effect )
		{
			ZoneEffectForm form = (m_form as ZoneEffectForm);

			// effect
			TargetableSide targetSide = src.GetTargetSideFromTargetType( form.m_zoneEffectData.TargetType );
			Targetable caster = src.GetTargetable();

			ZoneEffect zoneEffect = ZoneEffect.GetZoneEffect( form.m_zoneEffectData.ShapeType );
		
			// Attached, the effect becomes a child of the source with the offset in its local
			// space. Otherwise the offset is added in world axes without the source's rotation,
			// and only the rotation is copied.
			if ( form.m_attached )
			{
				zoneEffect.transform.SetParent( src.GetTransform(), false );
				zoneEffect.transform.localPosition = form.m_positionOffset;
				zoneEffect.transform.localRotation = Quaternion.identity;
			}
			else
			{
				Transform srcTr = src.GetTransform();
				zoneEffect.transform.position = srcTr.position + form.m_positionOffset;
				zoneEffect.transform.rotation = srcTr.rotation;
			}

			zoneEffect.StartZoneEffect( form.m_zoneEffectData, effect, targetSide, caster );
			zoneEffect.SourceId = src.GetCharacterId();
			zoneEffect.SetSourceStats(src.GetCurrentStats());

			// Zone effects not tracked here cannot be aborted later.
			if ( form.m_channeled || form.m_canBeInterrupted )
			{
				m_zoneEffect = zoneEffect;
				m_zoneEffect.ReturnToPoolWatcher.Add( NoticeStopForm );
			}
		}

		private void NoticeStopForm( PoolElement poolElement )
		{
			m_zoneEffect = null;
		}

		public override void StartDecal(IMightyActionSource src, float animationDuration)
        {
			ZoneEffectForm form = (m_form as ZoneEffectForm);
            if (form.m_decal)
            {
                m_spawnedDecal = WelroLorPoolManager.GetFreeElement<Decal>(form.m_decal, null);
                // The decal uses the same local offset as an attached zone effect.
                m_spawnedDecal.transform.SetParent(src.GetTransform(), false );
                m_spawnedDecal.transform.localPosition = form.m_positionOffset;
                m_spawnedDecal.transform.localRotation = Quaternion.identity;
                m_spawnedDecal.StartAnimation(animationDuration);
            }
        }

        public override void StopDecal()
        {
            if (m_spawnedDecal)
            {
                m_spawnedDecal.ReturnToPool();
                m_spawnedDecal = null;
            }
        }

		public override void Reset()
		{
            StopDecal();
            if (m_zoneEffect)
            {
                // Reset unhooks the callback and drops the reference but lets the zone effect keep
                // running.
                m_zoneEffect.ReturnToPoolWatcher.Remove(NoticeStopForm);
                m_zoneEffect = null;
            }
		}

		public override void Abort( IMightyActionSource source , ActionEffectLogic effect)
		{
            StopDecal();
            if (m_zoneEffect)
			{
                // Unhooking first means the effect's return to pool, if the abort causes one, does
                // not call back into this logic.
                m_zoneEffect.ReturnToPoolWatcher.Remove(NoticeStopForm);
                m_zoneEffect.AbortZoneEffect(source, m_form.m_channeled);
				m_zoneEffect = null;
			}
		}
		#endregion

	}
}
