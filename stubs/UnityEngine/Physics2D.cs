// Stand-in for Unity's 2D physics: bodies fall and rest on colliders beneath them with Coulomb friction, triggers and ray/circle casts; no rotation or joint solving.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public struct RaycastHit2D
    {
        public Collider2D collider;
        public Vector2 point;
        public Vector2 normal;
        public float distance;

        public Transform transform
        {
            get { return collider != null ? collider.transform : null; }
        }

        public static implicit operator bool(RaycastHit2D hit)
        {
            return hit.collider != null;
        }
    }

    public static class Physics2D
    {
        public const int DefaultRaycastLayers = -5;
        public static Vector2 gravity = new Vector2(0, -9.81f);
        static int[] ignored = new int[32];
        static List<Collider2D[]> contacts = new List<Collider2D[]>();

        static Physics2D()
        {
            Engine.fixedUpdateListeners += Step;
            Engine.resetListeners += Reset;
        }

        /// <summary>
        /// The empty body still makes the first call run the static constructor, which hooks Step
        /// and Reset into the engine.
        /// </summary>
        internal static void Init()
        {
        }

        public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore)
        {
            if (layer1 < 0 || layer2 < 0) return;
            ignored[layer1] = ignore ? ignored[layer1] | 1 << layer2 : ignored[layer1] & ~(1 << layer2);
            ignored[layer2] = ignore ? ignored[layer2] | 1 << layer1 : ignored[layer2] & ~(1 << layer1);
        }

        public static bool GetIgnoreLayerCollision(int layer1, int layer2)
        {
            return (ignored[layer1] & 1 << layer2) != 0;
        }

        // Forgets the layer rules, gravity and contacts, for a fresh start after Engine.Reset.
        public static void Reset()
        {
            gravity = new Vector2(0, -9.81f);
            ignored = new int[32];
            contacts.Clear();
        }

        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            RaycastHit2D[] hits = RaycastAll(origin, direction, distance, layerMask);
            return hits.Length > 0 ? hits[0] : new RaycastHit2D();
        }

        // Hits sorted by distance; a ray starting inside a collider hits it at its origin.
        public static RaycastHit2D[] RaycastAll(Vector2 origin, Vector2 direction, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            List<RaycastHit2D> hits = new List<RaycastHit2D>();
            direction.Normalize();
            foreach (Collider2D c in Collider2D.Live())
            {
                if ((layerMask & 1 << c.gameObject.layer) == 0) continue;
                // Polygons farther than 100000 units are missed even with an infinite distance,
                // unlike Unity; circles are not capped.
                RaycastHit2D hit = c.Shape().Ray(origin, direction, Mathf.Min(distance, 100000f));
                if (hit.distance <= distance)
                {
                    hit.collider = c;
                    hits.Add(hit);
                }
            }
            hits.Sort((a, b) => a.distance.CompareTo(b.distance));
            return hits.ToArray();
        }

        // The circle moves along the direction in small steps; the first collider it overlaps is hit.
        public static RaycastHit2D CircleCast(Vector2 origin, float radius, Vector2 direction, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            direction.Normalize();
            // Unlike Unity's exact sweep, the hit distance is a multiple of the step, the point is
            // the collider's point closest to the circle's centre, and the sweep stops at 1000;
            // for example, radius 0.2 gives steps of 0.05.
            float step = Mathf.Max(radius * 0.25f, 0.01f), end = Mathf.Min(distance, 1000f);
            List<Collider2D> live = Collider2D.Live();
            for (float t = 0; ; t = Mathf.Min(t + step, end))
            {
                Shape2D circle = Shape2D.Circle(origin + direction * t, radius);
                foreach (Collider2D c in live)
                {
                    Shape2D s = c.Shape();
                    if ((layerMask & 1 << c.gameObject.layer) == 0 || !s.Overlaps(circle)) continue;
                    RaycastHit2D hit = new RaycastHit2D();
                    hit.collider = c;
                    hit.point = s.Closest(circle.center);
                    hit.normal = (circle.center - hit.point).normalized;
                    hit.distance = t;
                    return hit;
                }
                if (t >= end) return new RaycastHit2D();
            }
        }

        static bool Collide(Collider2D a, Collider2D b)
        {
            return !GetIgnoreLayerCollision(a.gameObject.layer, b.gameObject.layer);
        }

        static void Step(float dt)
        {
            List<Collider2D> live = Collider2D.Live();
            List<Shape2D> floors = new List<Shape2D>();
            List<Collider2D> floorColliders = new List<Collider2D>();
            foreach (Collider2D c in live)
            {
                // Only triggerless colliders without a body act as floors, so unlike Unity, bodies
                // never collide with each other or get pushed sideways.
                if (c.isTrigger || c.attachedRigidbody != null) continue;
                floorColliders.Add(c);
                floors.Add(c.Shape());
            }
            Rigidbody2D.all.RemoveAll(b => b == null);
            foreach (Rigidbody2D body in Rigidbody2D.all.ToArray())
            {
                if (body.simulated && body.gameObject.activeInHierarchy) Move(body, dt, live, floorColliders, floors);
            }
            // Trigger contacts: a pair counts when one side is a trigger and at least one side has a body.
            Rigidbody2D[] bodies = new Rigidbody2D[live.Count];
            Shape2D[] shapes = new Shape2D[live.Count];
            for (int i = 0; i < live.Count; i++)
            {
                bodies[i] = live[i].attachedRigidbody;
                shapes[i] = live[i].Shape();
            }
            List<Collider2D[]> now = new List<Collider2D[]>(), entered = new List<Collider2D[]>();
            for (int i = 0; i < live.Count; i++)
            {
                if (bodies[i] == null) continue;
                for (int j = 0; j < live.Count; j++)
                {
                    Collider2D a = live[i], b = live[j];
                    if (bodies[j] == bodies[i] || (bodies[j] != null && j < i) || (!a.isTrigger && !b.isTrigger)) continue;
                    if (!Collide(a, b) || !shapes[i].Overlaps(shapes[j])) continue;
                    Collider2D[] pair = new Collider2D[] { a, b };
                    now.Add(pair);
                    if (!contacts.Exists(p => (p[0] == a && p[1] == b) || (p[0] == b && p[1] == a))) entered.Add(pair);
                }
            }
            contacts = now;
            foreach (Collider2D[] pair in entered)
            {
                // Only OnTriggerEnter2D is sent, once per new pair; unlike Unity, there are no
                // Stay, Exit or OnCollision messages.
                Send(pair[0], pair[1]);
                Send(pair[1], pair[0]);
            }
        }

        static void Send(Collider2D to, Collider2D other)
        {
            if (to == null || other == null || !to.gameObject.activeInHierarchy) return;
            to.gameObject.SendMessage("OnTriggerEnter2D", other);
            Rigidbody2D body = to.attachedRigidbody;
            if (body != null && body.gameObject != to.gameObject) body.gameObject.SendMessage("OnTriggerEnter2D", other);
        }

        static void Move(Rigidbody2D body, float dt, List<Collider2D> live, List<Collider2D> floorColliders, List<Shape2D> floors)
        {
            if (body.moving)
            {
                body.moving = false;
                body.position = body.moveTarget;
                return;
            }
            // Unlike Unity, a kinematic body ignores its velocity and moves only through
            // moveTarget.
            if (body.isKinematic) return;
            Vector2 v = body.velocity + gravity * body.gravityScale * dt;
            if ((body.constraints & RigidbodyConstraints2D.FreezePositionX) != 0) v.x = 0;
            if ((body.constraints & RigidbodyConstraints2D.FreezePositionY) != 0) v.y = 0;
            body.position = body.position + v * dt;
            // Rests on the highest static surface that one of its colliders sank into this step.
            float lift = 0;
            foreach (Collider2D own in live)
            {
                if (own.isTrigger || own.attachedRigidbody != body) continue;
                Shape2D s = own.Shape();
                // For example, a collider 1 tall falling at 5 units/s with dt 0.02 gets a reach of
                // 0.5 + 0.1 + 0.01 = 0.61, and deeper overlaps are not lifted.
                float reach = (s.max.y - s.min.y) / 2 + Mathf.Max(0, -v.y * dt) + 0.01f;
                for (int i = 0; i < floors.Count; i++)
                {
                    Shape2D f = floors[i];
                    if (f.min.x > s.max.x || f.max.x < s.min.x || !Collide(own, floorColliders[i])) continue;
                    float top = f.Top(s.center.x);
                    if (s.points != null) top = Mathf.Max(top, Mathf.Max(f.Top(s.min.x + 0.001f), f.Top(s.max.x - 0.001f)));
                    float depth = top - s.min.y;
                    if (depth > 0 && depth <= reach) lift = Mathf.Max(lift, depth);
                }
            }
            if (lift > 0)
            {
                body.position = body.position + new Vector2(0, lift);
                if (v.y < 0) v.y = 0;
                // Coulomb friction with Unity's default 0.4: the body's weight on the surface slows its slide.
                float slow = 0.4f * Mathf.Abs(gravity.y * body.gravityScale) * dt;
                // With gravity -9.81, a scale of 1 and dt 0.02, slow is about 0.078, so vx 1
                // becomes about 0.92 and vx 0.05 stops; unlike Unity, materials and slope normals
                // are ignored.
                v.x = Mathf.Abs(v.x) <= slow ? 0 : v.x - Math.Sign(v.x) * slow;
            }
            body.velocity = v;
        }
    }

    // A collider's outline in world space: a polygon, or a circle when points is null.
    internal class Shape2D
    {
        public Vector2[] points;
        public Vector2 center, min, max;
        public float radius;

        public static Shape2D Circle(Vector2 center, float radius)
        {
            Shape2D s = new Shape2D();
            s.center = center;
            s.radius = radius;
            s.min = new Vector2(center.x - radius, center.y - radius);
            s.max = new Vector2(center.x + radius, center.y + radius);
            return s;
        }

        public static Shape2D Polygon(Vector2[] points)
        {
            Shape2D s = new Shape2D();
            s.points = points;
            s.min = s.max = points.Length > 0 ? points[0] : new Vector2(0, 0);
            foreach (Vector2 p in points)
            {
                s.min = new Vector2(Mathf.Min(s.min.x, p.x), Mathf.Min(s.min.y, p.y));
                s.max = new Vector2(Mathf.Max(s.max.x, p.x), Mathf.Max(s.max.y, p.y));
            }
            s.center = (s.min + s.max) / 2;
            return s;
        }

        public bool Contains(Vector2 p)
        {
            if (points == null) return (p - center).sqrMagnitude <= radius * radius;
            bool inside = false;
            for (int i = 0, j = points.Length - 1; i < points.Length; j = i++)
            {
                Vector2 a = points[i], b = points[j];
                if ((a.y > p.y) != (b.y > p.y) && p.x < (b.x - a.x) * (p.y - a.y) / (b.y - a.y) + a.x) inside = !inside;
            }
            return inside;
        }

        public Vector2 Closest(Vector2 p)
        {
            if (points == null) return center + (p - center).normalized * radius;
            if (Contains(p)) return p;
            Vector2 best = p;
            float bestD = float.MaxValue;
            for (int i = 0, j = points.Length - 1; i < points.Length; j = i++)
            {
                Vector2 a = points[j], ab = points[i] - a;
                float len = Vector2.Dot(ab, ab);
                Vector2 q = len > 0 ? a + ab * (Mathf.Clamp(Vector2.Dot(p - a, ab), 0, len) / len) : a;
                if ((q - p).sqrMagnitude < bestD)
                {
                    bestD = (q - p).sqrMagnitude;
                    best = q;
                }
            }
            return best;
        }

        public bool Overlaps(Shape2D o)
        {
            if (min.x > o.max.x || o.min.x > max.x || min.y > o.max.y || o.min.y > max.y) return false;
            if (points == null && o.points == null) return (center - o.center).sqrMagnitude <= (radius + o.radius) * (radius + o.radius);
            if (points == null) return o.Overlaps(this);
            if (o.points == null)
            {
                Vector2 d = Closest(o.center) - o.center;
                return Vector2.Dot(d, d) <= o.radius * o.radius;
            }
            if (points.Length == 0 || o.points.Length == 0) return false;
            if (Contains(o.points[0]) || o.Contains(points[0])) return true;
            for (int i = 0, j = points.Length - 1; i < points.Length; j = i++)
            {
                for (int k = 0, l = o.points.Length - 1; k < o.points.Length; l = k++)
                {
                    if (Cross(points[j], points[i] - points[j], o.points[l], o.points[k] - o.points[l]) <= 1) return true;
                }
            }
            return false;
        }

        // Where along segment a..a+d (0..1) it crosses segment b..b+e; 2 when it misses.
        static float Cross(Vector2 a, Vector2 d, Vector2 b, Vector2 e)
        {
            float den = d.x * e.y - d.y * e.x;
            if (den == 0) return 2;
            Vector2 ab = b - a;
            float t = (ab.x * e.y - ab.y * e.x) / den;
            float u = (ab.x * d.y - ab.y * d.x) / den;
            return t >= 0 && t <= 1 && u >= 0 && u <= 1 ? t : 2;
        }

        // The hit's distance is infinite when the ray misses.
        public RaycastHit2D Ray(Vector2 origin, Vector2 dir, float length)
        {
            RaycastHit2D hit = new RaycastHit2D();
            hit.distance = float.PositiveInfinity;
            if (Contains(origin))
            {
                hit.distance = 0;
                hit.point = origin;
                hit.normal = -dir;
                return hit;
            }
            if (points == null)
            {
                Vector2 oc = origin - center;
                float b = Vector2.Dot(oc, dir), disc = b * b - Vector2.Dot(oc, oc) + radius * radius;
                if (disc < 0 || -b - Mathf.Sqrt(disc) < 0) return hit;
                hit.distance = -b - Mathf.Sqrt(disc);
                hit.point = origin + dir * hit.distance;
                hit.normal = (hit.point - center).normalized;
                return hit;
            }
            for (int i = 0, j = points.Length - 1; i < points.Length; j = i++)
            {
                Vector2 e = points[i] - points[j];
                float t = Cross(origin, dir * length, points[j], e);
                if (t > 1 || t * length >= hit.distance) continue;
                hit.distance = t * length;
                hit.point = origin + dir * hit.distance;
                hit.normal = new Vector2(e.y, -e.x).normalized;
                if (Vector2.Dot(hit.normal, dir) > 0) hit.normal = -hit.normal;
            }
            return hit;
        }

        // The highest point of the outline straight above or below x, or minus infinity.
        public float Top(float x)
        {
            if (x < min.x || x > max.x) return float.NegativeInfinity;
            if (points == null) return center.y + Mathf.Sqrt(Mathf.Max(0, radius * radius - (x - center.x) * (x - center.x)));
            float top = float.NegativeInfinity;
            for (int i = 0, j = points.Length - 1; i < points.Length; j = i++)
            {
                Vector2 a = points[j], b = points[i];
                if ((a.x < x && b.x < x) || (a.x > x && b.x > x)) continue;
                top = Mathf.Max(top, a.x == b.x ? Mathf.Max(a.y, b.y) : a.y + (b.y - a.y) * (x - a.x) / (b.x - a.x));
            }
            return top;
        }
    }
}
