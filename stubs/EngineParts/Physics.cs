// Stand-in for the game engine's physics (Physics queries, colliders, Rigidbody, CharacterController, RaycastHit, Collision): plain boxes, spheres and upright capsules, ground plane at y = 0.
using System;
using System.Collections.Generic;

namespace UnityEngine {
/// <summary>
/// There is no Sides flag, which Unity's CollisionFlags has as 1, and Move below never reports
/// Above, so only None and Below come back.
/// </summary>
[Flags] public enum CollisionFlags { None = 0, Above = 2, Below = 4 }

public struct RaycastHit {
    public Vector3 point, normal;
    public float distance;
    public Collider collider;
    /// <summary>
    /// This is always the collider's transform, while in Unity it is the transform of the attached
    /// Rigidbody when there is one.
    /// </summary>
    public Transform transform => collider != null ? collider.transform : null;
}

public class Collision {
    internal Collision(Collider c) { collider = c; }
    public Collider collider { get; }
    public GameObject gameObject => collider.gameObject;
}

// World-space shape: an axis-aligned box (Min..Max) or an upright capsule (segment Min..Max on one vertical line, radius R; a sphere has Min == Max).
internal struct Shape {
    public bool Box; public Vector3 Min, Max; public float R;
    public static Shape Capsule(Vector3 c, float r, float half) => new Shape { Min = c - Vector3.up * half, Max = c + Vector3.up * half, R = r };
    public Bounds Bounds => new Bounds((Min + Max) * 0.5f, Max - Min + Vector3.one * (2 * R));
    public Shape Inflate(float r) => Box ? new Shape { Box = true, Min = Min - Vector3.one * r, Max = Max + Vector3.one * r } : new Shape { Min = Min, Max = Max, R = R + r };
    static float Gap(float a0, float a1, float b0, float b1) => Math.Max(0, Math.Max(b0 - a1, a0 - b1));
    public bool Overlaps(Shape o) {
        if (Box && o.Box) return Gap(Min.x, Max.x, o.Min.x, o.Max.x) <= 0 && Gap(Min.y, Max.y, o.Min.y, o.Max.y) <= 0 && Gap(Min.z, Max.z, o.Min.z, o.Max.z) <= 0;
        if (Box) return o.Overlaps(this);
        float dx = o.Box ? Gap(Min.x, Min.x, o.Min.x, o.Max.x) : Min.x - o.Min.x;
        float dz = o.Box ? Gap(Min.z, Min.z, o.Min.z, o.Max.z) : Min.z - o.Min.z;
        float dy = Gap(Min.y, Max.y, o.Min.y, o.Max.y), r = R + (o.Box ? 0 : o.R);
        return dx * dx + dy * dy + dz * dz <= r * r;
    }
    static float C(Vector3 v, int i) => i == 0 ? v.x : i == 1 ? v.y : v.z;
    // First entry of the ray (unit direction d) into the shape; a ray starting inside hits nothing, as in the engine.
    public bool Ray(Vector3 o, Vector3 d, out float t, out Vector3 n) {
        t = float.PositiveInfinity; n = Vector3.zero;
        if (Box) {
            float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity; int axis = 0;
            for (int i = 0; i < 3; i++) {
                float oi = C(o, i), di = C(d, i), lo = C(Min, i), hi = C(Max, i);
                if (Math.Abs(di) < 1e-9f) { if (oi < lo || oi > hi) return false; continue; }
                float t1 = (lo - oi) / di, t2 = (hi - oi) / di;
                if (t1 > t2) (t1, t2) = (t2, t1);
                if (t1 > tmin) { tmin = t1; axis = i; }
                if (t2 < tmax) tmax = t2;
            }
            if (tmin > tmax || tmin < 0) return false;
            float s = C(d, axis) > 0 ? -1 : 1;
            t = tmin; n = axis == 0 ? new Vector3(s, 0, 0) : axis == 1 ? new Vector3(0, s, 0) : new Vector3(0, 0, s);
            return true;
        }
        if (Overlaps(Capsule(o, 0, 0))) return false;
        float px = o.x - Min.x, pz = o.z - Min.z, a = d.x * d.x + d.z * d.z;
        if (a > 1e-12f) {
            float b = px * d.x + pz * d.z, c = px * px + pz * pz - R * R, disc = b * b - a * c;
            if (disc >= 0) {
                float tc = (-b - (float)Math.Sqrt(disc)) / a, y = o.y + tc * d.y;
                if (tc >= 0 && y >= Min.y && y <= Max.y) { t = tc; n = new Vector3(px + tc * d.x, 0, pz + tc * d.z).normalized; }
            }
        }
        foreach (var c0 in new[] { Min, Max }) {
            var m = o - c0; float b = Vector3.Dot(m, d), disc = b * b - (Vector3.Dot(m, m) - R * R);
            if (disc < 0) continue;
            float ts = -b - (float)Math.Sqrt(disc);
            if (ts >= 0 && ts < t) { t = ts; n = (o + d * ts - c0).normalized; }
        }
        return !float.IsPositiveInfinity(t);
    }
}

public abstract class Collider : Component {
    [field: SerializeField] public bool enabled { get; set; } = true;
    internal abstract Shape? GetShape();
    public Bounds bounds => GetShape()?.Bounds ?? new Bounds(transform.position, Vector3.zero);
    internal bool Live => enabled && gameObject.activeInHierarchy;
    // A local box (center, size) turned and scaled into the world-space box around it.
    internal Shape WorldBox(Vector3 center, Vector3 size) {
        Transform t = transform; Vector3 s = t.lossyScale, lo = Vector3.one * float.MaxValue, hi = -lo;
        for (int i = 0; i < 8; i++) {
            var corner = center + Vector3.Scale(size * 0.5f, new Vector3((i & 1) == 0 ? -1 : 1, (i & 2) == 0 ? -1 : 1, (i & 4) == 0 ? -1 : 1));
            var p = t.position + t.rotation * Vector3.Scale(corner, s);
            lo = Vector3.Min(lo, p); hi = Vector3.Max(hi, p);
        }
        return new Shape { Box = true, Min = lo, Max = hi };
    }
    internal float MaxScale { get { var s = transform.lossyScale; return Math.Max(Math.Abs(s.x), Math.Max(Math.Abs(s.y), Math.Abs(s.z))); } }
    internal Vector3 WorldPoint(Vector3 local) => transform.position + transform.rotation * Vector3.Scale(local, transform.lossyScale);
}

public class BoxCollider : Collider {
    [field: SerializeField] public Vector3 center { get; set; }
    [field: SerializeField] public Vector3 size { get; set; } = Vector3.one;
    /// <summary>
    /// A rotated box becomes the axis-aligned box around it, so it is hit in corners that Unity's
    /// turned box leaves empty.
    /// </summary>
    internal override Shape? GetShape() => WorldBox(center, size);
}

public class SphereCollider : Collider {
    [field: SerializeField] public Vector3 center { get; set; }
    [field: SerializeField] public float radius { get; set; } = 0.5f;
    internal override Shape? GetShape() => Shape.Capsule(WorldPoint(center), radius * MaxScale, 0);
}

public class MeshCollider : Collider {
    [field: SerializeField] public Mesh sharedMesh { get; set; }
    /// <summary>
    /// Only the mesh's bounding box collides, not its triangles as in Unity.
    /// </summary>
    internal override Shape? GetShape() => sharedMesh == null ? null : WorldBox(sharedMesh.bounds.center, sharedMesh.bounds.size);
}

// An upright capsule; Move slides it along the colliders it runs into (not those it was already inside) and the ground at y = 0 stops it.
public class CharacterController : Collider {
    [field: SerializeField] public float height { get; set; } = 2;
    [field: SerializeField] public float radius { get; set; } = 0.5f;
    [field: SerializeField] public Vector3 center { get; set; }
    public bool isGrounded { get; private set; }
    public Vector3 velocity { get; private set; }
    internal override Shape? GetShape() {
        var s = transform.lossyScale; float r = radius * Math.Max(Math.Abs(s.x), Math.Abs(s.z));
        return Shape.Capsule(WorldPoint(center), r, Math.Max(0, height * Math.Abs(s.y) * 0.5f - r));
    }
    public CollisionFlags Move(Vector3 motion) {
        var start = transform.position;
        var own = new List<Collider>(GetComponentsInChildren<Collider>()); var world = Physics.Live(Physics.AllLayers);
        var inside = new HashSet<Collider>(Array.FindAll(world, c => !own.Contains(c) && Rigidbody.Hits(own, c)));
        // each horizontal axis on its own, backed off to just before a touch, so that it slides along a wall
        foreach (var step in new[] { new Vector3(motion.x, 0, 0), new Vector3(0, 0, motion.z) })
            Rigidbody.Advance(transform, step, own, world, inside);
        // The vertical part passes through colliders, so only the ground at y = 0 stops a fall and
        // nothing sets Above, while Unity's controller collides on every axis.
        transform.position += Vector3.up * motion.y;
        var sh = GetShape().Value; float bottom = sh.Min.y - sh.R;
        var flags = CollisionFlags.None;
        if (bottom < 1e-4f && motion.y <= 0) { transform.position += Vector3.up * -Math.Min(bottom, 0); flags = CollisionFlags.Below; }
        isGrounded = flags != 0;
        velocity = Time.deltaTime > 0 ? (transform.position - start) / Time.deltaTime : Vector3.zero;
        return flags;
    }
}

public class Rigidbody : Component {
    [field: SerializeField] public bool useGravity { get; set; } = true;
    [field: SerializeField] public bool isKinematic { get; set; }
    public Vector3 velocity { get; set; }
    HashSet<Collider> touching = new HashSet<Collider>();

    // Moves by velocity and gravity in small sub-steps; a collider it runs into (and was not already inside) stops it and,
    // on first touch, both sides get OnCollisionEnter. The ground at y = 0 stops it too.
    internal void Step(float dt, Collider[] world) {
        if (isKinematic || !gameObject.activeInHierarchy) return;
        if (useGravity) velocity += Physics.gravity * dt;
        var own = new List<Collider>(GetComponentsInChildren<Collider>());
        var inside = new HashSet<Collider>(); var now = new HashSet<Collider>();
        foreach (var c in world) if (!own.Contains(c) && Hits(own, c)) inside.Add(c);
        var motion = velocity * dt;
        int n = Math.Clamp((int)Math.Ceiling(motion.magnitude / 0.1f), 1, 50);
        for (int i = 0; i < n && motion != Vector3.zero; i++) {
            var from = transform.position; transform.position = from + motion / n;
            foreach (var c in world) if (!own.Contains(c) && !inside.Contains(c) && Hits(own, c)) now.Add(c);
            if (now.Count == 0) continue;
            // A hit stops all motion and zeroes the velocity, with none of the bounce, slide or
            // friction that Unity's contact solving gives.
            transform.position = from; Advance(transform, motion / n, own, world, inside); velocity = Vector3.zero; break;
        }
        float bottom = transform.position.y;
        foreach (var c in own) if (c.Live && c.GetShape() is Shape s) bottom = Math.Min(bottom, s.Min.y - s.R);
        if (bottom < 0) { transform.position += Vector3.up * -bottom; velocity = Vector3.zero; }
        now.UnionWith(inside);
        var mine = own.Count > 0 ? own[0] : null;
        foreach (var c in now) {
            if (touching.Contains(c)) continue;
            Host.SendMessageToObject(gameObject, "OnCollisionEnter", new Collision(c));
            if (mine != null) Host.SendMessageToObject(c.gameObject, "OnCollisionEnter", new Collision(mine));
        }
        // Contacts that end send nothing, while Unity also sends OnCollisionExit, and
        // OnCollisionStay while they touch.
        touching = now;
    }
    // Moves by the step, backed off to just before a touch with a collider it was not already inside.
    internal static void Advance(Transform t, Vector3 step, List<Collider> own, Collider[] world, HashSet<Collider> inside) {
        var from = t.position; t.position = from + step;
        if (!Blocked(own, world, inside)) return;
        float lo = 0, hi = 1;
        for (int k = 0; k < 12; k++) { float mid = (lo + hi) / 2; t.position = from + step * mid; if (Blocked(own, world, inside)) hi = mid; else lo = mid; }
        t.position = from + step * lo;
    }
    static bool Blocked(List<Collider> own, Collider[] world, HashSet<Collider> inside) {
        foreach (var c in world) if (!own.Contains(c) && !inside.Contains(c) && Hits(own, c)) return true;
        return false;
    }
    internal static bool Hits(List<Collider> own, Collider other) {
        if (!(other.GetShape() is Shape o)) return false;
        foreach (var c in own) if (c.Live && c.GetShape() is Shape s && s.Overlaps(o)) return true;
        return false;
    }
}

public static class Physics {
    public const int AllLayers = -1, DefaultRaycastLayers = ~(1 << 2);
    public static Vector3 gravity = new Vector3(0, -9.81f, 0);

    internal static Collider[] Live(int mask) =>
        Array.FindAll(Object.FindObjectsOfType<Collider>(), c => c.Live && (mask & (1 << c.gameObject.layer)) != 0);

    internal static void Step(float deltaTime) {
        var world = Live(AllLayers);
        foreach (var rb in Object.FindObjectsOfType<Rigidbody>()) rb.Step(deltaTime, world);
        Animator.StepAll();
    }

    // All hits of a ray (radius 0) or sphere sweep along it, nearest first.
    static List<RaycastHit> Cast(Vector3 origin, Vector3 direction, float radius, float maxDistance, int layerMask) {
        var hits = new List<RaycastHit>(); var d = direction.normalized;
        if (d == Vector3.zero) return hits;
        foreach (var c in Live(layerMask)) {
            if (!(c.GetShape() is Shape s) || !s.Inflate(radius).Ray(origin, d, out float t, out Vector3 n) || t > maxDistance) continue;
            // The box is inflated as a box with square corners, where Unity's sphere sweep meets a
            // box with rounded edges, so near corners the hit point and normal differ.
            hits.Add(new RaycastHit { point = origin + d * t - n * radius, normal = n, distance = t, collider = c });
        }
        hits.Sort((a, b) => a.distance.CompareTo(b.distance));
        return hits;
    }
    static bool First(List<RaycastHit> hits, out RaycastHit hit) { hit = hits.Count > 0 ? hits[0] : default; return hits.Count > 0; }

    public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers) =>
        Cast(origin, direction, 0, maxDistance, layerMask).Count > 0;
    public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers) =>
        First(Cast(origin, direction, 0, maxDistance, layerMask), out hitInfo);
    public static bool Raycast(Ray ray, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers) =>
        Raycast(ray.origin, ray.direction, maxDistance, layerMask);
    public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers) =>
        Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, layerMask);
    /// <summary>
    /// Results come nearest first here, while Unity gives no order for RaycastNonAlloc.
    /// </summary>
    public static int RaycastNonAlloc(Vector3 origin, Vector3 direction, RaycastHit[] results, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers) {
        var hits = Cast(origin, direction, 0, maxDistance, layerMask); int n = Math.Min(hits.Count, results.Length);
        hits.CopyTo(0, results, 0, n);
        return n;
    }
    public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers) =>
        First(Cast(origin, direction, radius, maxDistance, layerMask), out hitInfo);
    public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers) {
        var ball = Shape.Capsule(position, radius, 0);
        return Array.FindAll(Live(layerMask), c => c.GetShape() is Shape s && s.Overlaps(ball));
    }
}
}
