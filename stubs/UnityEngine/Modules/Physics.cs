// Stand-in for UnityEngine (physics): rigidbodies, colliders and joints keep their state; forces change velocity by their mode; bounds are real; rays and lines hit collider bounds, other queries find nothing; nothing is simulated.
using System;

namespace UnityEngine {
    public enum ForceMode { Force = 0, Impulse = 1, VelocityChange = 2, Acceleration = 5 }
    public enum RigidbodyInterpolation { None, Interpolate, Extrapolate }
    public enum CollisionDetectionMode { Discrete, Continuous, ContinuousDynamic, ContinuousSpeculative }
    [Flags]
    public enum RigidbodyConstraints {
        None = 0, FreezePositionX = 2, FreezePositionY = 4, FreezePositionZ = 8, FreezePosition = 14,
        FreezeRotationX = 16, FreezeRotationY = 32, FreezeRotationZ = 64, FreezeRotation = 112, FreezeAll = 126
    }

    public partial class Rigidbody : Component {
        public Vector3 velocity { get; set; }
        public Vector3 angularVelocity { get; set; }
        public float mass { get; set; } = 1f;
        public float angularDrag { get; set; } = 0.05f;
        public bool isKinematic { get; set; }
        public bool useGravity { get; set; } = true;
        public bool detectCollisions { get; set; } = true;
        public float sleepThreshold { get; set; } = 0.005f;
        public RigidbodyConstraints constraints { get; set; }
        public RigidbodyInterpolation interpolation { get; set; }
        public CollisionDetectionMode collisionDetectionMode { get; set; }
        public Vector3 centerOfMass { get; set; }
        public Quaternion inertiaTensorRotation { get; set; } = Quaternion.identity;

        public Vector3 position { get => transform.position; set => transform.position = value; }
        public Quaternion rotation { get => transform.rotation; set => transform.rotation = value; }
        /// <summary>
        /// Moves the transform at once. Unity's MovePosition and MoveRotation take effect in the
        /// next physics step.
        /// </summary>
        public void MovePosition(Vector3 p) => position = p;
        public void MoveRotation(Quaternion r) => rotation = r;
        public void ResetCenterOfMass() => centerOfMass = Vector3.zero;
        public void ResetInertiaTensor() => inertiaTensorRotation = Quaternion.identity;

        // Force: F*dt/m over one physics step, Acceleration: a*dt, Impulse: F/m, VelocityChange: v. Kinematic bodies ignore forces.
        Vector3 Change(Vector3 f, ForceMode mode) {
            switch (mode) {
                case ForceMode.Force: return f * (Time.fixedDeltaTime / mass);
                case ForceMode.Acceleration: return f * Time.fixedDeltaTime;
                case ForceMode.Impulse: return f / mass;
                default: return f;
            }
        }
        /// <summary>
        /// Velocity changes at once here. Unity stores added forces and applies them in the next
        /// physics step, so velocity read straight after AddForce still shows the old value there.
        /// </summary>
        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force) { if (!isKinematic) velocity += Change(force, mode); }
        // The inertia tensor is taken as the mass on every axis.
        public void AddTorque(Vector3 torque, ForceMode mode = ForceMode.Force) { if (!isKinematic) angularVelocity += Change(torque, mode); }
        public void AddRelativeTorque(Vector3 torque, ForceMode mode = ForceMode.Force) => AddTorque(rotation * torque, mode);
        public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius) {
            Vector3 d = position - explosionPosition;
            float dist = d.magnitude;
            if (dist == 0f || (explosionRadius > 0f && dist > explosionRadius)) return;
            float falloff = explosionRadius > 0f ? 1f - dist / explosionRadius : 1f;
            AddForce(d / dist * (explosionForce * falloff));
        }
    }

    public partial class PhysicMaterial : Object { }

    public partial class Collider : Component {
        public bool enabled { get; set; } = true;
        // World axis-aligned box of the local shape; empty when the collider is off, as in Unity.
        public Bounds bounds {
            get {
                if (!enabled || gameObject == null || !gameObject.activeInHierarchy) return new Bounds(Vector3.zero, Vector3.zero);
                LocalBox(out Vector3 c, out Vector3 e);
                Vector3 min = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue), max = -min;
                for (int i = 0; i < 8; i++) {
                    Vector3 p = transform.TransformPoint(c + new Vector3((i & 1) == 0 ? -e.x : e.x, (i & 2) == 0 ? -e.y : e.y, (i & 4) == 0 ? -e.z : e.z));
                    min = new Vector3(Mathf.Min(min.x, p.x), Mathf.Min(min.y, p.y), Mathf.Min(min.z, p.z));
                    max = new Vector3(Mathf.Max(max.x, p.x), Mathf.Max(max.y, p.y), Mathf.Max(max.z, p.z));
                }
                return new Bounds((min + max) * 0.5f, max - min);
            }
        }
        internal virtual void LocalBox(out Vector3 center, out Vector3 extents) { center = Vector3.zero; extents = Vector3.zero; }
    }

    public partial class BoxCollider : Collider {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;
        internal override void LocalBox(out Vector3 c, out Vector3 e) { c = center; e = size * 0.5f; }
    }

    public partial class CapsuleCollider : Collider {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;
        public int direction { get; set; } = 1;
        internal override void LocalBox(out Vector3 c, out Vector3 e) {
            c = center;
            float half = Mathf.Max(height * 0.5f, radius);
            e = new Vector3(direction == 0 ? half : radius, direction == 1 ? half : radius, direction == 2 ? half : radius);
        }
    }

    public partial class MeshCollider : Collider {
        public Mesh sharedMesh { get; set; }
        internal override void LocalBox(out Vector3 c, out Vector3 e) {
            if (sharedMesh == null) { base.LocalBox(out c, out e); return; }
            Bounds b = sharedMesh.bounds;
            c = b.center; e = b.extents;
        }
    }

    public struct WheelFrictionCurve {
        public float extremumSlip { get; set; }
        public float extremumValue { get; set; }
        public float asymptoteSlip { get; set; }
        public float asymptoteValue { get; set; }
        public float stiffness { get; set; }
    }

    public partial class WheelCollider : Collider {
        public float motorTorque { get; set; }
        public float brakeTorque { get; set; }
        public float steerAngle { get; set; }
        public float rpm { get; set; }
        public WheelFrictionCurve forwardFriction { get; set; }
        // No suspension: the wheel sits at its transform, turned by the steer angle.
        public void GetWorldPose(out Vector3 pos, out Quaternion quat) {
            pos = transform.position;
            quat = transform.rotation * Quaternion.Euler(0f, steerAngle, 0f);
        }
    }

    public partial class Joint : Component {
        public Rigidbody connectedBody { get; set; }
        public bool autoConfigureConnectedAnchor { get; set; } = true;
        public Vector3 connectedAnchor { get; set; }
        public float massScale { get; set; } = 1f;
        public float breakForce { get; set; } = float.PositiveInfinity;
        public bool enableCollision { get; set; }
    }

    public partial class SpringJoint : Joint {
        public float spring { get; set; } = 10f;
    }

    public struct SoftJointLimit {
        public float limit { get; set; }
    }

    public partial class ConfigurableJoint : Joint {
        public Vector3 targetPosition { get; set; }
        public Quaternion targetRotation { get; set; } = Quaternion.identity;
        public Vector3 targetAngularVelocity { get; set; }
        public SoftJointLimit lowAngularXLimit { get; set; }
        public SoftJointLimit highAngularXLimit { get; set; }
    }

    public struct ContactPoint {
        public ContactPoint(Vector3 point) { this.point = point; }
        public Vector3 point { get; }
    }

    // What OnCollisionEnter receives; the tests build it (stand-in constructor) and send it with Engine.Send.
    public partial class Collision {
        public Collision(Collider collider, Vector3 relativeVelocity, params ContactPoint[] contacts) {
            this.collider = collider; this.relativeVelocity = relativeVelocity; this.contacts = contacts;
        }
        public Collider collider { get; }
        /// <summary>
        /// Unity gives the attached rigidbody's game object when there is one, and the collider's
        /// only otherwise. This stub always uses the collider's, which differs when the collider
        /// sits on a child of the body.
        /// </summary>
        public GameObject gameObject => collider != null ? collider.gameObject : null;
        public Vector3 relativeVelocity { get; }
        public ContactPoint[] contacts { get; }
    }

    public struct Ray {
        public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; m_direction = direction.normalized; }
        Vector3 m_direction;
        public Vector3 origin { get; set; }
        public Vector3 direction { get => m_direction; set => m_direction = value.normalized; }
        public Vector3 GetPoint(float distance) => origin + m_direction * distance;
    }

    public struct RaycastHit {
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public Collider collider { get; set; }
    }

    // No physics world: a ray (or a line, from its start to its end) hits the nearest world box (bounds) of the enabled colliders on the mask's layers, not one
    // it starts inside (as in Unity); every other query finds nothing.
    public static class Physics {
        public const int DefaultRaycastLayers = -5;
        public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers) =>
            Raycast(new Ray(origin, direction), out hitInfo, maxDistance, layerMask);
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers) {
            hitInfo = default;
            float best = maxDistance;
            foreach (var c in Object.FindObjectsOfType<Collider>()) {
                Bounds b = c.bounds;
                if (!c.enabled || (layerMask & (1 << c.gameObject.layer)) == 0 || b.Contains(ray.origin)) continue;
                // Slab test: the distance at which the ray is inside the box on every axis.
                float near = 0f, far = best;
                int axis = -1;
                float[] O = { ray.origin.x, ray.origin.y, ray.origin.z }, D = { ray.direction.x, ray.direction.y, ray.direction.z };
                float[] L = { b.min.x, b.min.y, b.min.z }, H = { b.max.x, b.max.y, b.max.z };
                for (int i = 0; i < 3; i++) {
                    float o = O[i], d = D[i], lo = L[i], hi = H[i];
                    if (Math.Abs(d) < 1e-8f) { if (o < lo || o > hi) { near = float.MaxValue; break; } continue; }
                    float t0 = (lo - o) / d, t1 = (hi - o) / d;
                    if (t0 > t1) (t0, t1) = (t1, t0);
                    if (t0 > near) { near = t0; axis = i; }
                    far = Math.Min(far, t1);
                }
                if (axis < 0 || near > far || near > best) continue;
                best = near;
                float[] n = new float[3];
                n[axis] = -Math.Sign(D[axis]);
                hitInfo = new RaycastHit { point = ray.GetPoint(near), normal = new Vector3(n[0], n[1], n[2]), collider = c };
            }
            return hitInfo.collider != null;
        }
        public static bool Linecast(Vector3 start, Vector3 end, int layerMask = DefaultRaycastLayers) => Raycast(start, end - start, out _, (end - start).magnitude, layerMask);
        public static bool SphereCast(Ray ray, float radius, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers) => false;
        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = -1) => new Collider[0];
    }
}
