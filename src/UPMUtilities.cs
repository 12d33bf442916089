using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;

/// <summary>
/// Spots on the navigation mesh around a point, for scattering drops.
/// </summary>
public static class UPMUtilities
{
    private const float c_minRadius = 1.0f;
    private const float c_maxRadius = 2.5f;
    private const float c_sampleDistance = 1.0f;

    /// <summary>
    /// Appends up to count positions spread around center and snapped to the navigation mesh.
    /// Candidates off the mesh are dropped, unless exactCount is set: then they fall back to the
    /// center, so that there is exactly one position per request.
    /// </summary>
    public static void ComputeSurroundingPositionsInNavmesh(ref List<Vector3> positions, int count, Vector3 center, bool exactCount = false)
    {
        if (positions == null)
        {
            positions = new List<Vector3>(count);
        }

        if (count <= 0)
        {
            return;
        }

        float angleStep = 360.0f / count;
        float startAngle = Random.Range(0.0f, 360.0f);

        for (int i = 0; i < count; ++i)
        {
            float angle = (startAngle + i * angleStep) * Mathf.Deg2Rad;
            float radius = Random.Range(c_minRadius, c_maxRadius);
            Vector3 candidate = center + new Vector3((float)System.Math.Cos(angle), 0.0f, (float)System.Math.Sin(angle)) * radius;

            NavMeshHit hit;
            if (NavMesh.SamplePosition(candidate, out hit, c_sampleDistance, NavMesh.AllAreas))
            {
                positions.Add(hit.position);
            }
            else if (exactCount)
            {
                positions.Add(center);
            }
        }
    }
}
