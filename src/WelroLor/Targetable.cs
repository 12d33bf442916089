/*
 * Represents an object that can be targeted, together with the combat and lifecycle effects it can
 * receive. It holds no effect logic itself: each action method forwards to a delegate that other
 * components assign through the properties, and does nothing when that delegate is unset. Getters
 * fall back to defaults when unset: hit time stamp 0, VFX scale 1, family id empty. Initialize
 * sets side, radius and priority. RegisterTargetable and UnregisterTargetable add it to and remove
 * it from MightyTargetManager under that side. Unregistering also runs and clears the watcher list
 * that Targetter fills to learn when its target goes away. The static Can* methods decide
 * interaction by bitwise overlap of two sides.
 */
using System.Collections.Generic;
using Rendavio;
using UnityEngine;

namespace WelroLor
{
	public class Targetable  : MonoBehaviourExtended
	{
		/// <summary>
		/// Targetter.NeedToRefreshTarget invokes this without a null check, so any targetable a
		/// Targetter can hold needs it assigned.
		/// </summary>
		IsTargetableDelegate	m_isTargetableDelegate;

		HitDelegate					m_onHitDelegate;
		HealDelegate				m_onHealDelegate;
		AfflictDelegate			m_onAfflictDelegate;
		BuffDelegate				m_onBuffDelegate;
		StopBuffDelegate		m_onStopBuffDelegate;
		ShieldDelegate			m_onShieldDelegate;
		StopShieldDelegate	m_onStopShieldDelegate;
		StartMovementAlterationDelegate		m_onStartMovementAlterationDelegate;
		StopMovementAlterationDelegate		m_onStopMovementAlterationDelegate;
		StartActionAlterationDelegate			m_onStartActionAlterationDelegate;
		StopActionAlterationDelegate			m_onStopActionAlterationDelegate;
		GetScaleDelegate				m_getScaleDelegate;
		GetHitTimeStampDelegate	m_getHitTimeStampDelegate;
		SpawnDelegate						m_onSpawnDelegate;
		DespawnDelegate					m_onDespawnDelegate;
		DropCoinsDelegate				m_onDropCoinsDelegate;
		GetAudioComponentDelegate		m_getAudioComponentDelegate;
		GetFamilyIdDelegate			m_getFamilyIdDelegate;

		/// <summary>
		/// Register and Unregister both pass the current value, so calling Initialize with another
		/// side while registered makes Unregister pass a different side than Register did.
		/// </summary>
		TargetableSide						m_side;
		/// <summary>
		/// Zero until Initialize, whose default is 1. Targetter subtracts it from the centre
		/// distance, so a larger radius makes the target count as closer.
		/// </summary>
		float											m_radius;
		/// <summary>
		/// Starts at 1 so it is valid even if Initialize is never called.
		/// </summary>
		float m_priorityFactor = 1.0f;

		public IsTargetableDelegate IsTargetable	{ get { return m_isTargetableDelegate; } set { m_isTargetableDelegate = value; } }
		public HitDelegate OnHitDelegate	{ get { return m_onHitDelegate; } set { m_onHitDelegate = value; } }
		public HealDelegate OnHealDelegate	{ get { return m_onHealDelegate; } set { m_onHealDelegate = value; } }
		public AfflictDelegate OnAfflictDelegate	{ get { return m_onAfflictDelegate; } set { m_onAfflictDelegate = value; } }
		public BuffDelegate OnBuffDelegate	{ get { return m_onBuffDelegate; } set { m_onBuffDelegate = value; } }
		public StopBuffDelegate OnStopBuffDelegate	{ get { return m_onStopBuffDelegate; } set { m_onStopBuffDelegate = value; } }
		public ShieldDelegate OnShieldDelegate	{ get { return m_onShieldDelegate; } set { m_onShieldDelegate = value; } }
		public StopShieldDelegate OnStopShieldDelegate	{ get { return m_onStopShieldDelegate; } set { m_onStopShieldDelegate = value; } }
		public StartMovementAlterationDelegate OnStartMovementAlterationDelegate	{ get { return m_onStartMovementAlterationDelegate; } set { m_onStartMovementAlterationDelegate = value; } }
		public StopMovementAlterationDelegate OnStopMovementAlterationDelegate	{ get { return m_onStopMovementAlterationDelegate; } set { m_onStopMovementAlterationDelegate = value; } }
		public StartActionAlterationDelegate OnStartActionAlterationDelegate	{ get { return m_onStartActionAlterationDelegate; } set { m_onStartActionAlterationDelegate = value; } }
		public StopActionAlterationDelegate OnStopActionAlterationDelegate	{ get { return m_onStopActionAlterationDelegate; } set { m_onStopActionAlterationDelegate = value; } }
		public GetScaleDelegate GetHitVFXScaleDelegate	{ get { return m_getScaleDelegate; } set { m_getScaleDelegate = value; } }
		public GetHitTimeStampDelegate GetHitTimeStampDelegate	{ get { return m_getHitTimeStampDelegate; } set { m_getHitTimeStampDelegate = value; } }
		public SpawnDelegate OnSpawnDelegate	{ get { return m_onSpawnDelegate; } set { m_onSpawnDelegate = value; } }
		public DespawnDelegate OnDespawnDelegate	{ get { return m_onDespawnDelegate; } set { m_onDespawnDelegate = value; } }
		public DropCoinsDelegate OnDropCoinsDelegate	{ get { return m_onDropCoinsDelegate; } set { m_onDropCoinsDelegate = value; } }
		public GetAudioComponentDelegate GetAudioComponentDelegate	{ get { return m_getAudioComponentDelegate; } set { m_getAudioComponentDelegate = value; } }
		public GetFamilyIdDelegate GetFamilyIdDelegate	{ get { return m_getFamilyIdDelegate; } set { m_getFamilyIdDelegate = value; } }

		public TargetableSide Side { get { return m_side; } }
		public float Radius { get { return m_radius; } }
		public float PriorityFactor { get { return m_priorityFactor; } }

		public void Awake()
		{

		}

		/// <summary>
		/// This function prepares a Targettable component, such as to be available to any object
		/// toward this component. A targetable represent something that can be attacked
		/// and needs to be destroyed (Mighty) or avoided (Knaat).
		/// </summary>
		/// <param name="side">The side this targetable belong to.
		/// See comment in declaration to understand how it works.</param>
		public void Initialize( TargetableSide side, float priorityFactor = 1, float radius = 1 )
		{
			m_side = side;
			m_radius = radius;
			m_priorityFactor = priorityFactor;
		}

		/// <summary>
		/// Call after Initialize so the manager receives the intended side.
		/// </summary>
		public void RegisterTargetable()
		{
			MightyTargetManager.RegisterTargetable( this, m_side );
		}

		/// <summary>
		/// The manager removal runs first, then each watcher receives this targetable, then the
		/// list is emptied. Watchers therefore fire once per unregistration and must be added again
		/// afterwards. Count is re-read on each pass, so a watcher added during the loop is also
		/// called.
		/// </summary>
		public void UnregisterTargetable()
		{
			MightyTargetManager.UnregisterTargetable( this, m_side );
			for ( int i = 0; i < UnregisterTargetableWatcher.Count; ++i )
			{
				UnregisterTargetableWatcher[i]( this );
			}
			UnregisterTargetableWatcher.Clear();
		}

		/// <summary>
		/// The report is passed by ref for the handler to fill in; without a handler it comes back
		/// unchanged.
		/// </summary>
		public void Hit( ActionEffectTypes damageType, float damage, bool isCritical, ushort sourceId, float shakeFactor, bool canBeEscaped, ref AttackReport attackReport )
		{
			if ( null != OnHitDelegate )
			{
				OnHitDelegate( damageType, damage, isCritical, sourceId, shakeFactor, canBeEscaped, ref attackReport );
			}
		}

		/// <summary>
		/// Sides are compared as bit sets and match when they share any bit: 1 and 3 share bit 1
		/// and give true, while 1 and 2 give false.
		/// </summary>
		public static bool CanHit( TargetableSide sourceSide, TargetableSide targetSide )
		{
			return ( sourceSide & targetSide ) != 0;
		}

		public float GetHitTimeStamp()
		{
			if ( GetHitTimeStampDelegate != null ) { return GetHitTimeStampDelegate(); }
			return 0;
		}

		/// <summary>
		/// This function alter the health of a targettable
		/// if it can be heal the delegate will be trigger, else it'll ignore
		/// the whole function. This function is a sugar-syntax function to simplify
		/// the way the code is coded
		/// </summary>
		/// <param name="heal">The amount of healing to be added to the target</param>
		public void Heal( float heal )
		{
			if ( null != OnHealDelegate )
			{
				OnHealDelegate( heal );
			}
		}

		/// <summary>
		/// Returns true if the sourceSide can heal the targetSide, false if it can't
		/// </summary>
		/// <returns><c>true</c>, if heal was caned, <c>false</c> otherwise.</returns>
		/// <param name="sourceSide">Source side.</param>
		/// <param name="targetSide">Target side.</param>
		public static bool CanHeal( TargetableSide sourceSide, TargetableSide targetSide )
		{
			// Same bit overlap as CanHit, tested as greater than zero: 1 and 3 give 1, so true.
			return( ( sourceSide & targetSide ) > 0 );
		}

		/// <summary>
		/// sourceId defaults to 0 when the caller has no source.
		/// </summary>
		public void Afflict( AfflictionData afflictionData, AfflictionDataModifiers afflictionDataModifiers, StatsComponent sourceStats, ActionFormReport sourceActionFormReport, MightyActionTrackingMarkers sourceActionTrackingMarkers, ushort sourceId = 0 )
		{
			if ( null != OnAfflictDelegate )
			{
				OnAfflictDelegate( afflictionData, afflictionDataModifiers, sourceStats, sourceActionFormReport, sourceActionTrackingMarkers, sourceId );
			}
		}

		/// <summary>
		/// Affliction follows exactly the hit rule.
		/// </summary>
		public static bool CanAfflict( TargetableSide sourceSide, TargetableSide targetSide )
		{
			return CanHit( sourceSide, targetSide );
		}

		public void Buff( BuffData buffData )
		{
			if ( null != OnBuffDelegate )
			{
				OnBuffDelegate( buffData );
			}
		}

		public void StopBuff( BuffEffectsData buffEffectsData, ushort sourceId )
		{
			if ( null != OnStopBuffDelegate )
			{
				OnStopBuffDelegate( buffEffectsData, sourceId );
			}
		}

		public void StartMovementAlteration( MovementEffectData movementAlterationData, ushort sourceId )
		{
			if ( null != OnStartMovementAlterationDelegate )
			{
				OnStartMovementAlterationDelegate( movementAlterationData, sourceId );
			}
		}

		public void StopMovementAlteration( MovementEffectData movementAlterationData, ushort sourceId )
		{
			if ( null != OnStopMovementAlterationDelegate )
			{
				OnStopMovementAlterationDelegate( movementAlterationData, sourceId );
			}
		}

		public void StartActionAlteration( ActionAlterationEffectData actionAlterationData, ushort sourceId )
		{
			if ( null != OnStartActionAlterationDelegate )
			{
				OnStartActionAlterationDelegate( actionAlterationData, sourceId );
			}
		}

		public void StopActionAlteration( ActionAlterationEffectData actionAlterationData, ushort sourceId )
		{
			if ( null != OnStopActionAlterationDelegate )
			{
				OnStopActionAlterationDelegate( actionAlterationData, sourceId );
			}
		}

		/// <summary>
		/// The unregister callback is passed through untouched so the handler can store it for
		/// later use.
		/// </summary>
		public void Shield( ShieldData shieldData, ushort sourceId , UnregisterShieldTargetable unregisterTargetableDelegate )
		{
			if ( null != OnShieldDelegate )
			{
				OnShieldDelegate( shieldData, sourceId, unregisterTargetableDelegate );
			}
		}

		public void StopShield( ShieldData shieldData, ushort sourceId )
		{
			if ( null != OnStopShieldDelegate )
			{
				OnStopShieldDelegate( shieldData, sourceId );
			}
		}

		/// <summary>
		/// 1 is the neutral scale when no handler provides one.
		/// </summary>
		public float GetHitVFXScale()
		{
			if ( null != GetHitVFXScaleDelegate ) { return GetHitVFXScaleDelegate(); }
			return 1;
		}

		public void Spawn( GameObject enemy, Vector3 position, int spawnDataIndex, SpawnedCharacterDeathDelegate deathDelegate )
		{
			if ( null != OnSpawnDelegate )
			{
				OnSpawnDelegate( enemy, position, spawnDataIndex, deathDelegate );
			}
		}

		public void Despawn()
		{
			if ( null != OnDespawnDelegate )
			{
				OnDespawnDelegate();
			}
		}

		public void DropCoins()
		{
			if ( null != OnDropCoinsDelegate )
			{
				OnDropCoinsDelegate();
			}
		}

		/// <summary>
		/// Empty string when no handler is set, so callers need not check for null.
		/// </summary>
		public string GetFamilyId()
		{
			if ( null != GetFamilyIdDelegate ) { return GetFamilyIdDelegate(); }
			return string.Empty;
		}

		/// <summary>
		/// Duplicates are not filtered. A Targetter that selects this target again before it
		/// unregisters adds its callback again, and that callback then runs once per entry.
		/// </summary>
		public List<UnregisterTargetableDelegate> UnregisterTargetableWatcher = new List<UnregisterTargetableDelegate>();
	}

}
