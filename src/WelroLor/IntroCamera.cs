/*
 * Opening camera. Start places the camera at a fixed offset from the player, looking towards a
 * second nearby point. Each update drifts the camera backwards along that look direction at half a
 * unit per game second while a two-second timer counts down.
 */
namespace WelroLor
{
    using Rendavio;
    using UnityEngine;

    public sealed class IntroCamera : CameraMan
    {
        private HumanGamePlayer m_characterRef;

        private Vector3 m_targetNorm = Vector3.zero;

        private float m_introDuration = 2.0f;

        private float m_introTimer = 2.0f;

        private bool m_fadeStarted;

        public IntroCamera(CameraManager manager, GameObject linkedEntity) : base(manager, linkedEntity)
        {
            this.m_characterRef = (HumanGamePlayer)linkedEntity.GetComponent<GameCharacter>();
        }

        public override void Start(ref Vector3 newPos, ref Vector3 newTarget)
        {
            Vector3 characterPos = this.m_characterRef.transform.position;

            newPos = characterPos + new Vector3(8.5f, 5.2f, 3.4f);
            newTarget = characterPos + new Vector3(7.6f, 4.7f, 3.2f);

            // Normalised direction from the camera to the target. Updates never change newTarget,
            // so the camera drifts away from a target that stays put.
            this.m_targetNorm = (newTarget - newPos).normalized;

            this.m_introTimer = this.m_introDuration;

            this.m_fadeStarted = false;
        }

        public override void Stop()
        {
        }

        public override void ManualUpdate(GameObject linkedEntity, ref Vector3 newPos, ref Vector3 newTarget)
        {
            // Example: at 60 frames per second each update moves the camera about 0.0083 units,
            // which adds up to 1 unit over the two seconds of the intro.
            newPos = newPos - this.m_targetNorm * TimeManager.GameDeltaTime * 0.5f;

            this.m_introTimer -= TimeManager.GameDeltaTime;

            // The flag only records, once, that the timer has run out; Start resets it.
            if (this.m_introTimer <= 0.0f && this.m_fadeStarted == false)
            {
                this.m_fadeStarted = true;
            }
        }
    }
}
