/*
 * Starts the boss intro once: when the player's collider enters, it sends StartBossIntro to the
 * game and deactivates its own GameObject, which stops further trigger calls.
 */
using Rendavio;
using UnityEngine;

namespace WelroLor
{

    [RequireComponent(typeof(BoxCollider))]
	public class BossIntroTrigger : MonoBehaviourExtended
	{

        private void OnTriggerEnter(Collider collider)
        {
            if (SingletonMonoBehaviour<WelroLorEntitiesManager>.Instance.IsPlayersCollider(collider))
            {
                SingletonMonoBehaviour<MightyBaseGame>.Instance.SetSignal(GameSignals.StartBossIntro);
                gameObject.SetActive(false);
            }
        }

    }
}
