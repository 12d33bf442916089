/*
 * End-of-level camera that moves from wherever the previous camera was to a low shot behind the
 * player. Start computes a destination 8 units back along the camera's flattened forward direction
 * at height 2.5, looking at the player at height 1.5. Each update damps a counter from 3.5 towards
 * zero and uses its complement as the blend between the start and the destination.
 */
namespace WelroLor
{
    using Rendavio;
    using UnityEngine;

    public sealed class OutroCamera : CameraMan
    {
        private const float MAX_DAMP = 3.5f;

        private HumanGamePlayer m_characterRef;

        private Vector3 m_destinationPos;

        private Vector3 m_destinationTarget;

        private Vector3 m_initialPos;

        private Vector3 m_initialTarget;

        private float m_damp;

        public OutroCamera(CameraManager manager, GameObject linkedEntity) : base(manager, linkedEntity)
        {
            this.m_characterRef = (HumanGamePlayer)linkedEntity.GetComponent<GameCharacter>();
        }

        public override void Start(ref Vector3 newPos, ref Vector3 newTarget)
        {
            Vector3 direction = this.m_cameraManager.transform.forward;

            // Dropping the vertical part keeps the pull-back horizontal. A camera looking straight
            // down gives a zero vector here, which Normalize leaves at zero.
            direction = new Vector3(direction.x, 0.0f, direction.z);
            direction.Normalize();

            this.m_initialPos = newPos;
            this.m_initialTarget = newTarget;

            Vector3 characterPos = this.m_characterRef.transform.position;

            this.m_destinationPos = characterPos - direction * 8.0f;
            // These are absolute world heights, not heights relative to the character.
            this.m_destinationPos.Set(this.m_destinationPos.x, 2.5f, this.m_destinationPos.z);

            this.m_destinationTarget = characterPos;
            this.m_destinationTarget.Set(this.m_destinationTarget.x, 1.5f, this.m_destinationTarget.z);

            this.m_damp = MAX_DAMP;
        }

        public override void Stop()
        {
        }

        public override void ManualUpdate(GameObject linkedEntity, ref Vector3 newPos, ref Vector3 newTarget)
        {
            this.m_damp = Rendavio.ExtendedMath.Damping(this.m_damp, 0.0f, Time.deltaTime, 0.1f);

            // Blend factor: m_damp 3.5 gives 0, 1.75 gives 0.5, and 0 gives the full destination.
            float factorDamp = 1.0f - this.m_damp / MAX_DAMP;

            // Interpolates from the values captured at Start on every frame, not from the previous
            // frame's position.
            newPos = Vector3.Lerp(this.m_initialPos, this.m_destinationPos, factorDamp);
            newTarget = Vector3.Lerp(this.m_initialTarget, this.m_destinationTarget, factorDamp);
        }
    }
}
