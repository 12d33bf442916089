/*
 * Holds the data and the behaviour of a camera shake. Start copies duration, factor and damping
 * from the data. Each ManualUpdate counts the duration down by frame time, picks a random offset
 * along the camera's right and up axes, damps it towards zero and passes it to the camera manager,
 * finishing once the countdown reaches zero. Stop resets the offset to zero.
 */
namespace Rendavio
{
    using UnityEngine;

    public struct ShakeEffectData : ICameraEffectData
    {
        public float ShakeDuration;

        public float ShakeFactor;

        public float ShakeDamping;

        public ShakeEffectData(float shakeFactor, float shakeDamping, float shakeDuration)
        {
            this.ShakeFactor = shakeFactor;
            this.ShakeDamping = shakeDamping;
            this.ShakeDuration = shakeDuration;
        }

        /// <summary>
        /// Exposes ShakeDuration through the interface, for code that only holds an
        /// ICameraEffectData.
        /// </summary>
        public float Duration
        {
            get
            {
                return this.ShakeDuration;
            }
        }
    }

    public sealed class ShakeCameraEffect : BaseCameraEffect
    {
        private float m_shakeFactor;

        private float m_shakeDamping;

        private Vector3 m_cameraOffset = Vector3.zero;

        public ShakeCameraEffect(CameraManager camRef) : base(camRef)
        {
        }

        public override void Start(ICameraEffectData data)
        {
            // Unboxing cast: data must be a boxed ShakeEffectData, otherwise an
            // InvalidCastException is thrown.
            ShakeEffectData shakeData = (ShakeEffectData)data;

            // The inherited timer counts down here, from the full duration towards zero.
            this.m_currentTime = shakeData.ShakeDuration;
            this.m_shakeFactor = shakeData.ShakeFactor;
            this.m_shakeDamping = shakeData.ShakeDamping;

            this.m_cameraOffset = Vector3.zero;
        }

        public override bool ManualUpdate()
        {
            this.m_currentTime -= Time.deltaTime;

            // Random.value lies in [0,1], so for a positive factor each axis offset is between 0
            // and ShakeFactor. For example, a factor of 0.2 gives up to 0.2 units right and up,
            // and never left or down.
            float randomRight = Random.value * this.m_shakeFactor;
            float randomUp = Random.value * this.m_shakeFactor;

            this.m_cameraOffset = this.m_cameraRef.transform.right * randomRight + this.m_cameraRef.transform.up * randomUp;
            this.m_cameraOffset = ExtendedMath.Damping(Vector3.zero, this.m_cameraOffset, Time.deltaTime, this.m_shakeDamping);

            this.m_cameraRef.UpdateTransformationOffset(this.m_cameraOffset);

            // Finishes on the frame where the countdown reaches or passes zero, so a duration of 0
            // finishes on the first update.
            return this.m_currentTime <= 0.0f;
        }

        public override void Stop()
        {
            this.m_cameraRef.UpdateTransformationOffset(Vector3.zero);
        }
    }
}
