/*
 * Runs a pooled UI particle effect that moves Image objects from around Source to around Target,
 * with alpha and scale driven by curves over each particle's life. Initialize must run first,
 * because it records the parent transform and fills the free pool. Start clears live particles and
 * turns on emission. The owner then calls ManualUpdate each frame, which turns elapsed time into
 * emission ticks and advances every live particle. Particles move between FreeParticles and
 * UsedParticles instead of being destroyed, and Stop only halts emission, so particles already in
 * flight still finish.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

namespace WelroLor
{
    [System.Serializable]
    public class DistributionAnimation
    {
        // populateWith much greater margin because I want any start of the simulation 
        // to already have a bunch of particles ready
        private const float c_populateMarginRatio = 1.5f;

        public GameObject Prefab;
        public RectTransform Source;
        public RectTransform Target;
        [Range(0, 200)]
        public float EmisionRadius = 0f;
        [Range(0, 200)]
        public float TargetRadius = 0f;

        [Range(1f, 100f)]
        public float EmissionRate = 10f;

        [Range(0.1f, 3f)]
        public float ParticleLife = 0.33f;

        public AnimationCurve AlphaCurve;
        public AnimationCurve SizeCurve;

        /// <summary>
        /// Seconds left until the next emission. It can go negative within a frame, is raised by
        /// 1/EmissionRate for each particle emitted, and carries any leftover into later frames.
        /// </summary>
        private float TimeToNextTick = 0f;
        /// <summary>
        /// Inactive particles ready for reuse. OnTick takes from the front and FreeParticle
        /// appends, and no shown code destroys pooled objects.
        /// </summary>
        private List<DistributionParticle> FreeParticles = new List<DistributionParticle>();
        private List<DistributionParticle> UsedParticles = new List<DistributionParticle>();

        /// <summary>
        /// when this is true we spawn new particles
        /// </summary>
        private bool m_shouldEmit = false;

        /// <summary>
        /// Transform we should use to spawn new particles
        /// </summary>
        private Transform m_parentTransform;

        /// <summary>
        /// True when there is animation running
        /// </summary>
        public bool IsRunning { get { return m_shouldEmit || UsedParticles.Count > 0; } }

        public void Initialize(Transform transform)
        {
            if (!MightyMenuSystem.IsCreated()) {
                throw new System.Exception("MightyMenuSystem not created!");
            }

            m_parentTransform = transform;
            // Sized to cover one particle lifetime with margin. With ParticleLife 0.33 and
            // EmissionRate 10, 1.5 * 0.33 * 10 = 4.95, which truncates to 4 particles.
            Populate((int)(c_populateMarginRatio * ParticleLife * EmissionRate), transform);
        }

        private void Populate(int count, Transform transform)
        {
            // Runs exactly count times, and a count of zero or less creates nothing.
            while (0 < count--) {
                GameObject particleGO = GameObject.Instantiate(Prefab, transform, false);
                particleGO.transform.SetParent(m_parentTransform, false);
                particleGO.SetActive(false);

                RectTransform particleTransform = particleGO.GetComponent<RectTransform>();

                DistributionParticle particle = new DistributionParticle();
                particle.MaxDuration = ParticleLife;
                particle.Age = 0;
                particle.ParticleTransform = particleTransform;
                particle.AlphaCurve = AlphaCurve;
                particle.SizeCurve = SizeCurve;
                particle.ParticleImage = particleGO.GetComponent<Image>();

                FreeParticles.Add(particle);
            }
        }

        private void _CheckEmit(float dt)
        {
            // Emits one particle for each 1/EmissionRate seconds owed. With EmissionRate 10 and
            // TimeToNextTick at -0.25, three ticks run and 0.05 is left for the next frame.
            while (TimeToNextTick <= 0) {
                OnTick();
                TimeToNextTick += 1f / EmissionRate;
                _CheckEmit(dt);
            }
        }

        public void ManualUpdate(float dt)
        {
            // Time is only charged while emitting, so after Stop the remaining TimeToNextTick is
            // kept for the next Start.
            if (m_shouldEmit) {
                TimeToNextTick -= dt;
                _CheckEmit(dt);
            }

            // update used particles
            for (int i = UsedParticles.Count - 1; i >= 0; i--) {
                // The loop walks backward so that the RemoveAt in FreeParticle does not shift
                // entries still to be visited.
                DistributionParticle particle = UsedParticles[i];
                bool finished = particle.ParticleUpdate(dt);
                if (finished) {
                    FreeParticle(i, particle);
                }
            }
        }

        private void FreeParticle(int usedParticleIndex, DistributionParticle particle)
        {
            particle.ParticleTransform.gameObject.SetActive(false);
            UsedParticles.RemoveAt(usedParticleIndex);
            FreeParticles.Add(particle);
        }

        private void OnTick()
        {
            // An empty pool grows by the current number of live particles, or by one if there are
            // none. For example, 4 live particles add 4 more, and then the tick retries.
            if (FreeParticles.Count == 0) {
                Populate(Mathf.Max(1, UsedParticles.Count), m_parentTransform);
                OnTick();
                return;
            }

            DistributionParticle particle = FreeParticles[0];
            FreeParticles.RemoveAt(0);

            // reinitialize the particle
            particle.MaxDuration = ParticleLife;
            particle.Age = 0;

            Vector3 start, end;
            ComputeStartEndPositions(out start, out end);
            particle.StartPosition = start;
            particle.EndPosition = end;
            particle.ParticleTransform.position = particle.StartPosition;
            particle.ParticleTransform.gameObject.SetActive(true);
            UsedParticles.Add(particle);
        }

        private void ComputeStartEndPositions(out Vector3 startPosition, out Vector3 endPosition)
        {
            // Random.insideUnitSphere scaled by the radius gives a world-space point within that
            // distance of the anchor, and a radius of 0 uses the anchor exactly.
            startPosition = Source.position + Random.insideUnitSphere * EmisionRadius;
            endPosition = Target.position + Random.insideUnitSphere * TargetRadius;
        }

        public void Reset()
        {
            // Hides every live particle and returns it to the pool, but leaves m_shouldEmit and
            // TimeToNextTick unchanged.
            while (UsedParticles.Count > 0) {
                FreeParticle(0, UsedParticles[0]);
            }
        }

        public void Start()
        {
            Reset();
            m_shouldEmit = true;
        }

        public void Stop()
        {
            // IsRunning stays true after this until every live particle has finished.
            m_shouldEmit = false;
        }

        private class DistributionParticle
        {
            public float Age;
            public RectTransform ParticleTransform;
            public Image ParticleImage;
            public AnimationCurve AlphaCurve;
            public AnimationCurve SizeCurve;
            public Vector3 StartPosition = Vector3.zero;
            public Vector3 EndPosition = Vector3.zero;

            /// <summary>
            /// Holds the reciprocal of the duration, which ParticleUpdate multiplies by Age, and
            /// MaxDuration converts in both directions.
            /// </summary>
            private float m_oneByDuration = 1f;
            private float scaleMin = 0.1f;
            private float scaleMax = 1f;

            public float MaxDuration
            {
                get { return 1f / m_oneByDuration; }
                set { m_oneByDuration = 1f / value; }
            }

            /// <summary>
            /// Returns true when particle's animation ended
            /// </summary>
            public bool ParticleUpdate(float dt)
            {
                Age += dt;
                // Normalised life from 0 to 1. With MaxDuration 0.33 and Age 0.165, t is 0.5, and
                // past the end it clamps to 1.
                float t = Mathf.Clamp01(Age * m_oneByDuration);

                // update alpha
                float alpha = AlphaCurve.Evaluate(t);
                ParticleImage.color = new Color(1f, 1f, 1f, alpha);

                // update size
                float sizeFactor = SizeCurve.Evaluate(t);
                // Scale goes from 0.1 at a curve value of 0 to 1 at a value of 1, so a value of
                // 0.5 gives 0.55.
                float size = Mathf.Lerp(scaleMin, scaleMax, sizeFactor);
                ParticleTransform.localScale = Vector3.one * size;

                // update position
                ParticleTransform.position = Vector3.Lerp(StartPosition, EndPosition, t);

                // The last update still applies the end state before the caller frees the
                // particle.
                return t >= 1f;
            }
        }
    }
}
