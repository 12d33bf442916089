using UnityEngine;
using Rendavio;

namespace WelroLor {
	/// <summary>
	/// Holds the game event delegates. Each call notifies its subscribers first and then reports
	/// the event to progression tracking or stats.
	/// </summary>
	public class GameEventSystem {
		// Used for subscribing delegate methods on player
		public delegate void D_EnemyDeathEvent(EnemyData enemyData, bool isSpawnedEnemy);
		public delegate void D_propsActivaed(RewardingProp.RewardingPropType propsType);
        public delegate void D_playerDeath();

        public D_EnemyDeathEvent d_OnEnemyDeath;
        public D_playerDeath d_OnPlayerDeath;
        public D_propsActivaed d_OnPropsActivated;


		// Context : There is a generic S.O.L.I.D observer pattern that use C# Events.
		// Here I'm creating a simplier version of the pattern in replacement for the event 
		// because I don't want to learn how to use them.

		public GameEventSystem() {
		
		}

		public void OnEnemyDeath(EnemyData eData, bool isSpawnedEnemy){
			if (d_OnEnemyDeath != null)
				d_OnEnemyDeath (eData, isSpawnedEnemy);

			// Runs for every enemy death, spawned or not, even when no subscriber is attached.
			SingletonMonoBehaviour<MightyGlobalData>.Instance.ProgressionMonitor.NotifyProgression(TrackedProgressionValue.MonsterKilled, eData, false);
			SingletonMonoBehaviour<MightyBaseGame>.Instance.TrackEnemyKilled();
		}

        public void OnPlayerDeath()
        {
            if (d_OnPlayerDeath != null)
                d_OnPlayerDeath();
        }

        public void OnPropsActivated(RewardingProp.RewardingPropType propT){
			if (d_OnPropsActivated != null)
				d_OnPropsActivated (propT);
			SingletonMonoBehaviour<MightyBaseGame>.Instance.TrackPropsDestroyed(propT);
		}
	}
}


public class MightyLevelManager : Rendavio.MonoBehaviourExtended
{
    #region Methods

    #endregion
}
