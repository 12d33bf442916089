using UnityEngine;
using Rendavio;

namespace WelroLor
{
    /// <summary>
    /// Cone test is layered on the circle test: a unit must first overlap the circle of the same
    /// radius, then fall within the angle.
    /// </summary>
    public class ZoneEffectCone : ZoneEffectCircle
    {
        public float Angle { get { return m_data.Angle; } }

        /// <summary>
        /// Shared static scratch vectors avoid allocations but are overwritten on every call, so
        /// these methods must not run concurrently.
        /// </summary>
        private static Vector3 _CachedCirclePosition = Vector3.zero;
        private static Vector2 _CacheDirToTarget = Vector2.zero;
        private static Vector3 _CacheConeDirection3D = Vector3.zero;
        private static Vector2 _CacheConeDirection2D = Vector2.zero;
        private static Vector2 _CacheConePos2D = Vector2.zero;
        private static Vector2 _CacheTargetPos2D = Vector2.zero;

        public static bool _IsValidTargettable(Targetable targettable, TargetableSide side, Transform transform, float coneRadius, float coneAngle)
        {
            // Check if this targetable hasnt been seen yet
            if (!ZoneEffect._IsValidTargettable(targettable, side))
                return false;

            //Force circle pos on XZ so that the height of the target doesn't matter
            _CachedCirclePosition.x = transform.position.x;
            _CachedCirclePosition.z = transform.position.z;
            if (!ZoneEffectCircle._IsInsideCircle(targettable, _CachedCirclePosition, coneRadius))
                return false; // The targetable is too far away

            if (!_IsFacingCone(targettable, transform, coneAngle, coneRadius))
                return false; // The targetable is not in our cone

            return true;
        }

        protected override bool IsValidTargettable(Targetable potentialTargettable)
        {
            // Check if this targettable hasnt been seen yet - as well as the circular checks
            if (!base.IsValidTargettable(potentialTargettable))
                return false;

            if (!_IsFacingCone(potentialTargettable, transform, m_data.Angle, m_data.Radius))
                return false; // The targetable is not in our cone

            return true;
        }

        private static bool IntersectCircleSegment(Vector2 circleCenter, float circleRadius, Vector2 segmentStart, Vector2 segmentDir)
        {
            // Returns true if segment intersects with circle
            float segmentDirSquared = segmentDir.SqrMagnitude();
            Vector2 circleToStart = circleCenter - segmentStart;
            float t = Mathf.Clamp(Vector2.Dot(circleToStart, segmentDir) / segmentDirSquared, 0.0f, 1.0f);
            Vector2 hitPoint = segmentStart + t * segmentDir;
            Vector2 circleToHit = circleCenter - hitPoint;
            float distanceSquared = circleToHit.SqrMagnitude();
            // Squared distances are compared to avoid a square root.
            return distanceSquared <= circleRadius * circleRadius;
        }

        /// <summary>
        /// Returns true if target is within the cone defined by transform.
        /// Cone is considered to start at the transform origin, extend angle degrees to each side, and extend length along transform forward vector
        /// Cone has actually is radius-2 cone, meaning it includes spherical ends instead of being culled by a cylinder
        /// </summary>
        /// <param name="targettable"></param>
        /// <param name="transform"></param>
        /// <param name="angle"></param>
        /// <param name="coneRadius"></param>
        /// <returns></returns>
        public static bool _IsFacingCone(Targetable targettable, Transform transform, float angle, float coneRadius)
        {
            Vector3 targettablePosition = targettable.transform.position;
            _CacheDirToTarget.x = targettablePosition.x - transform.position.x;
            _CacheDirToTarget.y = targettablePosition.z - transform.position.z;

            _CacheConePos2D.x = transform.position.x;
            _CacheConePos2D.y = transform.position.z;

            _CacheTargetPos2D.x = targettablePosition.x;
            _CacheTargetPos2D.y = targettablePosition.z;


            // cone logic
            _CacheConeDirection3D = transform.rotation * Vector3.forward;
            _CacheConeDirection2D.x = _CacheConeDirection3D.x;
            _CacheConeDirection2D.y = _CacheConeDirection3D.z;
            // Angle is the full cone width, so half goes to each side; e.g. 90 accepts up to 45
            // degrees off forward.
            if (Mathf.Abs(Vector2.Angle(_CacheDirToTarget.normalized, _CacheConeDirection2D)) <= angle * .5f)
                return true; // Facing Target

            //Direction is now the "red" (-right) vector offset from the direction by half the angle;
            //if any part of the "wall" of the cone intersects the target, it is in the cone.
            //In any intersect operation, we take the target as a cylinder around its position with the target's radius.

            // re-derive direction of "red" wall
            _CacheConeDirection3D = transform.rotation *
                                    Quaternion.AngleAxis(0.5f * -angle, Vector3.up) * Vector3.forward
                                    * coneRadius; // arbitrary length
            _CacheConeDirection2D.x = _CacheConeDirection3D.x;
            _CacheConeDirection2D.y = _CacheConeDirection3D.z;

            if (IntersectCircleSegment(_CacheTargetPos2D, targettable.Radius, _CacheConePos2D, _CacheConeDirection2D))
                return true; // Facing Target


            // Re-derive direction of "blue" wall
            _CacheConeDirection3D = transform.rotation *
                                    Quaternion.AngleAxis(0.5f * angle, Vector3.up) * Vector3.forward * 
                                    coneRadius; // arbitrary length
            _CacheConeDirection2D.x = _CacheConeDirection3D.x;
            _CacheConeDirection2D.y = _CacheConeDirection3D.z;

            if (IntersectCircleSegment(_CacheTargetPos2D, targettable.Radius, _CacheConePos2D, _CacheConeDirection2D))
                return true; // Facing Target

            //T.his isn't a full test of all intersection types necessary, but it should be enough because of how we are using it
            return false; // We're NOT Facing Target... :(
        }
    }
}
