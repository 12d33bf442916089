// Stand-in for the Unity engine's navigation (UnityEngine.AI: NavMesh, NavMeshAgent, NavMeshPath, NavMeshObstacle):
// the navigation mesh is an open plane with nothing on it, so every point is on it and every path is the straight
// line to its end. An agent walks that line toward its destination at its speed once a frame, stopping at its
// stopping distance, and turns to face where it walks.

namespace UnityEngine.AI
{
    public enum NavMeshPathStatus { PathComplete, PathPartial, PathInvalid }

    public enum ObstacleAvoidanceType { NoObstacleAvoidance, LowQualityObstacleAvoidance, MedQualityObstacleAvoidance, GoodQualityObstacleAvoidance, HighQualityObstacleAvoidance }

    public enum NavMeshObstacleShape { Capsule, Box }

    public struct NavMeshHit
    {
        public Vector3 position { get; set; }
        public bool hit { get; set; }
    }

    public sealed class NavMeshPath
    {
        internal Vector3[] m_corners = new Vector3[0];
        internal NavMeshPathStatus m_status = NavMeshPathStatus.PathInvalid;

        public int GetCornersNonAlloc(Vector3[] results)
        {
            int n = Mathf.Min(results.Length, m_corners.Length);
            for (int i = 0; i < n; ++i) results[i] = m_corners[i];
            return n;
        }

        internal void Clear() { m_corners = new Vector3[0]; m_status = NavMeshPathStatus.PathInvalid; }

        internal void SetStraight(Vector3 from, Vector3 to)
        {
            m_corners = new[] { from, to };
            m_status = NavMeshPathStatus.PathComplete;
        }
    }

    public static class NavMesh
    {
        public const int AllAreas = -1;

        /// <summary>Every point of the open plane is on the mesh: the nearest mesh point is the point itself.</summary>
        public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask)
        {
            hit = new NavMeshHit { position = sourcePosition, hit = true };
            return true;
        }

        public static bool CalculatePath(Vector3 sourcePosition, Vector3 targetPosition, int areaMask, NavMeshPath path)
        {
            path.SetStraight(sourcePosition, targetPosition);
            return true;
        }
    }

    public sealed class NavMeshAgent : Behaviour
    {
        static NavMeshAgent()
        {
            // Agents walk once a frame, by the step the coming frame lasts.
            PlayerLoop.BeforeFrame += () =>
            {
                float dt = PlayerLoop.FrameStep * Time.timeScale;
                foreach (NavMeshAgent a in FindObjectsOfType<NavMeshAgent>()) a.Walk(dt);
            };
        }

        public float speed = 3.5f;
        public float stoppingDistance;
        public float radius = 0.5f;
        public int avoidancePriority = 50;
        public ObstacleAvoidanceType obstacleAvoidanceType = ObstacleAvoidanceType.HighQualityObstacleAvoidance;
        public bool updateRotation = true;
        public bool isStopped;

        [System.NonSerialized] NavMeshPath m_path = new NavMeshPath();
        [System.NonSerialized] Vector3 m_velocity;

        bool hasPath { get { return m_path.m_status != NavMeshPathStatus.PathInvalid; } }
        public NavMeshPathStatus pathStatus { get { return m_path.m_status; } }
        /// <summary>Paths are computed at once, so none is ever pending.</summary>
        public bool pathPending { get { return false; } }
        public Vector3 velocity { get { return m_velocity; } }

        public Vector3 destination
        {
            get { return hasPath ? m_path.m_corners[m_path.m_corners.Length - 1] : transform.position; }
            set { SetDestination(value); }
        }

        /// <summary>What is left to walk along the path; 0 with no path.</summary>
        public float remainingDistance { get { return hasPath ? Vector3.Distance(transform.position, destination) : 0f; } }

        public bool SetDestination(Vector3 target)
        {
            m_path.SetStraight(transform.position, target);
            return true;
        }

        public bool CalculatePath(Vector3 targetPosition, NavMeshPath path)
        {
            return NavMesh.CalculatePath(transform.position, targetPosition, NavMesh.AllAreas, path);
        }

        public void ResetPath()
        {
            m_path.Clear();
            m_velocity = Vector3.zero;
        }

        public bool Warp(Vector3 newPosition)
        {
            transform.position = newPosition;
            ResetPath();
            return true;
        }

        void Walk(float dt)
        {
            m_velocity = Vector3.zero;
            if (!hasPath || isStopped || dt <= 0f) return;
            Vector3 toGo = destination - transform.position;
            float left = toGo.magnitude - stoppingDistance;
            if (left <= 0f) return;
            Vector3 dir = toGo / toGo.magnitude;
            float step = Mathf.Min(speed * dt, left);
            m_velocity = dir * (step / dt);
            transform.position += dir * step;
            Vector3 flat = new Vector3(dir.x, 0f, dir.z);
            if (updateRotation && flat.sqrMagnitude > 1e-8f) transform.rotation = Quaternion.LookRotation(flat);
        }

        internal override void OnBecameInactive() { base.OnBecameInactive(); m_velocity = Vector3.zero; }
    }

    public sealed class NavMeshObstacle : Behaviour
    {
        public bool carving;
        public NavMeshObstacleShape shape = NavMeshObstacleShape.Capsule;
        public Vector3 size = Vector3.one;
    }
}
