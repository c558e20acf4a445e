// Stand-in for the Unity engine's environment: Time (advanced by the host), Physics linecasts and
// raycasts against box colliders placed in the scene (Collider, BoxCollider, Ray, RaycastHit,
// LayerMask, QueryTriggerInteraction), Debug (log lines to the console), Application, Screen, Cursor
// and Camera.
using System;

namespace UnityEngine
{
    public static partial class Time
    {
        private static double _time;
        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static float realtimeSinceStartup { get; private set; }
        /// <summary>The host's clock: one frame of dt seconds.</summary>
        public static void Advance(float dt)
        {
            deltaTime = dt;
            _time += dt;
            time = (float)_time;
            // This follows the host's dt; Unity's realtimeSinceStartup follows the wall clock,
            // whatever the frames or time scale.
            realtimeSinceStartup += dt;
        }
    }

    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }

    public partial struct LayerMask
    {
        public int value;
        public static implicit operator int(LayerMask m) => m.value;
        public static implicit operator LayerMask(int v) => new LayerMask { value = v };
    }

    public partial struct Ray
    {
        public Vector3 origin, direction;
        public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction.normalized; }
    }

    public partial struct RaycastHit
    {
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public Collider collider { get; set; }
        public Transform transform => collider != null ? collider.transform : null;
    }

    public partial class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }
        /// <summary>Entry parameter t (0..1 along a→b) where the segment first meets the collider, or -1.</summary>
        internal virtual float Intersect(Vector3 a, Vector3 b, out Vector3 normal) { normal = Vector3.zero; return -1f; }
    }

    /// <summary>An oriented box (center and size in the object's local space, scaled and rotated with it).</summary>
    public partial class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;

        internal override float Intersect(Vector3 a, Vector3 b, out Vector3 normal)
        {
            normal = Vector3.zero;
            Matrix4x4 w2l = transform.worldToLocalMatrix;
            Vector3 la = w2l.MultiplyPoint3x4(a) - center, lb = w2l.MultiplyPoint3x4(b) - center, d = lb - la;
            Vector3 h = size * 0.5f;
            float t0 = 0f, t1 = 1f; int axis = -1; float sign = 0f;
            for (int i = 0; i < 3; i++)
            {
                float o = i == 0 ? la.x : i == 1 ? la.y : la.z, dd = i == 0 ? d.x : i == 1 ? d.y : d.z, e = i == 0 ? h.x : i == 1 ? h.y : h.z;
                if (Math.Abs(dd) < 1e-9f) { if (o < -e || o > e) return -1f; continue; }
                float ta = (-e - o) / dd, tb = (e - o) / dd, s = -1f;
                if (ta > tb) { float x = ta; ta = tb; tb = x; s = 1f; }
                if (ta > t0) { t0 = ta; axis = i; sign = s; }
                if (tb < t1) t1 = tb;
                if (t0 > t1) return -1f;
            }
            if (axis >= 0)
            {
                Vector3 n = axis == 0 ? new Vector3(sign, 0f, 0f) : axis == 1 ? new Vector3(0f, sign, 0f) : new Vector3(0f, 0f, sign);
                normal = (transform.rotation * n).normalized;
            }
            // A segment that starts inside the box gets t = 0 and hits at its start; Unity's casts
            // do not detect a collider that contains their origin.
            return t0;
        }
    }

    public static partial class Physics
    {
        public const int DefaultRaycastLayers = -5;

        /// <summary>The nearest collider the segment a→b meets, on a layer in the mask.</summary>
        private static bool Cast(Vector3 a, Vector3 b, int mask, QueryTriggerInteraction q, out RaycastHit hit)
        {
            hit = default;
            float best = float.PositiveInfinity;
            foreach (Collider c in Object.FindObjectsOfType<Collider>())
            {
                if (!c.enabled || (mask & (1 << c.gameObject.layer)) == 0) continue;
                if (c.isTrigger && q == QueryTriggerInteraction.Ignore) continue;
                float t = c.Intersect(a, b, out Vector3 n);
                if (t < 0f || t >= best) continue;
                best = t;
                Vector3 p = a + (b - a) * t;
                hit = new RaycastHit { point = p, normal = n, distance = Vector3.Distance(a, p), collider = c };
            }
            return best <= 1f;
        }

        public static bool Linecast(Vector3 start, Vector3 end) => Cast(start, end, DefaultRaycastLayers, QueryTriggerInteraction.UseGlobal, out _);
        public static bool Linecast(Vector3 start, Vector3 end, int layerMask) => Cast(start, end, layerMask, QueryTriggerInteraction.UseGlobal, out _);
        public static bool Linecast(Vector3 start, Vector3 end, int layerMask, QueryTriggerInteraction q) => Cast(start, end, layerMask, q, out _);
        public static bool Linecast(Vector3 start, Vector3 end, out RaycastHit hit, int layerMask, QueryTriggerInteraction q) => Cast(start, end, layerMask, q, out hit);
        public static bool Linecast(Vector3 start, Vector3 end, out RaycastHit hit, int layerMask) => Cast(start, end, layerMask, QueryTriggerInteraction.UseGlobal, out hit);

        public static bool Raycast(Ray ray, out RaycastHit hit, float maxDistance, int layerMask, QueryTriggerInteraction q)
            => Cast(ray.origin, ray.origin + ray.direction * maxDistance, layerMask, q, out hit);
        public static bool Raycast(Ray ray, out RaycastHit hit, float maxDistance, int layerMask)
            => Raycast(ray, out hit, maxDistance, layerMask, QueryTriggerInteraction.UseGlobal);
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hit, float maxDistance, int layerMask, QueryTriggerInteraction q)
            => Raycast(new Ray(origin, direction), out hit, maxDistance, layerMask, q);
    }

    /// <summary>The engine's log; lines go to the console, and to Logged when the host listens.</summary>
    public static partial class Debug
    {
        public static event Action<string, string> Logged;
        private static void Write(string level, object msg)
        {
            string s = msg?.ToString() ?? "Null";
            Console.WriteLine("[" + level + ": Unity] " + s);
            Logged?.Invoke(level, s);
        }
        public static void Log(object msg) => Write("Info", msg);
        public static void LogWarning(object msg) => Write("Warning", msg);
        public static void LogError(object msg) => Write("Error", msg);
        public static void LogException(Exception e) => Write("Error", e);
    }

    public static partial class Application
    {
        /// <summary>The game's data folder; the host sets it.</summary>
        public static string dataPath { get; set; } = System.IO.Path.Combine(AppContext.BaseDirectory, "Game_Data");
        /// <summary>
        /// This is always true here; Unity gives false in the editor outside play mode.
        /// </summary>
        public static bool isPlaying => true;
    }

    public static partial class Screen
    {
        /// <summary>
        /// These are fixed, settable numbers here; Unity's are read-only and report the current
        /// window size.
        /// </summary>
        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
    }

    public enum CursorLockMode { None, Locked, Confined }

    public static partial class Cursor
    {
        public static bool visible { get; set; } = true;
        public static CursorLockMode lockState { get; set; }
    }

    public partial class Camera : Behaviour
    {
        /// <summary>
        /// This is settable here and null until the host sets it; Unity's is read-only and finds
        /// the first enabled camera tagged MainCamera.
        /// </summary>
        public static Camera main { get; set; }
    }
}
