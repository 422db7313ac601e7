// Stand-in for Unity's physics engine, kept plain: colliders are axis-aligned bounds (rotation is
// ignored), queries test those bounds, and Simulate only sends OnTriggerEnter/OnTriggerExit when a
// trigger starts or stops overlapping another collider. Also NavMesh: a straight path.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum SimulationMode
    {
        FixedUpdate, Script
    }

    public enum QueryTriggerInteraction
    {
        UseGlobal, Ignore, Collide
    }

    public struct Bounds
    {
        public Vector3 center;
        public Vector3 extents;

        public Bounds(Vector3 center, Vector3 size)
        {
            this.center = center;
            extents = size * 0.5f;
        }

        public Vector3 min => center - extents;
        public Vector3 max => center + extents;

        public bool Intersects(Bounds other)
        {
            Vector3 a = min, b = max, c = other.min, d = other.max;
            return a.x <= d.x && b.x >= c.x && a.y <= d.y && b.y >= c.y && a.z <= d.z && b.z >= c.z;
        }
    }

    public struct RaycastHit
    {
        public Vector3 point;
        public Vector3 normal;
        public float distance;
        public Collider collider;
    }

    public abstract class Collider : Component
    {
        [SerializeField] private bool _enabled = true;
        public bool isTrigger;

        public bool enabled
        {
            get => _enabled;
            set => _enabled = value;
        }

        public Bounds bounds => new(transform.TransformPoint(Center), Vector3.Scale(LocalSize, Abs(transform.lossyScale)));

        internal abstract Vector3 Center { get; }
        internal abstract Vector3 LocalSize { get; }

        private static Vector3 Abs(Vector3 v) => new(MathF.Abs(v.x), MathF.Abs(v.y), MathF.Abs(v.z));
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;

        internal override Vector3 Center => center;
        internal override Vector3 LocalSize => size;
    }

    public class SphereCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;

        internal override Vector3 Center => center;
        internal override Vector3 LocalSize => Vector3.one * (radius * 2f);
    }

    public class CapsuleCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;
        public float height = 2f;

        internal override Vector3 Center => center;
        /// <summary>
        /// The capsule always lies along local Y here, while Unity's CapsuleCollider can lie along
        /// X, Y or Z by its direction.
        /// </summary>
        internal override Vector3 LocalSize => new(radius * 2f, Mathf.Max(height, radius * 2f), radius * 2f);
    }

    public static class Physics
    {
        private static readonly HashSet<(Collider, Collider)> Touching = new();

        public static SimulationMode simulationMode { get; set; }

        public static void Simulate(float step) => Step(step);

        /// <summary>
        /// This does nothing here because queries read the transforms directly each time, while
        /// Unity pushes transform changes into its physics scene.
        /// </summary>
        public static void SyncTransforms()
        {
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            Vector3 dir = direction.normalized;
            var hit = Query(layerMask, QueryTriggerInteraction.UseGlobal)
                .Select(c => (collider: c, hit: Cast(origin, dir, c.bounds, out Vector3 normal), normal))
                .Where(h => h.hit > 0f && h.hit <= maxDistance)
                .OrderBy(h => h.hit)
                .FirstOrDefault();
            hitInfo = new RaycastHit { collider = hit.collider, distance = hit.hit, normal = hit.normal, point = origin + dir * hit.hit };
            return hit.collider != null;
        }

        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo,
            float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
        {
            Vector3 dir = direction.normalized;
            hitInfo = default;
            float nearest = float.PositiveInfinity;
            foreach (Collider c in Query(layerMask, queryTriggerInteraction))
            {
                Bounds grown = c.bounds;
                // Growing the bounds by the radius on every axis treats the swept sphere as a box,
                // so it hits near box corners where Unity's sphere would pass by.
                grown.extents += Vector3.one * radius;
                float t = Cast(origin, dir, grown, out Vector3 normal);
                if (t > 0f && t <= maxDistance && t < nearest)
                {
                    nearest = t;
                    hitInfo = new RaycastHit { collider = c, distance = t, normal = normal, point = origin + dir * t - normal * radius };
                }
            }

            return hitInfo.collider != null;
        }

        public static int OverlapSphereNonAlloc(Vector3 position, float radius, Collider[] results, int layerMask,
            QueryTriggerInteraction queryTriggerInteraction) =>
            Fill(results, Query(layerMask, queryTriggerInteraction).Where(c => DistanceToBounds(position, c.bounds) <= radius));

        public static int OverlapBoxNonAlloc(Vector3 center, Vector3 halfExtents, Collider[] results, Quaternion orientation,
            int mask, QueryTriggerInteraction queryTriggerInteraction)
        {
            // The orientation is ignored and the box is tested axis-aligned, while Unity's
            // OverlapBox rotates the box by it.
            var box = new Bounds { center = center, extents = halfExtents };
            return Fill(results, Query(mask, queryTriggerInteraction).Where(c => c.bounds.Intersects(box)));
        }

        public static bool ComputePenetration(Collider colliderA, Vector3 positionA, Quaternion rotationA,
            Collider colliderB, Vector3 positionB, Quaternion rotationB, out Vector3 direction, out float distance)
        {
            // rotationA and rotationB are not used here, while Unity uses them to place the
            // collider shapes.
            Bounds a = colliderA.bounds, b = colliderB.bounds;
            a.center += positionA - colliderA.transform.position;
            b.center += positionB - colliderB.transform.position;
            direction = Vector3.zero;
            distance = float.PositiveInfinity;
            for (int axis = 0; axis < 3; axis++)
            {
                float overlap = Mathf.Min(a.max[axis], b.max[axis]) - Mathf.Max(a.min[axis], b.min[axis]);
                if (overlap <= 0f)
                {
                    distance = 0f;
                    direction = Vector3.zero;
                    return false;
                }

                if (overlap < distance)
                {
                    distance = overlap;
                    direction = Vector3.zero;
                    direction[axis] = a.center[axis] >= b.center[axis] ? 1f : -1f;
                }
            }

            return true;
        }

        /// <summary>One physics step: trigger enter and exit messages for bounds that started or stopped overlapping.</summary>
        internal static void Step(float step)
        {
            List<Collider> colliders = Query(~0, QueryTriggerInteraction.Collide).ToList();
            var now = new HashSet<(Collider, Collider)>();
            for (int i = 0; i < colliders.Count; i++)
                for (int j = i + 1; j < colliders.Count; j++)
                    if ((colliders[i].isTrigger || colliders[j].isTrigger) && colliders[i].bounds.Intersects(colliders[j].bounds))
                        now.Add((colliders[i], colliders[j]));

            foreach (var (a, b) in now.Where(p => !Touching.Contains(p)).ToList())
                Notify("OnTriggerEnter", a, b);
            foreach (var (a, b) in Touching.Where(p => !now.Contains(p) && p.Item1 && p.Item2).ToList())
                Notify("OnTriggerExit", a, b);
            Touching.Clear();
            Touching.UnionWith(now);
        }

        internal static void Reset()
        {
            simulationMode = SimulationMode.FixedUpdate;
            Touching.Clear();
        }

        private static void Notify(string message, Collider a, Collider b)
        {
            foreach (Component c in a.gameObject.components.ToList())
                EngineLoop.Send(c, message, b);
            foreach (Component c in b.gameObject.components.ToList())
                EngineLoop.Send(c, message, a);
        }

        private static IEnumerable<Collider> Query(int layerMask, QueryTriggerInteraction triggers) =>
            EngineLoop.ActiveComponents<Collider>().Where(c => c.enabled && !c.destroyed
                && (layerMask & (1 << c.gameObject.layer)) != 0
                && !(c.isTrigger && triggers == QueryTriggerInteraction.Ignore));

        private static int Fill(Collider[] results, IEnumerable<Collider> found)
        {
            int count = 0;
            foreach (Collider c in found.Take(results.Length))
                results[count++] = c;
            return count;
        }

        private static float DistanceToBounds(Vector3 point, Bounds bounds)
        {
            Vector3 min = bounds.min, max = bounds.max;
            var closest = new Vector3(Mathf.Clamp(point.x, min.x, max.x), Mathf.Clamp(point.y, min.y, max.y), Mathf.Clamp(point.z, min.z, max.z));
            return Vector3.Distance(point, closest);
        }

        /// <summary>Distance along the ray to where it enters the bounds, or -1 when it misses or starts inside.</summary>
        private static float Cast(Vector3 origin, Vector3 dir, Bounds bounds, out Vector3 normal)
        {
            normal = Vector3.zero;
            float enter = float.NegativeInfinity, exit = float.PositiveInfinity;
            Vector3 min = bounds.min, max = bounds.max;
            for (int axis = 0; axis < 3; axis++)
            {
                if (MathF.Abs(dir[axis]) < 1e-8f)
                {
                    if (origin[axis] < min[axis] || origin[axis] > max[axis])
                        return -1f;
                    continue;
                }

                float t1 = (min[axis] - origin[axis]) / dir[axis], t2 = (max[axis] - origin[axis]) / dir[axis];
                if (t1 > t2)
                    (t1, t2) = (t2, t1);
                if (t1 > enter)
                {
                    enter = t1;
                    normal = Vector3.zero;
                    normal[axis] = dir[axis] > 0 ? -1f : 1f;
                }

                exit = MathF.Min(exit, t2);
            }

            return enter <= exit && enter > 0f ? enter : -1f;
        }
    }
}

namespace UnityEngine.AI
{
    public class NavMeshPath
    {
        public Vector3[] corners = Array.Empty<Vector3>();
    }

    public static class NavMesh
    {
        public const int AllAreas = -1;

        /// <summary>Plain navigation: the path is the straight line from start to end.</summary>
        public static bool CalculatePath(Vector3 sourcePosition, Vector3 targetPosition, int areaMask, NavMeshPath path)
        {
            // The area mask is ignored and the result is always true, while Unity returns false
            // when no path exists.
            path.corners = new[] { sourcePosition, targetPosition };
            return true;
        }
    }
}
