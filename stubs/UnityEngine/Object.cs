// Stand-in for the Unity engine (not Unity): objects, components and the transform hierarchy,
// only the members that the game's scripts and their host call. Scene.cs holds the engine loop.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Object
    {
        public string name;
        internal bool destroyed;

        // As in Unity, a destroyed object is false and equals null.
        public static implicit operator bool(Object obj)
        {
            return !ReferenceEquals(obj, null) && !obj.destroyed;
        }

        public static bool operator ==(Object a, Object b)
        {
            if (!a || !b)
            {
                return !a && !b;
            }
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        /// <summary>
        /// Only reference equality here. Unity's Equals treats a destroyed object as equal to null,
        /// just as == does, and List.Contains and Remove go through this method.
        /// </summary>
        public override bool Equals(object other)
        {
            return base.Equals(other);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public static void Destroy(Object obj)
        {
            Scene.Destroy(obj);
        }

        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation)
        {
            return Scene.Clone(original, position, rotation);
        }
    }

    public class GameObject : Object
    {
        /// <summary>
        /// Any string can be set as a tag here, while Unity only accepts tags defined in the
        /// project and throws for others.
        /// </summary>
        public string tag = "Untagged";
        public int layer;
        public readonly Transform transform = new Transform();
        internal readonly List<Component> components = new List<Component>();
        internal bool prefab;

        public GameObject(string name)
        {
            this.name = name;
            Attach(transform);
            Scene.objects.Add(this);
        }

        public bool activeSelf { get; internal set; } = true;
        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        internal bool inScene => !destroyed && !transform.root.gameObject.prefab;

        internal void Attach(Component component)
        {
            component.gameObject = this;
            components.Add(component);
        }

        public void SetActive(bool value)
        {
            activeSelf = value;
            Scene.AwakeAll(this);
        }

        public bool CompareTag(string tag)
        {
            return this.tag == tag;
        }

        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T();
            Attach(component);
            Scene.Added(component);
            return component;
        }

        public T GetComponent<T>()
        {
            foreach (Component component in components)
            {
                if (component is T found && component)
                {
                    return found;
                }
            }
            return default;
        }

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            T[] found = GetComponentsInChildren<T>(includeInactive);
            return found.Length > 0 ? found[0] : default;
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            List<T> found = new List<T>();
            Collect(found, includeInactive);
            return found.ToArray();
        }

        void Collect<T>(List<T> found, bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy)
            {
                return;
            }
            foreach (Component component in components)
            {
                if (component is T item && component)
                {
                    found.Add(item);
                }
            }
            foreach (Transform child in transform.children)
            {
                child.gameObject.Collect(found, includeInactive);
            }
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public T GetComponent<T>()
        {
            return gameObject.GetComponent<T>();
        }

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            return gameObject.GetComponentInChildren<T>(includeInactive);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            return gameObject.GetComponentsInChildren<T>(includeInactive);
        }

        /// <summary>
        /// Inactive objects are searched here as well, whereas Unity's GetComponentInParent without
        /// includeInactive skips inactive objects.
        /// </summary>
        public T GetComponentInParent<T>()
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                T found = t.gameObject.GetComponent<T>();
                if (found != null)
                {
                    return found;
                }
            }
            return default;
        }
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, started;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            return Scene.StartCoroutine(this, routine);
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null)
            {
                routine.stopped = true;
            }
        }
    }

    public class Transform : Component
    {
        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;
        internal readonly List<Transform> children = new List<Transform>();

        public Transform parent { get; internal set; }
        public Transform root => parent == null ? this : parent.root;

        Vector3 lossyScale
        {
            get
            {
                return parent == null ? localScale : Vector3.Scale(parent.lossyScale, localScale);
            }
        }

        public Quaternion rotation
        {
            get
            {
                return parent == null ? localRotation : parent.rotation * localRotation;
            }
            set
            {
                localRotation = parent == null ? value : Quaternion.Inverse(parent.rotation) * value;
            }
        }

        public Vector3 position
        {
            get
            {
                // The ancestors' scales are multiplied per axis and applied before the parent's
                // rotation, which differs from Unity's matrix chain when a non-uniform scale sits
                // above a rotated parent. For example, take a grandparent with scale (2,1,1), a
                // parent turned 90 degrees about y and a child at (1,0,0): the child's position is
                // (0,0,-2) here and (0,0,-1) in Unity.
                return parent == null ? localPosition : parent.position + parent.rotation * Vector3.Scale(parent.lossyScale, localPosition);
            }
            set
            {
                localPosition = parent == null ? value : Vector3.Scale(Quaternion.Inverse(parent.rotation) * (value - parent.position), Vector3.Inverse(parent.lossyScale));
            }
        }

        public Vector3 eulerAngles
        {
            get
            {
                return rotation.eulerAngles;
            }
            set
            {
                rotation = Quaternion.Euler(value);
            }
        }

        public Vector3 forward => rotation * Vector3.forward;
        public Vector3 right => rotation * Vector3.right;
        public Vector3 up => rotation * Vector3.up;

        public void LookAt(Vector3 point)
        {
            LookAt(point, Vector3.up);
        }

        public void LookAt(Vector3 point, Vector3 up)
        {
            if ((point - position).sqrMagnitude > 0)
            {
                rotation = Quaternion.LookRotation(point - position, up);
            }
        }

        // The world position and rotation stay, as in Unity's default.
        public void SetParent(Transform newParent)
        {
            // Unlike Unity's SetParent, localScale is not adjusted, so the world scale changes
            // when the old and new parents' scales differ.
            Vector3 worldPosition = position;
            Quaternion worldRotation = rotation;
            if (parent != null)
            {
                parent.children.Remove(this);
            }
            parent = newParent;
            if (newParent != null)
            {
                newParent.children.Add(this);
            }
            position = worldPosition;
            rotation = worldRotation;
        }
    }
}
