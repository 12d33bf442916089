/*
 * Defines the shared contract for camera behaviours: a subclass computes camera position and
 * look-at target through the ref arguments in Start and ManualUpdate, with Stop ending it.
 */
using UnityEngine;

namespace Rendavio
{
    public abstract class CameraMan
    {
        protected CameraManager m_cameraManager;

        public CameraMan(CameraManager manager, GameObject linkedEntity)
        {
            m_cameraManager = manager;
        }

        public abstract void Start(ref Vector3 newPos, ref Vector3 newTarget);

        public abstract void ManualUpdate(GameObject linkedEntity, ref Vector3 newPos, ref Vector3 newTarget);

        public abstract void Stop();
    }
}
