/*
 * Editor component that pairs one GameEventTrigger with a list of room game events. It only holds
 * the two fields and has no behaviour of its own.
 */
namespace WelroLor
{
    using System.Collections.Generic;

    using UnityEngine;

    using Rendavio;

    public sealed class EditorGameEventTrigger : MonoBehaviourExtended
    {
        #region Methods

        public EditorGameEventTrigger()
        {
        }

        #endregion

        #region Members

        public GameEventTrigger              GameEventTrigger;
        public List<RoomGameEventInfo> EditorGameEventsToTrigger;

        #endregion
    }
}
