// Stand-in for Unity's NavMesh (UnityEngine.AI): the walkable surface is a set of flat rectangles
// the host lays out (AddArea); SamplePosition finds the nearest walkable point within a distance,
// CalculatePath walks from rectangle to rectangle through the edges they share (breadth first) and
// returns the corners, or a partial path to the reachable point nearest the target.
using System.Collections.Generic;

namespace UnityEngine.AI
{
    public struct NavMeshHit
    {
        public Vector3 position;
        public bool hit;
    }

    public enum NavMeshPathStatus { PathComplete, PathPartial, PathInvalid }

    public partial class NavMeshPath
    {
        public Vector3[] corners { get; internal set; } = new Vector3[0];
        public NavMeshPathStatus status { get; internal set; } = NavMeshPathStatus.PathInvalid;
    }

    public static partial class NavMesh
    {
        public const int AllAreas = -1;
        private const float Touch = 0.01f, Step = 0.5f;

        private sealed class Area
        {
            public float X0, Z0, X1, Z1, Y;
            public Vector3 Clamp(Vector3 p) => new Vector3(Mathf.Clamp(p.x, X0, X1), Y, Mathf.Clamp(p.z, Z0, Z1));
            public bool Holds(Vector3 p) => (Clamp(p) - p).sqrMagnitude <= 1f && p.x >= X0 - Touch && p.x <= X1 + Touch && p.z >= Z0 - Touch && p.z <= Z1 + Touch;
        }
        private static readonly List<Area> Areas = new List<Area>();

        /// <summary>A flat walkable rectangle between two corners, at the first corner's height.</summary>
        public static void AddArea(Vector3 a, Vector3 b)
        {
            Areas.Add(new Area { X0 = Mathf.Min(a.x, b.x), X1 = Mathf.Max(a.x, b.x), Z0 = Mathf.Min(a.z, b.z), Z1 = Mathf.Max(a.z, b.z), Y = a.y });
        }

        public static void RemoveAllAreas() => Areas.Clear();

        public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask)
        {
            hit = default;
            float best = float.PositiveInfinity;
            foreach (Area a in Areas)
            {
                Vector3 p = a.Clamp(sourcePosition);
                float d = Vector3.Distance(p, sourcePosition);
                if (d <= maxDistance && d < best) { best = d; hit = new NavMeshHit { position = p, hit = true }; }
            }
            return hit.hit;
        }

        private static bool Joined(Area a, Area b) => Mathf.Abs(a.Y - b.Y) <= Step
            && a.X0 <= b.X1 + Touch && b.X0 <= a.X1 + Touch && a.Z0 <= b.Z1 + Touch && b.Z0 <= a.Z1 + Touch;

        /// <summary>Middle of the shared edge (or overlap) of two joined rectangles, at the second one's height.</summary>
        private static Vector3 Portal(Area a, Area b) => new Vector3(
            (Mathf.Max(a.X0, b.X0) + Mathf.Min(a.X1, b.X1)) / 2f, b.Y, (Mathf.Max(a.Z0, b.Z0) + Mathf.Min(a.Z1, b.Z1)) / 2f);

        public static bool CalculatePath(Vector3 sourcePosition, Vector3 targetPosition, int areaMask, NavMeshPath path)
        {
            path.corners = new Vector3[0];
            path.status = NavMeshPathStatus.PathInvalid;
            Area start = Areas.Find(a => a.Holds(sourcePosition));
            if (start == null) return false;
            var from = new Dictionary<Area, Area> { { start, null } };
            var queue = new Queue<Area>();
            queue.Enqueue(start);
            Area end = null;
            while (queue.Count > 0)
            {
                Area a = queue.Dequeue();
                if (a.Holds(targetPosition)) { end = a; break; }
                foreach (Area b in Areas)
                    if (!from.ContainsKey(b) && Joined(a, b)) { from[b] = a; queue.Enqueue(b); }
            }
            Vector3 goal = targetPosition;
            path.status = NavMeshPathStatus.PathComplete;
            if (end == null)
            {
                // Partial: the reachable point nearest the target.
                float best = float.PositiveInfinity;
                foreach (Area a in from.Keys)
                {
                    float d = Vector3.Distance(a.Clamp(targetPosition), targetPosition);
                    if (d < best) { best = d; end = a; }
                }
                goal = end.Clamp(targetPosition);
                path.status = NavMeshPathStatus.PathPartial;
            }
            var corners = new List<Vector3> { end.Clamp(goal) };
            for (Area a = end; from[a] != null; a = from[a]) corners.Add(Portal(a, from[a]));
            corners.Add(start.Clamp(sourcePosition));
            corners.Reverse();
            path.corners = corners.ToArray();
            return true;
        }
    }
}
