// Stand-in for the Unity engine (not Unity): plain sphere colliders, rigidbodies and the two
// queries the game's scripts make. Scene.cs moves the bodies and sends the trigger messages.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Collider : Component
    {
        public float radius = 0.5f;
        public bool isTrigger;

        internal bool InMask(int layerMask)
        {
            return (layerMask & (1 << gameObject.layer)) != 0;
        }
    }

    public class Rigidbody : Component
    {
        public Vector3 velocity;
        // Slows the body each physics step, the plain stand-in for ground friction.
        public float drag;
    }

    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }

    public struct Ray
    {
        public Vector3 origin;
        Vector3 dir;

        public Ray(Vector3 origin, Vector3 direction)
        {
            this.origin = origin;
            dir = direction.normalized;
        }

        public Vector3 direction
        {
            get
            {
                return dir;
            }
            set
            {
                dir = value.normalized;
            }
        }
    }

    public struct RaycastHit
    {
        public Vector3 normal;
        public Collider collider;
    }

    public struct LayerMask
    {
        public int value;

        public static implicit operator int(LayerMask mask) => mask.value;
        public static implicit operator LayerMask(int value) => new LayerMask { value = value };

        // Unity's built-in layers and the game's user layer "Ground".
        public static int NameToLayer(string layerName)
        {
            return Array.IndexOf(new[] { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "", "Ground" }, layerName);
        }
    }

    public static class Physics
    {
        // The nearest sphere the ray enters within maxDistance; a ray that starts inside one misses it.
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
        {
            hitInfo = default;
            float nearest = maxDistance;
            foreach (Collider collider in Scene.All<Collider>())
            {
                if (!collider.InMask(layerMask) || (collider.isTrigger && queryTriggerInteraction == QueryTriggerInteraction.Ignore))
                {
                    continue;
                }
                Vector3 toCenter = collider.transform.position - ray.origin;
                float along = Vector3.Dot(toCenter, ray.direction);
                float offAxis = toCenter.sqrMagnitude - along * along;
                float radius2 = collider.radius * collider.radius;
                if (toCenter.sqrMagnitude <= radius2 || offAxis > radius2)
                {
                    continue;
                }
                float distance = along - MathF.Sqrt(radius2 - offAxis);
                if (distance >= 0 && distance <= nearest)
                {
                    nearest = distance;
                    Vector3 point = ray.origin + ray.direction * distance;
                    hitInfo = new RaycastHit { normal = (point - collider.transform.position).normalized, collider = collider };
                }
            }
            return hitInfo.collider != null;
        }

        // Every collider that the sphere touches on its way from origin along direction.
        public static RaycastHit[] SphereCastAll(Vector3 origin, float radius, Vector3 direction, float maxDistance, int layerMask)
        {
            List<RaycastHit> hits = new List<RaycastHit>();
            foreach (Collider collider in Scene.All<Collider>())
            {
                Vector3 center = collider.transform.position;
                Vector3 nearest = origin + direction.normalized * Math.Clamp(Vector3.Dot(center - origin, direction.normalized), 0, maxDistance);
                if (collider.InMask(layerMask) && Vector3.Distance(center, nearest) <= radius + collider.radius)
                {
                    hits.Add(new RaycastHit { normal = (nearest - center).normalized, collider = collider });
                }
            }
            return hits.ToArray();
        }
    }
}
