/*
 * Moves the camera away from its current spot at the end of a floor. Start records the incoming
 * position and look direction. Each update adds a curve-scaled offset to that start position while
 * keeping the look direction, and tells the game once when progress reaches FadeFlag.
 */
namespace WelroLor
{
    using Rendavio;
    using System;
    using UnityEngine;

    public sealed class FloorOutro : CameraMan
    {
        [Serializable]
        public struct FloorOutroCameraParameters
        {
            public float Duration;

            public AnimationCurve CamCurve;

            public Vector3 CameraOffset;

            /// <summary>
            /// Fraction of the outro duration, limited to 0..1 in the inspector.
            /// </summary>
            [Range(0.0f, 1.0f)]
            public float FadeFlag;
        }

        private FloorOutroCameraParameters m_parameters;

        private bool m_flagActionShot;

        private float m_timer;

        private Vector3 m_startPos;

        private Vector3 m_lookDirection;

        public FloorOutro(CameraManager manager, GameObject linkedEntity, FloorOutroCameraParameters parameters) : base(manager, linkedEntity)
        {
            this.m_parameters = parameters;
        }

        public override void Start(ref Vector3 newPos, ref Vector3 newTarget)
        {
            // Relies on newPos and newTarget holding the previous camera's values when Start is
            // called.
            this.m_startPos = newPos;
            this.m_timer = 0.0f;
            this.m_flagActionShot = false;
            this.m_lookDirection = newTarget - newPos;
        }

        public override void ManualUpdate(GameObject linkedEntity, ref Vector3 newPos, ref Vector3 newTarget)
        {
            this.m_timer += Time.deltaTime;

            // Example: a 3 s duration and a 1.5 s timer give 0.5; with FadeFlag 0.5, the flag
            // fires on that frame.
            float lerpValue = Mathf.Clamp01(this.m_timer / this.m_parameters.Duration);

            newPos = this.m_startPos + this.m_parameters.CameraOffset * this.m_parameters.CamCurve.Evaluate(lerpValue);
            newTarget = newPos + this.m_lookDirection;

            // m_flagActionShot makes the call happen once per Start, even though progress stays at
            // or above the flag afterwards. A FadeFlag of 0 fires on the first update.
            if (lerpValue >= this.m_parameters.FadeFlag && this.m_flagActionShot == false)
            {
                this.m_flagActionShot = true;

                SingletonMonoBehaviour<MightyBaseGame>.Instance.OnFloorOutroFlag();
            }
        }

        public override void Stop()
        {
        }
    }
}
