using System.Collections.Generic;
using Rendavio;
using UnityEngine;

namespace WelroLor
{
    /// <summary>
    /// Permet de lancer des évènements qui doivent se produires une seule fois pedant la vie de l'objet
    /// Attention, ce scripte ne doit pas être mis sur un objet qui fera parti du pool et qui aura le même ID que
    /// une configuration de WelroLorEvents. Il faut instancier cet objet à la volée.
    /// </summary>
    [RequireComponent(typeof(BoxCollider))]
    public sealed class GameEventTrigger : MonoBehaviourExtended
	{
        public RoomGameEventTriggerInfo GameEventTriggerInfo;

        private BoxCollider                  m_collider;
        private List<IGameEvent>              m_gameEvents = new List<IGameEvent>();

        public Vector3 ColliderSize
        {
            get { return m_collider.size; }
        }

        private void Awake()
        {
            Initialize();
        }

        public void Initialize()
        {
            // On ne sauvegarde pas cet objet qui ne doit pas être nécessairement dans le MightyBaseGame
            gameObject.hideFlags = HideFlags.DontSaveInEditor | HideFlags.DontSaveInBuild;
            m_collider = GetComponent<BoxCollider>();
        }

        public void AddGameEvent(IGameEvent gameEvent)
        {
            m_gameEvents.Add(gameEvent);
        }

        public void ClearGameEvents()
        {
            m_gameEvents.Clear();
        }

        /// <summary>
        /// Refresh d'info
        /// </summary>
        public void Refresh()
        {
            m_collider.size = GameEventTriggerInfo.Size;
        }

        private void OnTriggerEnter(Collider collider)
		{
		    // Entries made while the game is initializing are ignored and leave the trigger armed.
		    if (!SingletonMonoBehaviour<WelroLorEntitiesManager>.Instance.IsPlayersCollider(collider) ||
                (m_gameEvents == null) || SingletonMonoBehaviour<MightyBaseGame>.Instance.Initializing)
            {
                return;
            }

            // The count is read once before the loop, so events added by a started event are not
            // run in this pass.
            for (int eventCount = m_gameEvents.Count, eventIndex = 0; eventIndex < eventCount; ++eventIndex)
            {
                m_gameEvents[eventIndex].StartGameEvent();
            }

            // On désactive le trigger pour ne jamais lancer l'event
            gameObject.SetActive(false);
        }
	}
}
