/*
 * Signals a floor change the first time the player's collider enters.
 */
using Rendavio;
using UnityEngine;

namespace WelroLor
{
	[RequireComponent(typeof(BoxCollider))]
	public class FloorTrigger : MonoBehaviourExtended
	{
	    private bool usedOnceAlready = false;

        private void OnTriggerEnter(Collider collider)
		{
		    // Trigger messages still reach disabled components, so the flag is what limits this to
		    // one call.
		    if (!usedOnceAlready && SingletonMonoBehaviour<WelroLorEntitiesManager>.Instance.IsPlayersCollider(collider))
			{
                SingletonMonoBehaviour<MightyBaseGame>.Instance.FloorChangeTriggered();
			    enabled = false;
			    usedOnceAlready = true;
            }
		}
	}
}
