using UnityEngine;
using Rendavio;

namespace WelroLor
{
    public class ZoneEffectCircle : ZoneEffect
    {
        public float Radius { get { return m_data.Radius; } }

        public static bool _IsInsideCircle(Targetable targettable, Vector3 circlePosition, float circleRadius)
        {
            Vector3 targetablePosition = targettable.transform.position;
            // Distance uses only X and Z, so height differences never affect the test.
            float distSquare = (targetablePosition.x - circlePosition.x) * (targetablePosition.x - circlePosition.x) + (targetablePosition.z - circlePosition.z) * (targetablePosition.z - circlePosition.z);
            float dist = Mathf.Sqrt(distSquare);
            // The unit's own radius is added, so any overlap of its footprint with the circle
            // counts; e.g. radius 2 and unit radius 0.5 reach up to 2.5.
            if ((dist - circleRadius - targettable.Radius) > 0.0f)
            {
                return false; // The targetable is too far away
            }
            return true;
        }

        public static bool _IsValidTargettable(Targetable targettable, TargetableSide side, Vector3 circlePosition, float circleRadius)
        {
            // Check if this targetable hasnt been seen yet
            if (!ZoneEffect._IsValidTargettable(targettable, side))
                return false;

            if (!_IsInsideCircle(targettable, circlePosition, circleRadius))
                return false; // The targetable is out of the circle

            return true;
        }

        protected override bool IsValidTargettable(Targetable potentialTargettable)
        {
            // Check if this targettable hasnt been seen yet
            if (!base.IsValidTargettable(potentialTargettable))
                return false;

            if (!_IsInsideCircle(potentialTargettable, transform.position, m_data.Radius))
                return false; // The targetable is out of the circle

            return true;
        }
    }
}
