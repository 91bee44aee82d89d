// Stand-in for the Unity engine (not Unity): the host's part. One static scene that the host (the
// example, the tests) fills in code, clears, and runs frame by frame in simulated time. Each frame:
// Start for new behaviours, FixedUpdate, the physics step (bodies move, trigger messages,
// WaitForFixedUpdate), Update, the other coroutines, then the pending destroys. Magic methods are
// found by name as Unity does; an exception in one is logged and kept in errors, and the frame goes on.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Coroutine
    {
        internal readonly MonoBehaviour owner;
        internal readonly Stack<IEnumerator> routines = new Stack<IEnumerator>();
        internal bool stopped, fixedStep;
        internal float until;
        internal int frame;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            routines.Push(routine);
        }

        // Runs to the next yield: null or a number waits a frame, a nested routine runs in place.
        internal void Advance()
        {
            while (routines.Count > 0 && !stopped)
            {
                IEnumerator routine = routines.Peek();
                if (!routine.MoveNext())
                {
                    routines.Pop();
                }
                else if (routine.Current is IEnumerator nested)
                {
                    routines.Push(nested);
                }
                else
                {
                    frame = Scene.frame;
                    fixedStep = routine.Current is WaitForFixedUpdate;
                    until = routine.Current is WaitForSeconds wait ? Time.time + wait.seconds : 0;
                    return;
                }
            }
        }
    }

    public static class Scene
    {
        public const float step = 0.02f;
        public static readonly List<Exception> errors = new List<Exception>();
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static int frame;
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<Object> pendingDestroys = new List<Object>();
        static HashSet<(Collider, Collider)> contacts = new HashSet<(Collider, Collider)>();
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();

        // An object outside the scene, to Instantiate from: its behaviours never wake or run.
        public static GameObject Prefab(string name)
        {
            GameObject prefab = new GameObject(name);
            prefab.prefab = true;
            return prefab;
        }

        public static void Clear()
        {
            foreach (GameObject gameObject in objects.ToArray())
            {
                Destroy(gameObject);
            }
            DestroyPending();
            objects.Clear();
            coroutines.Clear();
            contacts.Clear();
            errors.Clear();
            Time.time = 0;
            frame = 0;
        }

        public static void Run(float seconds)
        {
            for (int frames = (int)MathF.Round(seconds / step); frames > 0; frames--)
            {
                Step();
            }
        }

        /// <summary>
        /// Each frame runs exactly one FixedUpdate and one physics step, and both the frame time
        /// and the fixed time advance by step. Unity instead runs zero or several fixed steps per
        /// frame, as the elapsed time requires.
        /// </summary>
        public static void Step()
        {
            frame++;
            Time.time += step;
            foreach (MonoBehaviour behaviour in Running(false))
            {
                behaviour.started = true;
                Call(behaviour, "Start");
            }
            foreach (MonoBehaviour behaviour in Running(true))
            {
                Call(behaviour, "FixedUpdate");
            }
            PhysicsStep();
            Resume(true);
            foreach (MonoBehaviour behaviour in Running(true))
            {
                Call(behaviour, "Update");
            }
            Resume(false);
            DestroyPending();
        }

        static IEnumerable<MonoBehaviour> Running(bool started)
        {
            return All<MonoBehaviour>().Where(b => b.awoken && b.started == started && b.enabled).ToList()
                .Where(b => b && b.gameObject.activeInHierarchy);
        }

        internal static List<T> All<T>() where T : Component
        {
            return objects.Where(o => o.inScene && o.activeInHierarchy).SelectMany(o => o.components.OfType<T>()).Where(c => c).ToList();
        }

        static void Call(MonoBehaviour behaviour, string name, params object[] args)
        {
            Type type = behaviour.GetType();
            if (!methods.TryGetValue((type, name), out MethodInfo method))
            {
                for (Type t = type; method == null && t != typeof(MonoBehaviour); t = t.BaseType)
                {
                    method = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(m => m.Name == name && m.GetParameters().Length == args.Length);
                }
                methods[(type, name)] = method;
            }
            try
            {
                method?.Invoke(behaviour, args);
            }
            catch (TargetInvocationException e)
            {
                Log(e.InnerException);
            }
        }

        static void Log(Exception e)
        {
            errors.Add(e);
            Console.Error.WriteLine(e);
        }

        internal static void Added(Component component)
        {
            foreach (FieldInfo field in SerializedFields(component.GetType()))
            {
                // Unity's serializer never leaves a list or an array null.
                Type type = field.FieldType;
                if (field.GetValue(component) == null && (type.IsArray || type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)))
                {
                    field.SetValue(component, type.IsArray ? Array.CreateInstance(type.GetElementType(), 0) : Activator.CreateInstance(type));
                }
            }
            if (component is MonoBehaviour behaviour)
            {
                AwakeAll(behaviour.gameObject);
            }
        }

        internal static void AwakeAll(GameObject gameObject)
        {
            if (gameObject.inScene)
            {
                foreach (MonoBehaviour behaviour in gameObject.GetComponentsInChildren<MonoBehaviour>())
                {
                    if (!behaviour.awoken)
                    {
                        behaviour.awoken = true;
                        Call(behaviour, "Awake");
                    }
                }
            }
        }

        static IEnumerable<FieldInfo> SerializedFields(Type type)
        {
            for (Type t = type; t != typeof(Component) && t != typeof(Behaviour) && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                foreach (FieldInfo field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if ((field.IsPublic || field.IsDefined(typeof(SerializeField))) && !field.IsInitOnly && !typeof(Delegate).IsAssignableFrom(field.FieldType))
                    {
                        yield return field;
                    }
                }
            }
        }

        // Copies as Unity does: the clone gets its own lists, and references into the original's
        // hierarchy point at the clone's parts. Private fields keep their initial values.
        internal static GameObject Clone(GameObject original, Vector3 position, Quaternion rotation)
        {
            Dictionary<Object, Object> map = new Dictionary<Object, Object>();
            List<Component> originals = new List<Component>();
            GameObject clone = CloneTree(original, null, map, originals);
            clone.name = original.name + "(Clone)";
            foreach (Component component in originals)
            {
                foreach (FieldInfo field in SerializedFields(component.GetType()))
                {
                    field.SetValue(map[component], Remap(field.GetValue(component), map));
                }
            }
            clone.transform.position = position;
            clone.transform.rotation = rotation;
            AwakeAll(clone);
            return clone;
        }

        static GameObject CloneTree(GameObject original, Transform parent, Dictionary<Object, Object> map, List<Component> originals)
        {
            GameObject clone = new GameObject(original.name) { tag = original.tag, layer = original.layer, activeSelf = original.activeSelf };
            clone.transform.localPosition = original.transform.localPosition;
            clone.transform.localRotation = original.transform.localRotation;
            clone.transform.localScale = original.transform.localScale;
            clone.transform.parent = parent;
            parent?.children.Add(clone.transform);
            map[original] = clone;
            map[original.transform] = clone.transform;
            foreach (Component component in original.components.Where(c => !(c is Transform)))
            {
                Component copy = (Component)Activator.CreateInstance(component.GetType(), true);
                clone.Attach(copy);
                map[component] = copy;
                originals.Add(component);
            }
            foreach (Transform child in original.transform.children)
            {
                CloneTree(child.gameObject, clone.transform, map, originals);
            }
            return clone;
        }

        static object Remap(object value, Dictionary<Object, Object> map)
        {
            if (value is Object obj)
            {
                return map.TryGetValue(obj, out Object mapped) ? mapped : obj;
            }
            if (value is Array array)
            {
                Array copy = Array.CreateInstance(array.GetType().GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++)
                {
                    copy.SetValue(Remap(array.GetValue(i), map), i);
                }
                return copy;
            }
            if (value is IList list && value.GetType().IsGenericType)
            {
                IList copy = (IList)Activator.CreateInstance(value.GetType());
                foreach (object item in list)
                {
                    copy.Add(Remap(item, map));
                }
                return copy;
            }
            // Any other reference, such as an instance of a plain serializable class, stays shared
            // with the original here. Unity's Instantiate gives the clone its own copy.
            return value;
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            Coroutine coroutine = new Coroutine(owner, routine);
            coroutines.Add(coroutine);
            Advance(coroutine);
            return coroutine;
        }

        static void Advance(Coroutine coroutine)
        {
            try
            {
                coroutine.Advance();
            }
            catch (Exception e)
            {
                coroutine.stopped = true;
                Log(e);
            }
        }

        // Coroutines stop with their object; each resumes once a frame at most.
        static void Resume(bool fixedStep)
        {
            coroutines.RemoveAll(c => c.stopped || c.routines.Count == 0 || !c.owner || !c.owner.gameObject.activeInHierarchy);
            foreach (Coroutine coroutine in coroutines.ToArray())
            {
                if (!coroutine.stopped && coroutine.fixedStep == fixedStep && coroutine.frame < frame && coroutine.until <= Time.time && coroutine.owner)
                {
                    Advance(coroutine);
                }
            }
        }

        static void PhysicsStep()
        {
            foreach (Rigidbody body in All<Rigidbody>())
            {
                body.transform.position += body.velocity * Time.fixedDeltaTime;
                body.velocity *= MathF.Max(0, 1 - body.drag * Time.fixedDeltaTime);
            }
            // A trigger touches the solid colliders of other hierarchies.
            List<Collider> colliders = All<Collider>();
            HashSet<(Collider, Collider)> touching = new HashSet<(Collider, Collider)>();
            // Unlike Unity, no Rigidbody is needed for a trigger contact, and two triggers never
            // touch each other. Unity needs a Rigidbody on one side and also reports
            // trigger-to-trigger contacts. OnTriggerStay is never sent here; Unity sends it every
            // physics step.
            foreach (Collider trigger in colliders.Where(c => c.isTrigger))
            {
                foreach (Collider other in colliders.Where(c => !c.isTrigger && c.transform.root != trigger.transform.root))
                {
                    if (Vector3.Distance(trigger.transform.position, other.transform.position) <= trigger.radius + other.radius)
                    {
                        touching.Add((trigger, other));
                    }
                }
            }
            // A destroyed or inactive collider leaves without a message, as in Unity.
            foreach ((Collider trigger, Collider other) in contacts.Where(p => !touching.Contains(p) && colliders.Contains(p.Item1) && colliders.Contains(p.Item2)).ToList())
            {
                Send(trigger, "OnTriggerExit", other);
            }
            foreach ((Collider trigger, Collider other) in touching.Where(p => !contacts.Contains(p)).ToList())
            {
                Send(trigger, "OnTriggerEnter", other);
            }
            contacts = touching;
        }

        static void Send(Collider trigger, string message, Collider other)
        {
            // Only the trigger's own object hears the message here; Unity also sends
            // OnTriggerEnter and OnTriggerExit to the other collider's object.
            foreach (MonoBehaviour behaviour in trigger.gameObject.components.OfType<MonoBehaviour>().ToList())
            {
                Call(behaviour, message, other);
            }
        }

        internal static void Destroy(Object obj)
        {
            if (obj && !pendingDestroys.Contains(obj))
            {
                pendingDestroys.Add(obj);
            }
        }

        static void DestroyPending()
        {
            while (pendingDestroys.Count > 0)
            {
                Object obj = pendingDestroys[0];
                pendingDestroys.RemoveAt(0);
                if (obj is GameObject gameObject)
                {
                    DestroyTree(gameObject);
                    gameObject.transform.parent?.children.Remove(gameObject.transform);
                }
                else if (obj is Component component && obj)
                {
                    DestroyComponent(component);
                    component.destroyed = true;
                    component.gameObject.components.Remove(component);
                }
            }
        }

        // Every behaviour of the hierarchy hears OnDestroy before any of its parts is gone.
        static void DestroyTree(GameObject gameObject)
        {
            List<Component> components = gameObject.GetComponentsInChildren<Component>(true).ToList();
            foreach (Component component in components)
            {
                DestroyComponent(component);
            }
            foreach (Component component in components)
            {
                component.destroyed = true;
                component.gameObject.destroyed = true;
                objects.Remove(component.gameObject);
            }
        }

        static void DestroyComponent(Component component)
        {
            if (component is MonoBehaviour behaviour && behaviour.awoken && !behaviour.destroyed)
            {
                Call(behaviour, "OnDestroy");
            }
        }
    }
}
