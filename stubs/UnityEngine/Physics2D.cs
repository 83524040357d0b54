// Stand-in for Unity's UnityEngine.Physics2D (engine not available here): a plain rigid-body step for circles and oriented
// boxes (sequential impulses on speculative contacts, then position correction), the contact and trigger messages, and
// the two queries the game uses.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Physics2D
    {
        public static float maxTranslationSpeed = 100f;
        public static Vector2 gravity = new Vector2(0f, -9.81f);

        internal static List<Rigidbody2D> bodies = new List<Rigidbody2D>();
        static List<Collider2D> colliders = new List<Collider2D>();
        static List<Collider2D> world = new List<Collider2D>();
        static Dictionary<long, Contact> contacts = new Dictionary<long, Contact>();
        static HashSet<long> overlaps = new HashSet<long>();
        static Point[] scratch = { new Point(), new Point() };
        static Vector2[] cornersA = new Vector2[4], normalsA = new Vector2[4], cornersB = new Vector2[4], normalsB = new Vector2[4], segment = new Vector2[2];
        static int lastId;
        static int stepCount;

        const int VelocityIterations = 8, PositionIterations = 3;
        const float Margin = 0.01f, Slop = 0.005f, Baumgarte = 0.2f, MaxCorrection = 0.2f, Friction = 0.4f;
        const float Bounce = 0.1f, BounceSpeed = 1f, SleepSpeed = 0.02f, SleepSpin = 0.035f, SleepDelay = 0.5f, AngularDrag = 0.05f;

        sealed class Point
        {
            public Vector2 position, armA, armB;
            public float separation, normalImpulse, tangentImpulse, normalMass, tangentMass, target;
            public int feature;
        }

        /// <summary>A pair of colliders near each other; normal points from a to b.</summary>
        sealed class Contact
        {
            public Collider2D a, b;
            public Vector2 normal;
            public int count;
            public Point[] points = { new Point(), new Point() }, previous = { new Point(), new Point() };
            public bool touching;
        }

        /// <summary>Only the zero direction the game uses: the collider under the point, a solid one before a trigger.</summary>
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction)
        {
            // The direction is not used here; only colliders that contain origin count, and a
            // solid one wins over any trigger. Unity's Raycast follows the direction and returns
            // the nearest hit along it, with point, normal and distance filled in, and those stay
            // default here.
            Collider2D found = null;
            foreach (Collider2D c in world)
            {
                if (!Usable(c) || c.gameObject.layer == 2 || !Contains(c, origin))
                {
                    continue;
                }
                if (!c.trigger)
                {
                    return new RaycastHit2D { collider = c };
                }
                found = found ?? c;
            }
            return new RaycastHit2D { collider = found };
        }

        internal static int Register(Collider2D collider)
        {
            colliders.Add(collider);
            return ++lastId;
        }

        internal static Rigidbody2D FindBody(Transform t)
        {
            for (; t != null; t = t.parent)
            {
                Rigidbody2D body = t.GetComponent<Rigidbody2D>();
                if (body != null)
                {
                    return body;
                }
            }
            return null;
        }

        internal static int Overlap(Collider2D self, ContactFilter2D filter, Collider2D[] results)
        {
            int count = 0;
            if (!Usable(self))
            {
                return 0;
            }
            foreach (Collider2D other in world)
            {
                if (count >= results.Length)
                {
                    break;
                }
                // Only useTriggers and the layer mask of the filter are read here, while Unity's
                // ContactFilter2D can also select by depth and normal angle.
                if (ReferenceEquals(other, self) || (other.trigger && !filter.useTriggers)
                    || (other.body is not null && ReferenceEquals(other.body, self.body))
                    || (filter.useLayerMask && (filter.layerMask.value & (1 << other.gameObject.layer)) == 0))
                {
                    continue;
                }
                Vector2 between = other.world - self.world;
                float reach = Bound(self) + Bound(other);
                if (Dot(between, between) <= reach * reach && Usable(other) && Collide(self, other, 0f, out _, scratch) > 0)
                {
                    results[count++] = other;
                }
            }
            return count;
        }

        internal static void Step(float dt)
        {
            stepCount++;
            bodies.RemoveAll(b => b == null);
            colliders.RemoveAll(c => c == null);
            foreach (Rigidbody2D b in bodies)
            {
                b.active = b.simulation && Alive(b);
                if (b.active)
                {
                    Begin(b);
                }
            }
            world.Clear();
            foreach (Collider2D c in colliders)
            {
                if (c.enabled && Alive(c))
                {
                    Rigidbody2D b = FindBody(c.transform);
                    if (b is null || b.active)
                    {
                        Gather(c, b);
                    }
                }
            }
            foreach (Rigidbody2D b in bodies)
            {
                if (b.active)
                {
                    Accelerate(b, dt);
                }
            }

            var pairs = new List<Contact>();
            var sensors = new List<(Collider2D, Collider2D)>();
            FindPairs(dt, pairs, sensors);
            SolveVelocities(pairs, dt);
            foreach (Rigidbody2D b in bodies)
            {
                if (b.active)
                {
                    Integrate(b, dt);
                }
            }
            for (int i = 0; i < PositionIterations; i++)
            {
                CorrectPositions(pairs);
            }
            foreach (Rigidbody2D b in bodies)
            {
                if (b.active)
                {
                    WriteBack(b);
                }
            }
            Report(pairs, sensors);
        }

        static bool Alive(Component c)
        {
            GameObject go = c.gameObject;
            return go.activeInHierarchy && !go.IsAsset;
        }

        /// <summary>In the physics world of the last step and still there.</summary>
        static bool Usable(Collider2D c)
        {
            return c.stamp == stepCount && c != null && c.enabled && c.gameObject.activeInHierarchy && (c.body is null || (c.body != null && c.body.simulation));
        }

        static void Begin(Rigidbody2D b)
        {
            if (b.moving)
            {
                b.position = b.moveTarget;
                b.moving = false;
            }
            if (b.turning)
            {
                b.rotation = b.moveAngle;
                b.turning = false;
            }
            b.FollowTransform();
            Vector3 p = b.transform.position;
            b.center = new Vector2(p.x, p.y);
            b.angle = b.cumulative * Mathf.Deg2Rad;
            b.area = b.secondMoment = 0f;
            b.firstMoment = default;
        }

        /// <summary>Takes the collider's world pose from its transform and adds its shape to the body's mass.</summary>
        static void Gather(Collider2D c, Rigidbody2D b)
        {
            Transform t = c.transform;
            Vector3 scale = t.lossyScale, p = t.position;
            c.body = b;
            c.stamp = stepCount;
            c.worldAngle = t.eulerAngles.z * Mathf.Deg2Rad;
            c.world = new Vector2(p.x, p.y) + Rotate(new Vector2(c.shapeOffset.x * scale.x, c.shapeOffset.y * scale.y), c.worldAngle);
            bool circle = c is CircleCollider2D;
            if (circle)
            {
                float r = ((CircleCollider2D)c).circleRadius * Math.Max(Math.Abs(scale.x), Math.Abs(scale.y));
                c.extent = new Vector2(r, r);
            }
            else
            {
                Vector2 size = ((BoxCollider2D)c).boxSize;
                c.extent = new Vector2(size.x * Math.Abs(scale.x) * 0.5f, size.y * Math.Abs(scale.y) * 0.5f);
            }
            world.Add(c);
            if (b is null)
            {
                return;
            }
            c.local = Rotate(c.world - b.center, -b.angle);
            c.localAngle = c.worldAngle - b.angle;
            if (!c.trigger)
            {
                Vector2 e = c.extent;
                float area = circle ? Mathf.PI * e.x * e.x : 4f * e.x * e.y;
                b.area += area;
                b.firstMoment += c.local * area;
                b.secondMoment += area * ((circle ? e.x * e.x * 0.5f : (e.x * e.x + e.y * e.y) / 3f) + Dot(c.local, c.local));
            }
        }

        /// <summary>Mass properties from the gathered shapes, then gravity and forces (semi-implicit Euler).</summary>
        static void Accelerate(Rigidbody2D b, float dt)
        {
            bool dynamic = !b.kinematic;
            b.localCenter = b.area > 0f ? b.firstMoment * (1f / b.area) : default;
            float inertia = b.bodyMass * (b.area > 0f ? b.secondMoment / b.area - Dot(b.localCenter, b.localCenter) : 0.1f);
            b.center += Rotate(b.localCenter, b.angle);
            b.startCenter = b.center;
            b.startAngle = b.angle;
            b.freeX = (b.freeze & RigidbodyConstraints2D.FreezePositionX) == 0 ? 1f : 0f;
            b.freeY = (b.freeze & RigidbodyConstraints2D.FreezePositionY) == 0 ? 1f : 0f;
            bool turns = (b.freeze & RigidbodyConstraints2D.FreezeRotation) == 0;
            b.inverseMass = dynamic && b.bodyMass > 0f ? 1f / b.bodyMass : 0f;
            b.inverseInertia = dynamic && turns && inertia > 0f ? 1f / inertia : 0f;
            if (dynamic)
            {
                b.linear += (gravity + b.force * b.inverseMass) * dt;
                b.spin = (b.spin + (b.torque * dt + b.angularImpulse) * b.inverseInertia) / (1f + dt * AngularDrag);
            }
            b.force = default;
            b.torque = b.angularImpulse = 0f;
            b.linear = new Vector2(b.linear.x * b.freeX, b.linear.y * b.freeY);
            if (!turns)
            {
                b.spin = 0f;
            }
            float travel = (float)Math.Sqrt(Dot(b.linear, b.linear)) * dt;
            if (travel > maxTranslationSpeed)
            {
                b.linear = b.linear * (maxTranslationSpeed / travel);
            }
        }

        /// <summary>Sweep and prune on x over bounds grown by the motion of this step; builds contacts with warm-start impulses.</summary>
        static void FindPairs(float dt, List<Contact> pairs, List<(Collider2D, Collider2D)> sensors)
        {
            foreach (Collider2D c in world)
            {
                Rigidbody2D b = c.body;
                Vector2 half = c.extent;
                if (!(c is CircleCollider2D))
                {
                    float cos = Math.Abs(MathF.Cos(c.worldAngle)), sin = Math.Abs(MathF.Sin(c.worldAngle));
                    half = new Vector2(cos * half.x + sin * half.y, sin * half.x + cos * half.y);
                }
                c.reach = Margin;
                if (b is not null)
                {
                    c.local -= b.localCenter;
                    float radius = (float)Math.Sqrt(Dot(c.local, c.local)) + Math.Max(half.x, half.y);
                    c.reach += ((float)Math.Sqrt(Dot(b.linear, b.linear)) + Math.Abs(b.spin) * radius) * dt;
                }
                c.lower = c.world - half - new Vector2(c.reach, c.reach);
                c.upper = c.world + half + new Vector2(c.reach, c.reach);
            }
            world.Sort((p, q) => p.lower.x.CompareTo(q.lower.x));
            var found = new Dictionary<long, Contact>();
            for (int i = 0; i < world.Count; i++)
            {
                Collider2D a = world[i];
                for (int j = i + 1; j < world.Count && world[j].lower.x <= a.upper.x; j++)
                {
                    Collider2D b = world[j];
                    // No layer collision matrix or ignored pair is checked, so every layer meets
                    // every other in this stub, while Unity skips pairs that its layer settings
                    // exclude.
                    if (b.lower.y > a.upper.y || b.upper.y < a.lower.y || (a.body is not null && ReferenceEquals(a.body, b.body)))
                    {
                        continue;
                    }
                    if (a.trigger || b.trigger)
                    {
                        if (a.body is not null || b.body is not null)
                        {
                            sensors.Add((a, b));
                        }
                        continue;
                    }
                    if (!Dynamic(a.body) && !Dynamic(b.body))
                    {
                        continue;
                    }
                    long key = Key(a, b);
                    if (!contacts.TryGetValue(key, out Contact k))
                    {
                        k = new Contact { a = a, b = b };
                    }
                    Point[] previous = k.points;
                    int previousCount = k.count;
                    k.points = k.previous;
                    k.previous = previous;
                    k.count = Collide(k.a, k.b, a.reach + b.reach, out k.normal, k.points);
                    if (k.count == 0)
                    {
                        continue;
                    }
                    for (int n = 0; n < k.count; n++)
                    {
                        Point p = k.points[n];
                        p.normalImpulse = p.tangentImpulse = 0f;
                        for (int m = 0; m < previousCount; m++)
                        {
                            if (previous[m].feature == p.feature && previous[m].separation < Margin && previous[m].target <= 0f)
                            {
                                p.normalImpulse = previous[m].normalImpulse;
                                p.tangentImpulse = previous[m].tangentImpulse;
                            }
                        }
                    }
                    found[key] = k;
                    pairs.Add(k);
                }
            }
            contacts = found;
        }

        static void SolveVelocities(List<Contact> pairs, float dt)
        {
            foreach (Contact k in pairs)
            {
                Rigidbody2D a = k.a.body, b = k.b.body;
                Vector2 n = k.normal, t = new Vector2(n.y, -n.x);
                for (int i = 0; i < k.count; i++)
                {
                    Point p = k.points[i];
                    p.armA = a is null ? default : p.position - a.center;
                    p.armB = b is null ? default : p.position - b.center;
                    float normalMass = Mass(a, p.armA, n) + Mass(b, p.armB, n), tangentMass = Mass(a, p.armA, t) + Mass(b, p.armB, t);
                    p.normalMass = normalMass > 0f ? 1f / normalMass : 0f;
                    p.tangentMass = tangentMass > 0f ? 1f / tangentMass : 0f;
                    float approach = Dot(Relative(a, b, p), n);
                    // Every pair that approaches faster than BounceSpeed bounces back at a tenth
                    // of that speed, while Unity's default material has zero bounciness.
                    // Per-collider physics materials are not read here.
                    p.target = p.separation > 0f ? -p.separation / dt : approach < -BounceSpeed ? -Bounce * approach : 0f;
                }
            }
            foreach (Contact k in pairs)
            {
                Vector2 n = k.normal, t = new Vector2(n.y, -n.x);
                for (int i = 0; i < k.count; i++)
                {
                    Point p = k.points[i];
                    Push(k.a.body, k.b.body, p, n * p.normalImpulse + t * p.tangentImpulse);
                }
            }
            for (int iteration = 0; iteration < VelocityIterations; iteration++)
            {
                foreach (Contact k in pairs)
                {
                    Rigidbody2D a = k.a.body, b = k.b.body;
                    Vector2 n = k.normal, t = new Vector2(n.y, -n.x);
                    for (int i = 0; i < k.count; i++)
                    {
                        Point p = k.points[i];
                        // Friction is the same 0.4 for every pair, which is the friction of
                        // Unity's default material, and no per-collider material can change it
                        // here.
                        float limit = Friction * p.normalImpulse;
                        float impulse = Mathf.Clamp(p.tangentImpulse - Dot(Relative(a, b, p), t) * p.tangentMass, -limit, limit);
                        Push(a, b, p, t * (impulse - p.tangentImpulse));
                        p.tangentImpulse = impulse;
                    }
                    for (int i = 0; i < k.count; i++)
                    {
                        Point p = k.points[i];
                        float impulse = Math.Max(0f, p.normalImpulse + (p.target - Dot(Relative(a, b, p), n)) * p.normalMass);
                        Push(a, b, p, n * (impulse - p.normalImpulse));
                        p.normalImpulse = impulse;
                    }
                }
            }
        }

        /// <summary>Moves the body by its velocity; a body slow for a while is put to rest (its velocity zeroed).</summary>
        static void Integrate(Rigidbody2D b, float dt)
        {
            if (!b.kinematic)
            {
                bool slow = Dot(b.linear, b.linear) < SleepSpeed * SleepSpeed && Math.Abs(b.spin) < SleepSpin;
                b.sleepTime = slow ? b.sleepTime + dt : 0f;
                if (b.sleepTime >= SleepDelay)
                {
                    b.linear = default;
                    b.spin = 0f;
                }
            }
            b.center += b.linear * dt;
            b.angle += b.spin * dt;
        }

        static void CorrectPositions(List<Contact> pairs)
        {
            foreach (Contact k in pairs)
            {
                Rigidbody2D a = k.a.body, b = k.b.body;
                int count = Collide(k.a, k.b, 0f, out Vector2 n, scratch);
                for (int i = 0; i < count; i++)
                {
                    Point p = scratch[i];
                    float error = Mathf.Clamp(Baumgarte * (p.separation + Slop), -MaxCorrection, 0f);
                    Vector2 armA = a is null ? default : p.position - a.center, armB = b is null ? default : p.position - b.center;
                    float mass = Mass(a, armA, n) + Mass(b, armB, n);
                    if (error < 0f && mass > 0f)
                    {
                        Vector2 impulse = n * (-error / mass);
                        Shift(a, armA, -impulse);
                        Shift(b, armB, impulse);
                    }
                }
            }
        }

        static void WriteBack(Rigidbody2D b)
        {
            if (b.center.x != b.startCenter.x || b.center.y != b.startCenter.y || b.angle != b.startAngle)
            {
                Transform t = b.transform;
                Vector2 origin = b.center - Rotate(b.localCenter, b.angle);
                t.position = new Vector3(origin.x, origin.y, t.position.z);
                if (b.angle != b.startAngle)
                {
                    b.cumulative += (b.angle - b.startAngle) * Mathf.Rad2Deg;
                    t.rotation = Quaternion.Euler(0f, 0f, b.cumulative);
                }
            }
        }

        /// <summary>OnCollisionEnter2D/Stay2D for touching pairs and OnTriggerEnter2D for new overlaps, to both sides.</summary>
        static void Report(List<Contact> pairs, List<(Collider2D a, Collider2D b)> sensors)
        {
            // Only enter and stay messages are built for collisions and only enter for triggers,
            // so OnCollisionExit2D, OnTriggerStay2D and OnTriggerExit2D are never sent, though
            // Unity sends all three.
            var messages = new List<(Collider2D, string, object)>();
            foreach (Contact k in pairs)
            {
                bool touching = false;
                for (int i = 0; i < k.count; i++)
                {
                    touching |= k.points[i].normalImpulse > 0f || k.points[i].separation < Margin;
                }
                if (touching)
                {
                    string message = k.touching ? "OnCollisionStay2D" : "OnCollisionEnter2D";
                    messages.Add((k.a, message, Collision(k, k.b, -1f)));
                    messages.Add((k.b, message, Collision(k, k.a, 1f)));
                }
                k.touching = touching;
            }
            var overlapping = new HashSet<long>();
            foreach ((Collider2D a, Collider2D b) in sensors)
            {
                long key = Key(a, b);
                if (Collide(a, b, 0f, out _, scratch) > 0 && overlapping.Add(key) && !overlaps.Contains(key))
                {
                    messages.Add((a, "OnTriggerEnter2D", b));
                    messages.Add((b, "OnTriggerEnter2D", a));
                }
            }
            overlaps = overlapping;
            foreach ((Collider2D self, string message, object argument) in messages)
            {
                if (self == null)
                {
                    continue;
                }
                GameObject target = self.gameObject;
                target.SendMessage(message, argument, SendMessageOptions.DontRequireReceiver);
                Rigidbody2D b = self.body;
                if (b is not null && b != null && b.gameObject != target)
                {
                    b.gameObject.SendMessage(message, argument, SendMessageOptions.DontRequireReceiver);
                }
            }
        }

        static Collision2D Collision(Contact k, Collider2D other, float side)
        {
            var points = new ContactPoint2D[k.count];
            for (int i = 0; i < k.count; i++)
            {
                points[i] = new ContactPoint2D { point = k.points[i].position, normal = k.normal * side };
            }
            // Only the other collider and the contact points are set, while Unity's Collision2D
            // also carries values such as the relative velocity and the rigidbodies.
            return new Collision2D { collider = other, contacts = points };
        }

        static bool Dynamic(Rigidbody2D b)
        {
            return b is not null && !b.kinematic;
        }

        static long Key(Collider2D a, Collider2D b)
        {
            return a.id < b.id ? ((long)a.id << 32) | (uint)b.id : ((long)b.id << 32) | (uint)a.id;
        }

        static float Dot(Vector2 a, Vector2 b)
        {
            return a.x * b.x + a.y * b.y;
        }

        static float Cross(Vector2 a, Vector2 b)
        {
            return a.x * b.y - a.y * b.x;
        }

        static Vector2 Rotate(Vector2 v, float angle)
        {
            float cos = MathF.Cos(angle), sin = MathF.Sin(angle);
            return new Vector2(cos * v.x - sin * v.y, sin * v.x + cos * v.y);
        }

        static float Bound(Collider2D c)
        {
            return c is CircleCollider2D ? c.extent.x : (float)Math.Sqrt(Dot(c.extent, c.extent));
        }

        static Vector2 Velocity(Rigidbody2D b, Vector2 arm)
        {
            return b is null ? default : b.linear + new Vector2(-b.spin * arm.y, b.spin * arm.x);
        }

        static Vector2 Relative(Rigidbody2D a, Rigidbody2D b, Point p)
        {
            return Velocity(b, p.armB) - Velocity(a, p.armA);
        }

        /// <summary>Inverse effective mass along a direction at an arm (frozen axes carry none).</summary>
        static float Mass(Rigidbody2D b, Vector2 arm, Vector2 direction)
        {
            if (b is null)
            {
                return 0f;
            }
            float cross = Cross(arm, direction);
            return b.inverseMass * (direction.x * direction.x * b.freeX + direction.y * direction.y * b.freeY) + b.inverseInertia * cross * cross;
        }

        /// <summary>Applies an impulse from a on b at the contact point.</summary>
        static void Push(Rigidbody2D a, Rigidbody2D b, Point p, Vector2 impulse)
        {
            if (a is not null)
            {
                a.linear -= new Vector2(impulse.x * a.freeX, impulse.y * a.freeY) * a.inverseMass;
                a.spin -= a.inverseInertia * Cross(p.armA, impulse);
            }
            if (b is not null)
            {
                b.linear += new Vector2(impulse.x * b.freeX, impulse.y * b.freeY) * b.inverseMass;
                b.spin += b.inverseInertia * Cross(p.armB, impulse);
            }
        }

        static void Shift(Rigidbody2D b, Vector2 arm, Vector2 impulse)
        {
            if (b is not null)
            {
                b.center += new Vector2(impulse.x * b.freeX, impulse.y * b.freeY) * b.inverseMass;
                b.angle += b.inverseInertia * Cross(arm, impulse);
            }
        }

        static bool Contains(Collider2D c, Vector2 point)
        {
            Vector2 local = Rotate(point - c.world, -c.worldAngle);
            return c is CircleCollider2D ? Dot(local, local) <= c.extent.x * c.extent.x : Math.Abs(local.x) <= c.extent.x && Math.Abs(local.y) <= c.extent.y;
        }

        static void Pose(Collider2D c)
        {
            Rigidbody2D b = c.body;
            if (b is not null)
            {
                c.world = b.center + Rotate(c.local, b.angle);
                c.worldAngle = b.angle + c.localAngle;
            }
        }

        static void Set(Point p, Vector2 position, float separation, int feature)
        {
            p.position = position;
            p.separation = separation;
            p.feature = feature;
        }

        /// <summary>Contact points with separation up to margin; the normal points from a to b.</summary>
        static int Collide(Collider2D a, Collider2D b, float margin, out Vector2 normal, Point[] points)
        {
            Pose(a);
            Pose(b);
            bool circleA = a is CircleCollider2D, circleB = b is CircleCollider2D;
            if (circleA && circleB)
            {
                Vector2 between = b.world - a.world;
                float distance = (float)Math.Sqrt(Dot(between, between));
                normal = distance > 1e-6f ? between * (1f / distance) : new Vector2(0f, 1f);
                float separation = distance - a.extent.x - b.extent.x;
                if (separation > margin)
                {
                    return 0;
                }
                Set(points[0], a.world + normal * (a.extent.x + separation * 0.5f), separation, 0);
                return 1;
            }
            if (circleA)
            {
                int count = BoxCircle(b, a, margin, out normal, points);
                normal = -normal;
                return count;
            }
            return circleB ? BoxCircle(a, b, margin, out normal, points) : Boxes(a, b, margin, out normal, points);
        }

        static int BoxCircle(Collider2D box, Collider2D circle, float margin, out Vector2 normal, Point[] points)
        {
            Vector2 relative = Rotate(circle.world - box.world, -box.worldAngle), h = box.extent, direction;
            Vector2 closest = new Vector2(Mathf.Clamp(relative.x, -h.x, h.x), Mathf.Clamp(relative.y, -h.y, h.y));
            float separation;
            if (closest.x == relative.x && closest.y == relative.y)
            {
                float dx = h.x - Math.Abs(relative.x), dy = h.y - Math.Abs(relative.y);
                if (dx < dy)
                {
                    direction = new Vector2(relative.x < 0f ? -1f : 1f, 0f);
                    closest.x = direction.x * h.x;
                    separation = -dx - circle.extent.x;
                }
                else
                {
                    direction = new Vector2(0f, relative.y < 0f ? -1f : 1f);
                    closest.y = direction.y * h.y;
                    separation = -dy - circle.extent.x;
                }
            }
            else
            {
                Vector2 between = relative - closest;
                float distance = (float)Math.Sqrt(Dot(between, between));
                direction = between * (1f / distance);
                separation = distance - circle.extent.x;
            }
            normal = Rotate(direction, box.worldAngle);
            if (separation > margin)
            {
                return 0;
            }
            Set(points[0], box.world + Rotate(closest, box.worldAngle) + normal * (separation * 0.5f), separation, 0);
            return 1;
        }

        static void Corners(Collider2D c, Vector2[] corners, Vector2[] normals)
        {
            Vector2 x = Rotate(new Vector2(1f, 0f), c.worldAngle), y = new Vector2(-x.y, x.x);
            Vector2 ex = x * c.extent.x, ey = y * c.extent.y;
            corners[0] = c.world - ex - ey;
            corners[1] = c.world + ex - ey;
            corners[2] = c.world + ex + ey;
            corners[3] = c.world - ex + ey;
            normals[0] = -y;
            normals[1] = x;
            normals[2] = y;
            normals[3] = -x;
        }

        static float MostSeparated(Vector2[] corners, Vector2[] normals, Vector2[] others, out int edge)
        {
            edge = 0;
            float best = float.MinValue;
            for (int i = 0; i < 4; i++)
            {
                float least = float.MaxValue;
                for (int j = 0; j < 4; j++)
                {
                    least = Math.Min(least, Dot(normals[i], others[j] - corners[i]));
                }
                if (least > best)
                {
                    best = least;
                    edge = i;
                }
            }
            return best;
        }

        /// <summary>Separating axes, then the incident edge clipped against the reference face (up to two points).</summary>
        static int Boxes(Collider2D a, Collider2D b, float margin, out Vector2 normal, Point[] points)
        {
            normal = default;
            Corners(a, cornersA, normalsA);
            Corners(b, cornersB, normalsB);
            float separationA = MostSeparated(cornersA, normalsA, cornersB, out int edgeA);
            if (separationA > margin)
            {
                return 0;
            }
            float separationB = MostSeparated(cornersB, normalsB, cornersA, out int edgeB);
            if (separationB > margin)
            {
                return 0;
            }
            bool flip = separationB > separationA + 0.0005f;
            Vector2[] referenceCorners = flip ? cornersB : cornersA, incidentCorners = flip ? cornersA : cornersB, incidentNormals = flip ? normalsA : normalsB;
            int edge = flip ? edgeB : edgeA, incident = 0;
            Vector2 n = flip ? normalsB[edge] : normalsA[edge], tangent = new Vector2(-n.y, n.x);
            float most = float.MaxValue;
            for (int i = 0; i < 4; i++)
            {
                float d = Dot(n, incidentNormals[i]);
                if (d < most)
                {
                    most = d;
                    incident = i;
                }
            }
            segment[0] = incidentCorners[incident];
            segment[1] = incidentCorners[(incident + 1) % 4];
            Vector2 start = referenceCorners[edge], end = referenceCorners[(edge + 1) % 4];
            if (!Clip(-tangent, -Dot(tangent, start)) || !Clip(tangent, Dot(tangent, end)))
            {
                return 0;
            }
            int count = 0;
            for (int i = 0; i < 2; i++)
            {
                float separation = Dot(n, segment[i] - start);
                if (separation <= margin)
                {
                    Set(points[count++], segment[i] - n * (separation * 0.5f), separation, (flip ? 1 : 0) | edge << 1 | incident << 3 | i << 5);
                }
            }
            normal = flip ? -n : n;
            return count;
        }

        /// <summary>Keeps the part of the segment where dot(normal, p) is at most offset.</summary>
        static bool Clip(Vector2 normal, float offset)
        {
            float d0 = Dot(normal, segment[0]) - offset, d1 = Dot(normal, segment[1]) - offset;
            if (d0 > 0f && d1 > 0f)
            {
                return false;
            }
            if (d0 > 0f || d1 > 0f)
            {
                Vector2 cut = segment[0] + (segment[1] - segment[0]) * (d0 / (d0 - d1));
                if (d0 > 0f)
                {
                    segment[0] = cut;
                }
                else
                {
                    segment[1] = cut;
                }
            }
            return true;
        }
    }
}
