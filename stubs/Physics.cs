// Stand-in for the Unity engine (not the real thing): box colliders with trigger and collision
// events, rigidbodies that move by their velocity, rays, the camera and the navigation agent.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>An axis-aligned box: center and size on its object, in world units.</summary>
    public class Collider : Component
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;
        public bool isTrigger;

        internal Vector3 min => transform.position + center - size * 0.5f;
        internal Vector3 max => transform.position + center + size * 0.5f;
    }

    public class Collision
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
    }

    /// <summary>Moves its object by its velocity each frame; no gravity, no collision response.</summary>
    public class Rigidbody : Component
    {
        public Vector3 linearVelocity;
        /// <summary>Slows the velocity down each frame, after the move.</summary>
        public float linearDamping;
    }

    public struct LayerMask
    {
        public int value;

        public static implicit operator int(LayerMask mask) => mask.value;
        public static implicit operator LayerMask(int value) => new LayerMask { value = value };
    }

    public struct Ray
    {
        public Vector3 origin;
        public Vector3 direction;

        public Ray(Vector3 origin, Vector3 direction)
        {
            this.origin = origin;
            this.direction = direction.normalized;
        }
    }

    public struct RaycastHit
    {
        public Vector3 point;
        internal Collider collider;
    }

    public static class Physics
    {
        internal static readonly HashSet<(Collider, Collider)> contacts = new HashSet<(Collider, Collider)>();

        /// <summary>The nearest active collider in the mask that the ray enters.</summary>
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask) =>
            Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, layerMask);

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = default;
            direction = direction.normalized;
            float best = float.MaxValue;
            foreach (Collider c in ActiveColliders(layerMask))
            {
                float enter = 0f, exit = float.MaxValue;
                Vector3 lo = c.min, hi = c.max;
                bool miss = false;
                for (int axis = 0; axis < 3 && !miss; axis++)
                {
                    float o = Axis(origin, axis), d = Axis(direction, axis), a = Axis(lo, axis), b = Axis(hi, axis);
                    if (Math.Abs(d) < 1e-8f)
                    {
                        miss = o < a || o > b;
                        continue;
                    }
                    float t1 = (a - o) / d, t2 = (b - o) / d;
                    enter = Math.Max(enter, Math.Min(t1, t2));
                    exit = Math.Min(exit, Math.Max(t1, t2));
                    miss = enter > exit;
                }
                // A ray that starts inside a collider does not hit it.
                if (miss || enter <= 0f || enter > maxDistance || enter >= best) continue;
                best = enter;
                hitInfo = new RaycastHit { point = origin + direction * enter, collider = c };
            }
            return hitInfo.collider != null;
        }

        public static bool CheckSphere(Vector3 position, float radius, int layerMask)
        {
            foreach (Collider c in ActiveColliders(layerMask))
            {
                Vector3 lo = c.min, hi = c.max;
                Vector3 closest = new Vector3(Mathf.Clamp(position.x, lo.x, hi.x), Mathf.Clamp(position.y, lo.y, hi.y), Mathf.Clamp(position.z, lo.z, hi.z));
                if ((closest - position).sqrMagnitude <= radius * radius) return true;
            }
            return false;
        }

        static float Axis(Vector3 v, int axis) => axis == 0 ? v.x : axis == 1 ? v.y : v.z;

        static List<Collider> ActiveColliders(int layerMask)
        {
            List<Collider> result = new List<Collider>();
            foreach (GameObject o in Engine.Objects)
            {
                if (!o.activeInHierarchy || (layerMask & (1 << o.layer)) == 0) continue;
                foreach (Component c in o.components)
                {
                    if (c is Collider collider) result.Add(collider);
                }
            }
            return result;
        }

        static List<T> Active<T>() where T : Component
        {
            List<T> result = new List<T>();
            foreach (GameObject o in Engine.Objects)
            {
                if (o.activeInHierarchy && o.GetComponent<T>() is T found) result.Add(found);
            }
            return result;
        }

        /// <summary>
        /// Moves rigidbodies and agents, then sends OnTriggerEnter / OnCollisionEnter for each
        /// overlap that begins and OnTriggerExit / OnCollisionExit for each overlap that ends.
        /// </summary>
        internal static void Step(float deltaTime)
        {
            foreach (Rigidbody rb in Active<Rigidbody>())
            {
                rb.transform.position += rb.linearVelocity * deltaTime;
                rb.linearVelocity = rb.linearVelocity * (1f / (1f + rb.linearDamping * deltaTime));
            }
            foreach (AI.NavMeshAgent agent in Active<AI.NavMeshAgent>()) agent.Step(deltaTime);

            List<Collider> colliders = ActiveColliders(~0);
            HashSet<(Collider, Collider)> now = new HashSet<(Collider, Collider)>();
            for (int i = 0; i < colliders.Count; i++)
            {
                for (int j = i + 1; j < colliders.Count; j++)
                {
                    Collider a = colliders[i], b = colliders[j];
                    if (a.gameObject == b.gameObject || !Overlap(a, b)) continue;
                    now.Add((a, b));
                    if (!contacts.Contains((a, b))) SendContact(a, b, "Enter");
                }
            }
            foreach ((Collider a, Collider b) in contacts)
            {
                if (now.Contains((a, b))) continue;
                if (!a.gameObject.activeInHierarchy || !b.gameObject.activeInHierarchy) continue;
                SendContact(a, b, "Exit");
            }
            contacts.Clear();
            contacts.UnionWith(now);
        }

        static bool Overlap(Collider a, Collider b)
        {
            Vector3 aMin = a.min, aMax = a.max, bMin = b.min, bMax = b.max;
            return aMin.x < bMax.x && bMin.x < aMax.x && aMin.y < bMax.y && bMin.y < aMax.y && aMin.z < bMax.z && bMin.z < aMax.z;
        }

        /// <summary>OnTrigger{phase} where either is a trigger, else OnCollision{phase}, to both.</summary>
        static void SendContact(Collider a, Collider b, string phase)
        {
            if (a.isTrigger || b.isTrigger)
            {
                SendAll(a, "OnTrigger" + phase, b);
                SendAll(b, "OnTrigger" + phase, a);
            }
            else
            {
                SendAll(a, "OnCollision" + phase, new Collision { gameObject = b.gameObject });
                SendAll(b, "OnCollision" + phase, new Collision { gameObject = a.gameObject });
            }
        }

        static void SendAll(Collider target, string message, object argument)
        {
            foreach (Component c in target.gameObject.components.ToArray())
            {
                if (c is MonoBehaviour b && b.awoken) Engine.Send(b, message, argument);
            }
        }
    }

    /// <summary>A perspective camera of pixelWidth by pixelHeight pixels.</summary>
    public class Camera : Behaviour
    {
        public float fieldOfView = 60f;
        public int pixelWidth = 800;
        public int pixelHeight = 600;

        /// <summary>The active camera on an object tagged "MainCamera".</summary>
        public static Camera main =>
            Engine.FindObject(o => o.CompareTag("MainCamera") && o.GetComponent<Camera>() != null)?.GetComponent<Camera>();

        float tanHalf => (float)Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);

        /// <summary>The ray from the camera through a pixel, (0, 0) at the bottom left.</summary>
        public Ray ScreenPointToRay(Vector3 pos)
        {
            float x = (2f * pos.x / pixelWidth - 1f) * tanHalf * pixelWidth / pixelHeight;
            float y = (2f * pos.y / pixelHeight - 1f) * tanHalf;
            return new Ray(transform.position, transform.rotation * new Vector3(x, y, 1f));
        }

        /// <summary>The pixel over a world point; z is its depth in front of the camera.</summary>
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float x = local.x / local.z / (tanHalf * pixelWidth / pixelHeight);
            float y = local.y / local.z / tanHalf;
            return new Vector3((x + 1f) * 0.5f * pixelWidth, (y + 1f) * 0.5f * pixelHeight, local.z);
        }
    }
}

namespace UnityEngine.AI
{
    /// <summary>The whole ground is walkable and every path is straight.</summary>
    public class NavMeshAgent : Behaviour
    {
        public float speed = 3.5f;
        public bool updatePosition = true;
        public bool updateRotation = true;
        /// <summary>Holds the agent where it is, destination kept.</summary>
        public bool isStopped;
        /// <summary>
        /// Where the agent takes itself to be. Every path is straight, so no path depends on it.
        /// </summary>
        public Vector3 nextPosition;

        bool hasPath;
        Vector3 target;

        /// <summary>Its own position until a destination is set.</summary>
        public Vector3 destination
        {
            get => hasPath ? target : transform.position;
            set
            {
                target = value;
                hasPath = true;
            }
        }

        public bool SetDestination(Vector3 target)
        {
            destination = target;
            return true;
        }

        public Vector3 steeringTarget => destination;

        /// <summary>With updatePosition, moves straight toward the destination at speed.</summary>
        internal void Step(float deltaTime)
        {
            Vector3 toTarget = destination - transform.position;
            toTarget.y = 0f;
            float distance = toTarget.magnitude;
            if (!updatePosition || isStopped || distance < 1e-4f) return;
            transform.position += toTarget.normalized * Math.Min(speed * deltaTime, distance);
            if (updateRotation) transform.rotation = Quaternion.LookRotation(toTarget);
        }
    }

    public struct NavMeshHit
    {
        public Vector3 position;
    }

    public static class NavMesh
    {
        public const int AllAreas = -1;

        /// <summary>Every point is on the mesh, so the point itself is found.</summary>
        public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask)
        {
            hit = new NavMeshHit { position = sourcePosition };
            return true;
        }
    }
}
