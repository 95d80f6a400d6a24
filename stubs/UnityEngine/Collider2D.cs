// Stand-in for Unity's 2D colliders, Rigidbody2D and joints: they keep their values; Physics2D moves the bodies.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Collider2D : Behaviour
    {
        static List<Collider2D> all = new List<Collider2D>();
        public bool isTrigger;
        public Vector2 offset;
        public float density = 1;
        public PhysicsMaterial2D sharedMaterial;

        public Collider2D()
        {
            all.Add(this);
        }

        public Rigidbody2D attachedRigidbody
        {
            get { return GetComponentInParent<Rigidbody2D>(); }
        }

        // Enabled colliders on active objects of the loaded scenes.
        internal static List<Collider2D> Live()
        {
            all.RemoveAll(c => c == null);
            return all.FindAll(c => c.isActiveAndEnabled);
        }

        internal Vector2 World(Vector2 local)
        {
            Vector3 s = transform.lossyScale;
            return transform.position + transform.rotation * new Vector3((local.x + offset.x) * s.x, (local.y + offset.y) * s.y, 0);
        }

        internal virtual Shape2D Shape()
        {
            return Shape2D.Polygon(new Vector2[0]);
        }
    }

    public sealed class BoxCollider2D : Collider2D
    {
        public Vector2 size = new Vector2(1, 1);

        internal override Shape2D Shape()
        {
            float x = size.x / 2, y = size.y / 2;
            return Shape2D.Polygon(new Vector2[] { World(new Vector2(-x, -y)), World(new Vector2(x, -y)), World(new Vector2(x, y)), World(new Vector2(-x, y)) });
        }
    }

    public sealed class CircleCollider2D : Collider2D
    {
        public float radius = 0.5f;

        internal override Shape2D Shape()
        {
            Vector3 s = transform.lossyScale;
            return Shape2D.Circle(World(Vector2.zero), radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Abs(s.y)));
        }
    }

    public sealed class PolygonCollider2D : Collider2D
    {
        public Vector2[] points = new Vector2[0];

        internal override Shape2D Shape()
        {
            Vector2[] w = new Vector2[points.Length];
            for (int i = 0; i < w.Length; i++) w[i] = World(points[i]);
            return Shape2D.Polygon(w);
        }
    }

    public enum RigidbodyConstraints2D
    {
        None = 0,
        FreezePositionX = 1,
        FreezePositionY = 2,
        FreezePosition = 3,
        FreezeRotation = 4,
        FreezeAll = 7
    }

    public enum ForceMode2D
    {
        Force = 0,
        Impulse = 1
    }

    public sealed class PhysicsMaterial2D : Object
    {
    }

    public sealed class Rigidbody2D : Component
    {
        internal static List<Rigidbody2D> all = new List<Rigidbody2D>();
        public Vector2 velocity;
        public float mass = 1;
        public bool useAutoMass;
        public float gravityScale = 1;
        public float angularDrag = 0.05f;
        public bool isKinematic;
        public bool simulated = true;
        public RigidbodyConstraints2D constraints;
        internal bool moving;
        internal Vector2 moveTarget;

        public Rigidbody2D()
        {
            all.Add(this);
            Physics2D.Init();
        }

        public Vector2 position
        {
            get { return transform.position; }
            set { transform.position = new Vector3(value.x, value.y, transform.position.z); }
        }

        public void AddForce(Vector2 force, ForceMode2D mode = ForceMode2D.Force)
        {
            velocity = velocity + force / mass * (mode == ForceMode2D.Impulse ? 1 : Time.fixedDeltaTime);
        }

        // Done in the next physics step, as in Unity.
        public void MovePosition(Vector2 position)
        {
            moving = true;
            moveTarget = position;
        }

        public void MoveRotation(float angle)
        {
            // This turns the transform at once, where Unity applies the angle in the next physics
            // step, as with MovePosition.
            transform.rotation = Quaternion.Euler(0, 0, angle);
        }
    }

    public class Joint2D : Behaviour
    {
        public Rigidbody2D connectedBody;
        public bool enableCollision;
    }

    public class AnchoredJoint2D : Joint2D
    {
        public Vector2 connectedAnchor;
        public bool autoConfigureConnectedAnchor = true;
    }

    public sealed class HingeJoint2D : AnchoredJoint2D
    {
        public bool useLimits;
        public JointAngleLimits2D limits;
    }

    public struct JointAngleLimits2D
    {
        public float min;
        public float max;
    }
}
