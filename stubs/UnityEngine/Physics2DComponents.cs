// Stand-in for Unity's 2D physics components (engine not available here): Rigidbody2D, Collider2D, CircleCollider2D,
// BoxCollider2D and the contact and query data; Physics2D.Step moves them.
using System;

namespace UnityEngine
{
    public enum ForceMode2D
    {
        Force = 0,
        Impulse = 1
    }

    [Flags]
    public enum RigidbodyConstraints2D
    {
        None = 0,
        FreezePositionX = 1,
        FreezePositionY = 2,
        FreezePosition = 3,
        FreezeRotation = 4,
        FreezeAll = 7
    }

    /// <summary>
    /// Position and rotation follow the transform; velocity, forces and the step state live here.
    /// </summary>
    public sealed class Rigidbody2D : Component
    {
        [SerializeField] internal float bodyMass = 1f;
        [SerializeField] internal bool kinematic;
        [SerializeField] internal bool simulation = true;
        [SerializeField] internal RigidbodyConstraints2D freeze;
        internal Vector2 linear, force, moveTarget, center, startCenter, localCenter, firstMoment;
        internal float spin, torque, angularImpulse, cumulative, moveAngle, angle, startAngle;
        internal float inverseMass, inverseInertia, freeX, freeY, area, secondMoment, sleepTime;
        internal bool active, moving, turning;

        public Rigidbody2D()
        {
            Physics2D.bodies.Add(this);
        }

        public float mass { get { return bodyMass; } set { bodyMass = value; } }
        public bool isKinematic { get { return kinematic; } set { kinematic = value; } }
        public bool simulated { get { return simulation; } set { simulation = value; } }
        public RigidbodyConstraints2D constraints { get { return freeze; } set { freeze = value; } }
        public Vector2 velocity { get { return linear; } set { linear = value; sleepTime = 0f; } }
        public float angularVelocity { get { return spin * Mathf.Rad2Deg; } set { spin = value * Mathf.Deg2Rad; sleepTime = 0f; } }

        public Vector2 position
        {
            get { Vector3 p = transform.position; return new Vector2(p.x, p.y); }
            set { transform.position = new Vector3(value.x, value.y, transform.position.z); }
        }

        /// <summary>Degrees, cumulative over whole turns.</summary>
        public float rotation
        {
            get { FollowTransform(); return cumulative; }
            set { cumulative = value; transform.rotation = Quaternion.Euler(0f, 0f, value); }
        }

        public void AddForce(Vector2 force, ForceMode2D mode = ForceMode2D.Force)
        {
            if (mode == ForceMode2D.Force)
            {
                this.force += force;
            }
            else if (!kinematic)
            {
                linear += force * (1f / bodyMass);
            }
            sleepTime = 0f;
        }

        /// <summary>An impulse is applied at the next step, once the inertia of the colliders is known.</summary>
        public void AddTorque(float torque, ForceMode2D mode = ForceMode2D.Force)
        {
            if (mode == ForceMode2D.Force)
            {
                this.torque += torque;
            }
            else
            {
                angularImpulse += torque;
            }
            sleepTime = 0f;
        }

        public void MovePosition(Vector2 position)
        {
            moveTarget = position;
            moving = true;
        }

        public void MoveRotation(float angle)
        {
            moveAngle = angle;
            turning = true;
        }

        internal void FollowTransform()
        {
            float delta = Mathf.DeltaAngle(cumulative, transform.eulerAngles.z);
            if (Math.Abs(delta) > 0.001f)
            {
                cumulative += delta;
            }
        }
    }

    public class Collider2D : Behaviour
    {
        [SerializeField] internal bool trigger;
        [SerializeField] internal Vector2 shapeOffset;
        internal int id;
        internal int stamp;
        internal Rigidbody2D body;
        /// <summary>World pose and half extents (circles: radius twice); local is relative to the body's centre of mass.</summary>
        internal Vector2 world, local, extent, lower, upper;
        internal float worldAngle, localAngle, reach;

        public Collider2D()
        {
            id = Physics2D.Register(this);
        }

        public bool isTrigger { get { return trigger; } set { trigger = value; } }
        public Vector2 offset { get { return shapeOffset; } set { shapeOffset = value; } }
        public Rigidbody2D attachedRigidbody { get { return Physics2D.FindBody(transform); } }

        public int OverlapCollider(ContactFilter2D contactFilter, Collider2D[] results)
        {
            return Physics2D.Overlap(this, contactFilter, results);
        }
    }

    public sealed class CircleCollider2D : Collider2D
    {
        [SerializeField] internal float circleRadius = 0.5f;

        public float radius { get { return circleRadius; } set { circleRadius = value; } }
    }

    public sealed class BoxCollider2D : Collider2D
    {
        [SerializeField] internal Vector2 boxSize = new Vector2(1f, 1f);

        public Vector2 size { get { return boxSize; } set { boxSize = value; } }
    }

    public struct ContactPoint2D
    {
        public Vector2 point { get; internal set; }
        /// <summary>Points from the other collider towards the receiver.</summary>
        public Vector2 normal { get; internal set; }
    }

    public class Collision2D
    {
        /// <summary>The other side of the contact; gameObject is its body's object when it has one, as in Unity.</summary>
        public Collider2D collider { get; internal set; }
        public Rigidbody2D rigidbody { get { return collider.body; } }
        public GameObject gameObject { get { return rigidbody != null ? rigidbody.gameObject : collider.gameObject; } }
        public ContactPoint2D[] contacts { get; internal set; }
    }

    /// <summary>
    /// Only the layer mask and the trigger switch are modelled here; Unity's filter also has depth,
    /// normal-angle and outside-range options, which this stub lacks.
    /// </summary>
    public struct ContactFilter2D
    {
        public LayerMask layerMask;
        public bool useLayerMask;
        public bool useTriggers;
    }

    /// <summary>
    /// Only the hit collider is carried; Unity's hit also reports point, normal, distance, fraction
    /// and the rigidbody and transform that were hit, which this stub lacks.
    /// </summary>
    public struct RaycastHit2D
    {
        public Collider2D collider { get; internal set; }

        public static implicit operator bool(RaycastHit2D hit)
        {
            return hit.collider != null;
        }
    }
}
