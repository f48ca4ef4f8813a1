// Stand-in for the Unity engine: colliders, rigidbodies and the physics queries. No physics world is
// simulated: bodies keep the state they are given (forces add to the velocity), and queries hit nothing.
using System;

namespace UnityEngine
{
    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;
    }

    public class Collider2D : Behaviour
    {
        public Vector2 offset { get; set; }
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size { get; set; } = Vector2.one;
    }

    public class PolygonCollider2D : Collider2D
    {
        public Vector2[] points { get; set; } = new Vector2[0];
    }

    public class Rigidbody : Component
    {
        public Vector3 velocity { get; set; }
        public float mass { get; set; } = 1f;
        public bool isKinematic { get; set; }
        public bool detectCollisions { get; set; } = true;

        // With no physics step the body is moved at once.
        public void MovePosition(Vector3 position) => transform.position = position;
    }

    public class Rigidbody2D : Component
    {
        public Vector2 velocity { get; set; }
        public float angularVelocity { get; set; }
        public float mass { get; set; } = 1f;
        public bool isKinematic { get; set; }

        // With no physics step the body is moved at once.
        public void MovePosition(Vector2 position) => transform.position = new Vector3(position.x, position.y, transform.position.z);

        // A continuous force over one physics step.
        public void AddForce(Vector2 force)
        {
            if (!isKinematic) velocity += force / mass * Time.fixedDeltaTime;
        }

        // The body's inertia is taken as its mass.
        public void AddTorque(float torque)
        {
            if (!isKinematic) angularVelocity += torque / mass * Time.fixedDeltaTime * Mathf.Rad2Deg;
        }
    }

    public struct ContactPoint2D
    {
        public Vector2 point { get; set; }
    }

    // What a 2D collision message receives; built by whoever reports a collision.
    public class Collision2D
    {
        public Collider2D collider { get; set; }
        public ContactPoint2D[] contacts { get; set; } = new ContactPoint2D[0];
        public Transform transform => collider != null ? collider.transform : null;
        public GameObject gameObject => collider != null ? collider.gameObject : null;
    }

    public struct RaycastHit
    {
        public Vector3 point { get; set; }
        public Collider collider { get; set; }
        public Transform transform => collider != null ? collider.transform : null;
    }

    public struct RaycastHit2D
    {
        public Vector2 point { get; set; }
        public Collider2D collider { get; set; }
        public Transform transform => collider != null ? collider.transform : null;

        public static implicit operator bool(RaycastHit2D hit) => hit.collider != null;
    }

    // No physics world: every query finds nothing.
    public static class Physics
    {
        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance, int layerMask) => new RaycastHit[0];
        public static int OverlapSphereNonAlloc(Vector3 position, float radius, Collider[] results) => 0;
    }

    public static class Physics2D
    {
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance) => default;
        public static Collider2D[] OverlapCircleAll(Vector2 point, float radius) => new Collider2D[0];
    }
}
