using UnityEngine;

namespace Rendavio
{
    public static class ExtendedMath
    {
        public const float c_epsilon = 0.0001f;

        /// <summary>
        /// Moves current towards target so that the fraction "damping" of the gap is left after one
        /// second, whatever the frame rate (0 reaches the target at once, 1 never moves).
        /// </summary>
        public static float Damping(float current, float target, float deltaTime, float damping)
        {
            return target + (current - target) * Mathf.Pow(damping, deltaTime);
        }

        public static Vector2 Damping(Vector2 current, Vector2 target, float deltaTime, float damping)
        {
            return target + (current - target) * Mathf.Pow(damping, deltaTime);
        }

        public static Vector3 Damping(Vector3 current, Vector3 target, float deltaTime, float damping)
        {
            return target + (current - target) * Mathf.Pow(damping, deltaTime);
        }

        public static Vector4 Damping(Vector4 current, Vector4 target, float deltaTime, float damping)
        {
            return target + (current - target) * Mathf.Pow(damping, deltaTime);
        }

        public static bool FloatEquals(this float a, float b)
        {
            return Mathf.Abs(a - b) <= c_epsilon;
        }

        public static bool FloatLessOrEquals(this float a, float b)
        {
            return a < b || FloatEquals(a, b);
        }

        public static bool FloatGreaterOrEquals(this float a, float b)
        {
            return a > b || FloatEquals(a, b);
        }

        /// <summary>
        /// Start speed and (negative) acceleration of a move that covers distance in duration and
        /// ends at rest: v0 = 2d/t, acc = -2d/t².
        /// </summary>
        public static void ComputeAccV0(float distance, float duration, ref float acceleration, ref float v0)
        {
            v0 = 2.0f * distance / duration;
            acceleration = -v0 / duration;
        }

        public static Vector3 ComputeCubicalBezierCurve(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float t)
        {
            float u = 1.0f - t;
            return u * u * u * p0 + 3.0f * u * u * t * p1 + 3.0f * u * t * t * p2 + t * t * t * p3;
        }

        /// <summary>
        /// True when position is outside the camera's view widened by margin (a fraction of the
        /// screen on each side), or behind the camera.
        /// </summary>
        public static bool IsOffScreen(Camera camera, Vector3 position, float margin)
        {
            Vector3 viewport = camera.WorldToViewportPoint(position);

            return viewport.z < 0.0f
                || viewport.x < -margin || viewport.x > 1.0f + margin
                || viewport.y < -margin || viewport.y > 1.0f + margin;
        }
    }
}
