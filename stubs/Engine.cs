// Stand-in for the Unity engine (UnityEngine), written from what src/ calls. Several players run in
// one process, one World each; a frame steps every world in turn and calls the lifecycle methods by
// name. The physics step is plain: explicit Euler, inertia taken as the mass, no gravity and no
// collisions. Leaves out rendering, scenes, assets, scale, layers and all src/ does not call.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.InputSystem;

namespace UnityEngine
{
    /// <summary>One player's engine: its objects, keyboard and last GUI screen.</summary>
    public class World
    {
        public static readonly List<World> All = new List<World>();
        public static World Current;
        /// <summary>Raised after every world has stepped; the Netcode stand-in replicates here.</summary>
        public static event Action FrameEnded;

        public readonly string Name;
        public readonly Keyboard Keyboard = new Keyboard();
        /// <summary>What the last OnGUI pass drew, one control a line.</summary>
        public List<string> Screen { get; private set; } = new List<string>();
        /// <summary>Button labels clicked in the next OnGUI pass.</summary>
        public readonly List<string> Clicks = new List<string>();
        /// <summary>Becomes the value of the next editable text field drawn.</summary>
        public string TypedText;
        internal readonly List<GameObject> objects = new List<GameObject>();
        readonly HashSet<MonoBehaviour> started = new HashSet<MonoBehaviour>();

        public World(string name)
        {
            Name = name;
            All.Add(this);
            Current = this;
        }

        public IEnumerable<GameObject> Objects => objects.Where(o => o.Active).ToList();

        internal IEnumerable<Component> Components => Objects.SelectMany(o => o.components);

        internal T Find<T>() => Components.OfType<T>().FirstOrDefault();

        public static void Frame()
        {
            foreach (World world in All.ToList())
            {
                world.Step();
            }
            FrameEnded?.Invoke();
        }

        void Step()
        {
            Current = this;
            Time.deltaTime = Time.fixedDeltaTime = 0.02f;
            var behaviours = Components.OfType<MonoBehaviour>().ToList();
            foreach (MonoBehaviour b in behaviours.Where(started.Add).ToList())
            {
                Call(b, "Start");
            }
            Each(behaviours, "FixedUpdate");
            foreach (Rigidbody body in Components.OfType<Rigidbody>())
            {
                body.Step(Time.fixedDeltaTime);
            }
            Each(behaviours, "Update");
            Each(behaviours, "LateUpdate");
            Screen = new List<string>();
            GUI.enabled = true;
            Each(behaviours, "OnGUI");
            Clicks.Clear();
        }

        static void Each(List<MonoBehaviour> behaviours, string method) => behaviours.ForEach(b => Call(b, method));

        /// <summary>Calls a lifecycle method by name, private or inherited, as Unity does; an exception is logged.</summary>
        internal static void Call(MonoBehaviour b, string method)
        {
            if (b.gameObject.destroyed)
            {
                return;
            }
            for (Type t = b.GetType(); t != typeof(MonoBehaviour); t = t.BaseType)
            {
                MethodInfo m = t.GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic |
                    BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (m != null)
                {
                    try { m.Invoke(b, null); }
                    catch (TargetInvocationException e) { Debug.LogError(e.InnerException); }
                    return;
                }
            }
        }

        /// <summary>Runs an action with this world current.</summary>
        internal void Do(Action action)
        {
            World previous = Current;
            Current = this;
            try { action(); }
            finally { Current = previous; }
        }
    }

    public class Object
    {
        public static T FindFirstObjectByType<T>() where T : Object => World.Current?.Find<T>();
    }

    public sealed class GameObject : Object
    {
        public string name;
        public readonly Transform transform;
        public bool activeSelf { get; private set; } = true;
        internal readonly List<Component> components = new List<Component>();
        internal readonly World world;
        internal bool destroyed;

        public GameObject(string name)
        {
            this.name = name;
            world = World.Current;
            world.objects.Add(this);
            transform = (Transform)Add(typeof(Transform), false);
        }

        internal bool Active => !destroyed && activeSelf && (transform.parent == null || transform.parent.gameObject.Active);

        /// <summary>This object and all below it.</summary>
        internal IEnumerable<GameObject> Tree => transform.children.SelectMany(c => c.gameObject.Tree).Prepend(this);

        internal IEnumerable<Component> TreeComponents => Tree.SelectMany(o => o.components);

        public static GameObject Find(string name) => World.Current?.Objects.FirstOrDefault(o => o.name == name);

        public void SetActive(bool value) => activeSelf = value;

        public T AddComponent<T>() where T : Component => (T)Add(typeof(T), true);

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public T[] GetComponents<T>() => components.OfType<T>().ToArray();

        internal Component Add(Type type, bool awake)
        {
            if (awake)
            {
                foreach (RequireComponent required in type.GetCustomAttributes(typeof(RequireComponent), true))
                {
                    if (!components.Any(required.type.IsInstanceOfType)) Add(required.type, true);
                }
            }
            var component = (Component)Activator.CreateInstance(type);
            component.gameObject = this;
            components.Add(component);
            if (awake && component is MonoBehaviour b) World.Call(b, "Awake");
            return component;
        }

        /// <summary>Copies this object, its serialized fields and its children into the current world, then wakes the copy.</summary>
        internal static GameObject Instantiate(GameObject original)
        {
            GameObject copy = original.CloneTree(null);
            foreach (MonoBehaviour b in copy.TreeComponents.OfType<MonoBehaviour>().ToList())
            {
                World.Call(b, "Awake");
            }
            return copy;
        }

        GameObject CloneTree(Transform parent)
        {
            var copy = new GameObject(name);
            copy.transform.SetParent(parent, false);
            copy.transform.localPosition = transform.localPosition;
            copy.transform.localRotation = transform.localRotation;
            foreach (Component c in components.Skip(1))
            {
                Component clone = copy.Add(c.GetType(), false);
                for (Type t = c.GetType(); t != typeof(Component); t = t.BaseType)
                {
                    foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                                 .Where(f => !f.IsInitOnly && (f.IsPublic || f.IsDefined(typeof(SerializeField)))))
                    {
                        f.SetValue(clone, f.GetValue(c));
                    }
                }
            }
            foreach (Transform child in transform.children)
            {
                child.gameObject.CloneTree(copy.transform);
            }
            return copy;
        }

        internal void Destroy()
        {
            foreach (GameObject o in Tree.ToList())
            {
                o.destroyed = true;
                o.world.objects.Remove(o);
            }
            transform.SetParent(null, false);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public T GetComponent<T>() => gameObject.GetComponent<T>();

        public T GetComponentInParent<T>()
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                T found = t.gameObject.GetComponent<T>();
                if (found != null) return found;
            }
            return default;
        }

        public T GetComponentInChildren<T>() => gameObject.Tree.Select(o => o.GetComponent<T>()).FirstOrDefault(c => c != null);
    }

    public class MonoBehaviour : Component { }

    public class ScriptableObject : Object { }

    public class Texture2D : Object { }

    public class Transform : Component
    {
        public Transform parent { get; private set; }
        internal readonly List<Transform> children = new List<Transform>();
        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;

        public Vector3 position
        {
            get => parent == null ? localPosition : parent.position + parent.rotation * localPosition;
            set => localPosition = parent == null ? value : Quaternion.Inverse(parent.rotation) * (value - parent.position);
        }

        public Quaternion rotation
        {
            get => parent == null ? localRotation : parent.rotation * localRotation;
            set => localRotation = parent == null ? value : Quaternion.Inverse(parent.rotation) * value;
        }

        public Vector3 forward => rotation * Vector3.forward;

        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            Vector3 p = position;
            Quaternion r = rotation;
            parent?.children.Remove(this);
            parent = newParent;
            newParent?.children.Add(this);
            if (worldPositionStays)
            {
                position = p;
                rotation = r;
            }
        }
    }

    public static class Time
    {
        public static float deltaTime = 0.02f;
        public static float fixedDeltaTime = 0.02f;
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine($"[{World.Current?.Name}] {message}");
        public static void LogError(object message) => Log("ERROR " + message);
    }

    public enum ForceMode { Force }

    public class Rigidbody : Component
    {
        public float mass = 1f;
        public bool isKinematic;
        public Vector3 linearVelocity;
        public Vector3 angularVelocity;
        Vector3 _force, _torque;

        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force) => _force += force;

        public void AddTorque(Vector3 torque, ForceMode mode = ForceMode.Force) => _torque += torque;

        public void AddForceAtPosition(Vector3 force, Vector3 position, ForceMode mode = ForceMode.Force)
        {
            _force += force;
            _torque += Vector3.Cross(position - transform.position, force);
        }

        public Vector3 GetPointVelocity(Vector3 worldPoint) =>
            linearVelocity + Vector3.Cross(angularVelocity, worldPoint - transform.position);

        internal void Step(float dt)
        {
            if (!isKinematic)
            {
                linearVelocity += _force / mass * dt;
                angularVelocity += _torque / mass * dt;
                transform.position += linearVelocity * dt;
                float degrees = angularVelocity.magnitude * dt * Mathf.Rad2Deg;
                if (degrees > 0f) transform.rotation = Quaternion.AngleAxis(degrees, angularVelocity) * transform.rotation;
            }
            _force = _torque = Vector3.zero;
        }
    }

    /// <summary>Moves its transform and stops it on flat ground at y = 0.</summary>
    public class CharacterController : Component
    {
        public bool isGrounded { get; private set; }

        public void Move(Vector3 motion)
        {
            Vector3 p = transform.position + motion;
            isGrounded = p.y <= 0f;
            if (isGrounded) p.y = 0f;
            transform.position = p;
        }
    }

    public class Animator : Component
    {
        readonly Dictionary<int, float> floats = new Dictionary<int, float>();

        public static int StringToHash(string name) => name.GetHashCode();

        public void SetFloat(int id, float value) => floats[id] = value;

        public float GetFloat(string name) => floats.GetValueOrDefault(StringToHash(name));
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class RequireComponent : Attribute
    {
        public readonly Type type;
        public RequireComponent(Type type) => this.type = type;
    }

    public class DisallowMultipleComponent : Attribute { }

    public class SerializeField : Attribute { }

    public class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header) { }
    }

    public class TooltipAttribute : Attribute
    {
        public TooltipAttribute(string tooltip) { }
    }

    public class RangeAttribute : Attribute
    {
        public RangeAttribute(float min, float max) { }
    }
}
