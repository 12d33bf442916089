/*
 * Moves a pooled object along a cubic Bezier arc from a start point to a destination over a set
 * flight time, turning it to face its direction of travel each frame. StartProjectedZoneEffect
 * must run first to fill the flight time and control points that Update reads. When the flight
 * time is used up, the end delegate receives the destination and the object returns to the pool;
 * AbortProjectedZoneEffect returns it without calling the delegate.
 */
using UnityEngine;
using Rendavio;

namespace WelroLor
{
	public class ProjectedZoneEffect : PoolElement
	{
		private ZoneEffectData m_zoneEffectData;
		private float m_timeToImpact;
		private float m_maxHeight;		
		private float m_timer;
		private OnProjectedZoneEffectEnd m_onProjectedZoneEffectEndDelegate;
		private Vector3 m_p0;
		private Vector3 m_p1;
		private Vector3 m_p2;
		private Vector3 m_p3;

        public ProjectedZoneEffect() { }

        #region Pooling
        public override void OnBackFromPool()
		{
			base.OnBackFromPool();
		}
		
		public override void OnReturnToPool(bool populating)
		{
			base.OnReturnToPool(populating);

			// Clearing the data, delegate and timer keeps a reused instance from carrying the last
			// flight's callback; the control points need no reset because StartProjectedZoneEffect
			// overwrites them.
			m_zoneEffectData = null;
			m_onProjectedZoneEffectEndDelegate = null;
			m_timer = 0.0f;
		}
        #endregion Pooling

        /// <summary>
        /// Activate the Projected Zone Effect.
        /// </summary>
        /// <param name="data">Data needed for the effect.</param>
        /// <param name="position">Zone's position.</param>
        /// <param name="destination">Zone's destination.</param>
        /// <param name="timeToImpact">How long before the projectile reaches the zone point.</param>
        /// <param name="maxHeight">Max height of the projectile.</param>
        /// <param name="deleg">Delegate.</param>
        public void StartProjectedZoneEffect(ZoneEffectData data, Vector3 position, Vector3 destination, float timeToImpact, float maxHeight, OnProjectedZoneEffectEnd deleg ) 
		{
			m_zoneEffectData = data;
			m_timeToImpact = timeToImpact;
			m_maxHeight = maxHeight;
			m_timer = 0.0f;
            m_onProjectedZoneEffectEndDelegate = deleg;			
			
			transform.position = position;

            // The inner control points sit a third of the way in from each end on the XZ plane and
            // are raised to maxHeight as an absolute y. Example: from (0,0,0) to (9,0,0) with
            // maxHeight 5 gives p1 (3,5,0) and p2 (6,5,0).
            Vector3 calculatedDelta = 0.33f * (destination - position);
            calculatedDelta.y = 0.0f;

            m_p0 = position;
            m_p1 = position + calculatedDelta;
            m_p2 = destination - calculatedDelta;
            m_p3 = destination;

            m_p1.y = m_maxHeight;
            m_p2.y = m_maxHeight;
        }

        public void AbortProjectedZoneEffect(IMightyActionSource source, bool wasChanneled)
		{
			ReturnToPool();
		}

		void Update()
		{
			m_timer += TimeManager.GameDeltaTime;
            // Clamping keeps t at 1 once the timer passes timeToImpact, so the curve ends exactly
            // on m_p3.
            float t = Mathf.Clamp01(m_timer  / m_timeToImpact);

            Vector3 pos = ExtendedMath.ComputeCubicalBezierCurve(m_p0, m_p1, m_p2, m_p3, t);

            // Facing is computed from the previous position before moving, so the object points
            // along its path.
            transform.rotation = Quaternion.LookRotation(pos - transform.position);
            transform.position = pos;
            // Let's check if we reached the maximum duration of our effect.
            if (t == 1.0f)
			{
                // t equals 1.0 exactly only through the clamp, so this runs on the first frame at
                // or after impact; returning to the pool then clears the delegate and stops
                // further calls.
                m_onProjectedZoneEffectEndDelegate(m_p3);
				ReturnToPool();
			}
		}
	}
}
