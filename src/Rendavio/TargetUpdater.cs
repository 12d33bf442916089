using UnityEngine;
using Rendavio.Online;

namespace Rendavio {
    /// <summary>
    /// Every frame, this MonoBehaviour updates a target by calling its Update method.
    /// </summary>
    public class TargetUpdater<T> : MonoBehaviour
        where T : IUpdateable
    {
        /// <summary>
        /// While Target is null, nothing is updated.
        /// </summary>
        public T Target { get; set; }

        /// <summary>
        /// Unity method.
        /// </summary>
        void Start()
        {

        }

        /// <summary>
        /// Unity method.
        /// </summary>
        void FixedUpdate()
        {
            // This runs in FixedUpdate, so Update follows the physics step rate rather than the
            // frame rate, zero or several times per rendered frame.
            if (Target != null)
                Target.Update();
        }
    }
}
