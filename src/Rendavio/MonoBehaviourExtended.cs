using UnityEngine;

namespace Rendavio
{
    /// <summary>
    /// Base of the behaviours the game ticks itself: their owner calls ManualUpdate and
    /// ManualLateUpdate in the order it chooses instead of relying on the engine's Update order.
    /// </summary>
    public class MonoBehaviourExtended : MonoBehaviour
    {
        public virtual void ManualUpdate()
        {
        }

        public virtual void ManualLateUpdate()
        {
        }
    }
}
