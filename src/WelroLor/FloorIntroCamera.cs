/*
 * Animates the camera into gameplay framing at the start of a floor. Start copies the game
 * camera's current offset. Each update places the camera at the followed entity plus that offset
 * plus a curve-scaled animation offset, keeps the same look vector, and asks the manager to switch
 * to the game camera once the duration has passed.
 */
namespace WelroLor
{
    using Rendavio;
    using System;
    using UnityEngine;

    public sealed class FloorIntroCamera : CameraMan
    {
        [Serializable]
        public struct FloorIntroParameters
        {
            public AnimationCurve CamCurve;

            public float Duration;

            public Vector3 AnimationOffset;
        }

        private GameCamera m_refrenceCamera;

        private FloorIntroParameters m_parameters;

        private float m_timer = 0.0f;

        private Vector3 m_targetOffset = Vector3.zero;

        public FloorIntroCamera(CameraManager manager, GameObject linkedEntity, GameCamera refrenceCamera, FloorIntroParameters parameters) : base(manager, linkedEntity)
        {
            this.m_refrenceCamera = refrenceCamera;
            this.m_parameters = parameters;
        }

        public override void Start(ref Vector3 newPos, ref Vector3 newTarget)
        {
            this.m_timer = 0.0f;

            // Read at start, so the intro settles on the offset the game camera has at that
            // moment, zoom included.
            this.m_targetOffset = this.m_refrenceCamera.CameraOffset;
        }

        public override void ManualUpdate(GameObject linkedEntity, ref Vector3 newPos, ref Vector3 newTarget)
        {
            this.m_timer += Time.deltaTime;

            // Example: a 2 s duration and a 0.5 s timer give a progression of 0.25, so
            // AnimationOffset is scaled by CamCurve(0.25).
            float progression = Mathf.Clamp01(this.m_timer / this.m_parameters.Duration);

            Vector3 targetPos = linkedEntity.transform.position;

            Vector3 defaultCamPos = targetPos + m_targetOffset;
            // This reduces to -m_targetOffset, so the look vector points from the camera back
            // towards the entity.
            Vector3 defaultTargetPos = targetPos + m_targetOffset - defaultCamPos;

            newPos = defaultCamPos + this.m_parameters.AnimationOffset * this.m_parameters.CamCurve.Evaluate(progression);
            newTarget = newPos + defaultTargetPos;

            // The comparison is strict, and the notification is sent on every update after the
            // duration for as long as this camera man is active. It requires the manager to be a
            // MightyCameraManager.
            if (this.m_timer > this.m_parameters.Duration)
            {
                (this.m_cameraManager as MightyCameraManager).NotifyFloorIntroFinished();
            }
        }

        public override void Stop()
        {
        }
    }
}
