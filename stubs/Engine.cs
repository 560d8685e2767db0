// A stand-in for the Unity engine (objects, components and the player loop), not Unity itself:
// no rendering, no real input devices, no asset loading. Only the members HexGame calls.
using System.Collections;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public string name { get; set; }

        /// <summary>Clones a GameObject with copies of its components.</summary>
        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation,
            Transform parent)
        {
            // Components are copied shallowly and the original's children are not cloned, unlike
            // Unity, which instantiates the whole hierarchy.
            var clone = new GameObject(original.name);
            foreach (var component in original.Components.Skip(1))
            {
                clone.Add(component.Clone());
            }

            clone.transform.position = position;
            clone.transform.SetParent(parent);
            return clone;
        }
    }

    public class ScriptableObject : Object
    {
    }

    public class GameObject : Object
    {
        internal readonly List<Component> Components = new();

        public GameObject(string name = null)
        {
            this.name = name;
            AddComponent<Transform>();
        }

        public Transform transform => (Transform)Components[0];

        public bool activeSelf { get; private set; } = true;

        /// <summary>
        /// Only the flag changes: an inactive object's behaviours still get Update and coroutine
        /// steps, unlike Unity, which stops both.
        /// </summary>
        public void SetActive(bool value) => activeSelf = value;

        public T AddComponent<T>() where T : Component, new() => Add(new T());

        internal T Add<T>(T component) where T : Component
        {
            component.gameObject = this;
            Components.Add(component);
            if (component is MonoBehaviour behaviour)
            {
                Engine.Behaviours.Add(behaviour);
            }

            return component;
        }

        public T GetComponent<T>() => Components.OfType<T>().FirstOrDefault();

        public T GetComponentInChildren<T>() where T : class =>
            GetComponent<T>() ?? transform.Select(child => child.gameObject.GetComponentInChildren<T>())
                .FirstOrDefault(found => found != null);
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform => gameObject.transform;

        internal Component Clone() => (Component)MemberwiseClone();
    }

    public class Transform : Component, IEnumerable<Transform>
    {
        private readonly List<Transform> m_children = new();

        /// <summary>
        /// Each transform stores its own position, which does not follow its parent, unlike Unity's
        /// world position.
        /// </summary>
        public Vector3 position { get; set; }

        /// <summary>
        /// Adds the transform to the new parent without leaving the old one, and null does nothing,
        /// unlike Unity, which moves the transform.
        /// </summary>
        public void SetParent(Transform parent) => parent?.m_children.Add(this);

        public IEnumerator<Transform> GetEnumerator() => m_children.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class MonoBehaviour : Component
    {
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var coroutine = new Coroutine(routine);
            if (coroutine.Step())
            {
                Engine.Coroutines.Add(coroutine);
            }

            return coroutine;
        }

        public void StopCoroutine(Coroutine routine) => Engine.Coroutines.Remove(routine);
    }

    public class Coroutine
    {
        private readonly IEnumerator m_routine;
        private float m_resumeAt;

        internal Coroutine(IEnumerator routine) => m_routine = routine;

        internal bool Due => Engine.Clock > m_resumeAt;

        /// <summary>Runs to the next yield: null waits a frame, WaitForSeconds its game time.</summary>
        internal bool Step()
        {
            if (!m_routine.MoveNext())
            {
                return false;
            }

            m_resumeAt = Engine.Clock + (m_routine.Current is WaitForSeconds wait ? wait.Seconds : 0);
            return true;
        }
    }

    public class WaitForSeconds
    {
        internal readonly float Seconds;

        public WaitForSeconds(float seconds) => Seconds = seconds;
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; }
    }

    /// <summary>
    /// The host's player loop: once the scene's fields are set, Start calls Awake then Start on every
    /// behaviour; Frame sets the frame time, calls Update and steps the coroutines that are due.
    /// Events records what was played or triggered.
    /// </summary>
    public static class Engine
    {
        internal static readonly List<MonoBehaviour> Behaviours = new();
        internal static readonly List<Coroutine> Coroutines = new();
        public static readonly List<string> Events = new();
        internal static float Clock;

        public static void Reset()
        {
            Behaviours.Clear();
            Coroutines.Clear();
            Events.Clear();
            Clock = 0;
        }

        public static void Start()
        {
            Call("Awake");
            Call("Start");
        }

        public static void Frame(float deltaTime)
        {
            Time.deltaTime = deltaTime;
            Clock += deltaTime;
            Call("Update");
            foreach (var coroutine in Coroutines.ToList())
            {
                if (Coroutines.Contains(coroutine) && coroutine.Due && !coroutine.Step())
                {
                    Coroutines.Remove(coroutine);
                }
            }
        }

        private static void Call(string method)
        {
            foreach (var behaviour in Behaviours.ToList())
            {
                behaviour.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                    ?.Invoke(behaviour, null);
            }
        }
    }

    public class AudioSource : Component
    {
        /// <summary>
        /// Like ParticleSystem.Play and Animator.SetTrigger below, this only records a line in
        /// Engine.Events and plays nothing.
        /// </summary>
        public void Play() => Engine.Events.Add(gameObject.name + " played");
    }

    public class ParticleSystem : Component
    {
        public void Play() => Engine.Events.Add(gameObject.name + " played");
    }

    public class Animator : Component
    {
        public void SetTrigger(string name) => Engine.Events.Add($"{gameObject.name} triggered {name}");
    }

    /// <summary>An orthographic camera: orthographicSize is half the world height of pixelHeight.</summary>
    public class Camera : Component
    {
        public static Camera main;
        public float orthographicSize = 5;
        public int pixelWidth = 1;
        public int pixelHeight = 1;

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            float unitsPerPixel = 2 * orthographicSize / pixelHeight;
            // z is returned as given, whereas Unity takes it as a distance from the camera.
            return new Vector3(transform.position.x + (position.x - pixelWidth / 2f) * unitsPerPixel,
                transform.position.y + (position.y - pixelHeight / 2f) * unitsPerPixel, position.z);
        }
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);

        public static void LogWarning(object message) => Console.WriteLine("Warning: " + message);
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute
    {
    }

    public class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header)
        {
        }
    }

    public class MinAttribute : Attribute
    {
        public MinAttribute(float min)
        {
        }
    }

    public class ContextMenu : Attribute
    {
        public ContextMenu(string itemName)
        {
        }
    }
}
