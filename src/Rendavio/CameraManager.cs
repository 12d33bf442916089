using UnityEngine;

namespace Rendavio
{
    /// <summary>
    /// Drives the camera it sits on through "camera men": one CameraMan per slot (m_nbCameraMen
    /// slots, set by the subclass before Initialize), of which one is active. Each frame the active
    /// one moves the position and the look-at target; camera effects add an offset on top.
    /// </summary>
    public class CameraManager : SingletonMonoBehaviour<CameraManager>
    {
        protected int m_nbCameraMen;

        protected GameObject m_linkedEntity;

        protected CameraMan[] m_cameraMen;

        protected int m_currentCameraMan = -1;

        protected CameraEffects m_cameraEffects;

        private Camera m_camera;

        private Vector3 m_position;

        private Vector3 m_target;

        private Vector3 m_transformationOffset;

        public virtual void Initialize(GameObject linkedEntity)
        {
            m_linkedEntity = linkedEntity;
            m_cameraMen = new CameraMan[m_nbCameraMen];
            m_currentCameraMan = -1;
            m_cameraEffects = new CameraEffects(this);
            m_camera = GetComponent<Camera>();

            m_position = transform.position;
            m_target = transform.position + transform.forward;
            m_transformationOffset = Vector3.zero;
        }

        public virtual void CreateGameCameras()
        {
        }

        public Camera GetCamera()
        {
            if (m_camera == null)
            {
                m_camera = GetComponent<Camera>();
            }

            return m_camera;
        }

        public void AddCameraMan(CameraMan cameraMan, int index)
        {
            m_cameraMen[index] = cameraMan;
        }

        /// <summary>
        /// Stops the active camera man and starts the one at index; with immediate, the camera is
        /// placed at once instead of at the end of the frame.
        /// </summary>
        public void SetCamera(int index, bool immediate)
        {
            if (m_currentCameraMan >= 0 && m_cameraMen[m_currentCameraMan] != null)
            {
                m_cameraMen[m_currentCameraMan].Stop();
            }

            m_currentCameraMan = index;

            CameraMan cameraMan = m_cameraMen[index];

            if (cameraMan == null)
            {
                Debug.LogError("No camera man in slot " + index);
                return;
            }

            cameraMan.Start(ref m_position, ref m_target);

            if (immediate)
            {
                ApplyTransform();
            }
        }

        public bool IsShaking()
        {
            return m_cameraEffects != null && m_cameraEffects.IsShaking();
        }

        public void StartCameraEffect(CameraEffectType effectType, ICameraEffectData data)
        {
            m_cameraEffects.StartCameraEffect(effectType, data);
        }

        /// <summary>
        /// Offset added to the camera man's placement (set each frame by the camera effects).
        /// </summary>
        public void UpdateTransformationOffset(Vector3 offset)
        {
            m_transformationOffset = offset;
        }

        protected virtual void LateUpdate()
        {
            if (m_cameraMen == null || m_currentCameraMan < 0 || m_cameraMen[m_currentCameraMan] == null)
            {
                return;
            }

            m_cameraMen[m_currentCameraMan].ManualUpdate(m_linkedEntity, ref m_position, ref m_target);
            // The running effects set this frame's offset; with none left the camera is back in place.
            m_transformationOffset = Vector3.zero;
            m_cameraEffects.UpdateCameraEffects();

            ApplyTransform();
        }

        private void ApplyTransform()
        {
            transform.position = m_position + m_transformationOffset;

            if (m_target != m_position)
            {
                transform.LookAt(m_target + m_transformationOffset);
            }
        }
    }
}
