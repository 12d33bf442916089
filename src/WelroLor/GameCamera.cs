/*
 * Follows the player character from a fixed diagonal offset and pulls back a little when the
 * character moves sideways. Start snaps position and target into place. Each update damps a zoom
 * factor towards its goal, then damps position and target towards the character, using game delta
 * time. CameraOffset and TargetOffset expose the current framing to other camera men.
 */
namespace WelroLor
{
    using Rendavio;
    using UnityEngine;

    public sealed class GameCamera : CameraMan
    {
        private const float MAX_DEZOOM_OFFSET = 1.3f;

        private const float MIN_DEZOOM_OFFSET = 1.0f;

        private Vector3 m_cameraPosOffset = new Vector3(9.5f, 12.6f, 8.7f);

        private float m_cameraTargetOffsetFactor = 1.7450f;

        private Vector3 m_cameraDirection;

        private HumanGamePlayer m_characterRef;

        private float m_zoomOffset = 1.0f;

        public GameCamera(CameraManager manager, GameObject linkedEntity) : base(manager, linkedEntity)
        {
            this.m_characterRef = (HumanGamePlayer)linkedEntity.GetComponent<GameCharacter>();

            // The offset is flattened onto the ground plane and normalised, so the look target
            // sits 1.745 units from the character horizontally, towards the camera's side.
            this.m_cameraDirection = this.m_cameraPosOffset;
            this.m_cameraDirection.y = 0.0f;
            this.m_cameraDirection = this.m_cameraDirection.normalized;
        }

        public Vector3 CameraOffset
        {
            get
            {
                // Includes the current zoom factor, which is damped towards a goal between 1.0 and
                // 1.3.
                return this.m_cameraPosOffset * this.m_zoomOffset;
            }
        }

        public Vector3 TargetOffset
        {
            get
            {
                return this.m_cameraDirection * this.m_cameraTargetOffsetFactor;
            }
        }

        public override void Start(ref Vector3 newPos, ref Vector3 newTarget)
        {
            Vector3 characterPos = this.m_characterRef.transform.position;

            newPos = characterPos + this.m_cameraPosOffset * this.m_zoomOffset;
            newTarget = characterPos + this.m_cameraDirection * this.m_cameraTargetOffsetFactor;
        }

        public override void Stop()
        {
        }

        public override void ManualUpdate(GameObject linkedEntity, ref Vector3 newPos, ref Vector3 newTarget)
        {
            Vector2 dir = this.m_characterRef.InputMode.MoveOffset2D.normalized;

            // Without movement input the zoom factor keeps its last value rather than returning to
            // 1.
            if (dir.sqrMagnitude > 0.0f)
            {
                float rightDot = Mathf.Abs(Vector2.Dot(dir, Vector2.right));

                // Only the horizontal part of the input counts. Moving straight left or right
                // gives |dot| = 1 and a goal of 1.3; straight up gives 0 and a goal of 1.0; a
                // diagonal gives about 0.707 and a goal of roughly 1.21.
                float targetOffset = rightDot * (MAX_DEZOOM_OFFSET - MIN_DEZOOM_OFFSET);

                this.m_zoomOffset = ExtendedMath.Damping(this.m_zoomOffset, 1.0f + targetOffset, TimeManager.GameDeltaTime, 0.9f);
            }

            Vector3 characterPos = linkedEntity.transform.position;
            // Position and target are damped from their previous values rather than set, so newPos
            // and newTarget must carry the previous frame's camera state.
            newPos = ExtendedMath.Damping(newPos, characterPos + this.m_cameraPosOffset * this.m_zoomOffset, TimeManager.GameDeltaTime, 0.01f);
            newTarget = ExtendedMath.Damping(newTarget, characterPos + this.m_cameraDirection * this.m_cameraTargetOffsetFactor, TimeManager.GameDeltaTime, 0.01f);
        }
    }
}
