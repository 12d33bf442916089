/*
 * Keeps one current target for an owner transform and picks a new one lazily. ManualUpdate marks
 * the target stale when it is null, no longer targetable, or the refresh delegate asks for it. The
 * next GetCurrentTarget call then asks MightyTargetManager for a target using a rule that scores
 * on-screen candidates by squared distance to their edge. It also subscribes to the new target's
 * unregister watchers so OnLostTarget can drop it. Initialize must run before that query, since
 * the transform and side feed it.
 */
using UnityEngine;
using Rendavio;

namespace WelroLor
{
	public class Targetter
	{
		Targetable m_currentTarget;
		/// <summary>
		/// Starts false, so GetCurrentTarget returns null until ManualUpdate has run at least once.
		/// </summary>
		bool m_isTargetDeprecated;
		Transform	m_transform;
		TargetableSide	m_targettingSide;
		TargetRule m_targetRule;
		float m_minTargettingDistanceSqr;
		UnregisterTargetableDelegate	m_onLostTargetDelegate;

		RefreshTargetDelegate			m_refreshTargetDelegate;

		public Targetter()
		{
			m_targetRule = new TargetRule( GetClosestEntityOnScreen );
			m_onLostTargetDelegate = OnLostTarget;
			m_refreshTargetDelegate = DefaultRefreshTargetDelegate;
			// Squared value, giving a default range of 10 units.
			m_minTargettingDistanceSqr = 100;
		}

		public void Initialize( Transform transform, TargetableSide side )
		{
			m_targettingSide = side;
			m_transform = transform;
		}

		public void SetTargetingDistance( float targetingDistance )
		{
			m_minTargettingDistanceSqr = targetingDistance * targetingDistance;
		}

		public void SetRefreshTargetDelegate( RefreshTargetDelegate refreshTargetDelegate ) { m_refreshTargetDelegate = refreshTargetDelegate; }

		public Targetable GetCurrentTarget()
		{
			if ( m_isTargetDeprecated )
			{
				m_currentTarget = MightyTargetManager.GetTarget( m_transform, m_targettingSide, m_targetRule );
				if ( null != m_currentTarget )
				{
					m_currentTarget.UnregisterTargetableWatcher.Add( m_onLostTargetDelegate );
				}

				m_isTargetDeprecated = false;
			}

			return m_currentTarget;
		}

		public bool DefaultRefreshTargetDelegate( Targetable targetable ) { return false; }

		/// <summary>
		/// Only clears the reference; the next ManualUpdate sees null and marks the target stale.
		/// </summary>
		public void OnLostTarget( Targetable targetable )
		{
			if ( targetable == m_currentTarget ) { m_currentTarget = null; }
		}

		public bool NeedToRefreshTarget( Targetable targetable )
		{
			if ( targetable == null ) { return true; }
			return !targetable.IsTargetable();
		}

		public void ManualUpdate()
		{
			// Once set, the flag stays true until GetCurrentTarget clears it. Because of
			// short-circuiting, the refresh delegate is not called when the flag is already set or
			// the target is null, so it never receives null from here.
			m_isTargetDeprecated = m_isTargetDeprecated || NeedToRefreshTarget(m_currentTarget) || m_refreshTargetDelegate(m_currentTarget);
		}

		/// <summary>
		/// Returns -1 for candidates that are off screen or out of range, otherwise the squared
		/// edge distance. For example, 5 units away with radius 1 gives 4, squared 16, within the
		/// default 100, so it returns 16. An origin inside the radius clamps to 0.
		/// </summary>
		private float GetClosestEntityOnScreen( Transform origin, Targetable target )
		{
			float sqrDistance = 0;
			Vector3 targetPosition = target.transform.position;
			bool offScreen = ExtendedMath.IsOffScreen( CameraManager.Instance.GetCamera(), targetPosition, 0.1f );
			if ( offScreen ) { return -1; }

			sqrDistance = Vector3.Magnitude( origin.position - targetPosition ) - target.Radius; // Gameplay only uses the X and Z coordinates, but we don't care about performance here.
			sqrDistance = Mathf.Max(0, sqrDistance);
			sqrDistance *= sqrDistance;
			return sqrDistance <= m_minTargettingDistanceSqr ? sqrDistance : -1;
		}
	}
}
