// Stand-in for the Unity engine (UnityEngine, UnityEngine.SceneManagement, TMPro): not Unity. It holds the members
// that src/ calls and that the host's part in example/ needs, and runs Unity's frame loop, a plain physics step and
// Instantiate in Unity's order. Engine is the host's handle on it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

#pragma warning disable CS0660, CS0661 // == compares as Unity's does: a destroyed object equals null
namespace UnityEngine
{
    public class Object
    {
        public string name;
        internal bool destroyed, kept;

        static bool Alive(Object o) => o is not null && !o.destroyed;
        public static bool operator ==(Object a, Object b) => Alive(a) ? ReferenceEquals(a, b) : !Alive(b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => Alive(o);

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            var map = new Dictionary<Object, Object>();
            var copy = Copy(original is Component c ? c.gameObject : original as GameObject, map);
            foreach (var k in map.Values.OfType<Component>()) k.Remap(map);
            copy.transform.position = position;
            copy.transform.rotation = rotation;
            foreach (var t in copy.transform.Tree()) Engine.Wake(t.gameObject);
            return (T)map[original];
        }

        static GameObject Copy(GameObject g, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(g.name) { active = g.active };
            map[g] = copy;
            map[g.transform] = copy.transform;
            copy.transform.localPosition = g.transform.localPosition;
            copy.transform.localRotation = g.transform.localRotation;
            // MemberwiseClone copies every field, including private and non-serialized ones, and
            // the copy shares the original's lists, arrays and other reference fields that are not
            // Objects. Unity's Instantiate copies only serialized fields and gives a copy its own
            // serialized lists.
            foreach (var k in g.components.Skip(1)) map[k] = copy.Add((Component)k.MemberwiseClone());
            foreach (var child in g.transform.children) Copy(child.gameObject, map).transform.Attach(copy.transform);
            return copy;
        }

        public static void Destroy(Object obj, float t = 0f) => Engine.doomed.Add((obj, Time.time + t));

        public static T FindAnyObjectByType<T>() where T : Object => Engine.All<T>().FirstOrDefault();

        public static void DontDestroyOnLoad(GameObject target) => target.kept = true;
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new();
        internal bool active = true;

        public GameObject(string name)
        {
            this.name = name;
            Add(new Transform());
            Engine.objects.Add(this);
        }

        public Transform transform => (Transform)components[0];
        public bool activeInHierarchy => active && (transform.parent is null || transform.parent.gameObject.activeInHierarchy);
        public void SetActive(bool value) => active = value;
        public T AddComponent<T>() where T : Component, new() => (T)Add(new T());
        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
        /// <summary>
        /// Here the name is compared as a whole. Unity reads a name that contains '/' as a path
        /// through the hierarchy.
        /// </summary>
        public static GameObject Find(string name) => Engine.objects.Find(g => g.name == name && g.activeInHierarchy);

        internal Component Add(Component c)
        {
            c.gameObject = this;
            components.Add(c);
            return c;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public T GetComponent<T>() => gameObject.GetComponent<T>();

        public T[] GetComponentsInChildren<T>() =>
            transform.Tree().Where(t => t.gameObject.activeInHierarchy).SelectMany(t => t.gameObject.components.OfType<T>()).ToArray();

        // A copy's fields that point into the original point to the matching copies.
        internal void Remap(Dictionary<Object, Object> map)
        {
            for (var type = GetType(); type != typeof(Component); type = type.BaseType)
                foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (field.GetValue(this) is Object o && map.TryGetValue(o, out var copy)) field.SetValue(this, copy);
        }
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awake, started;

        public void StartCoroutine(IEnumerator routine)
        {
            var r = new Routine { owner = this, steps = routine };
            if (r.Step()) Engine.routines.Add(r);
        }
    }

    class Routine
    {
        public MonoBehaviour owner;
        public IEnumerator steps;
        public float until;
        public int frame;

        public bool Step()
        {
            frame = Time.frameCount;
            if (!steps.MoveNext()) return false;
            until = steps.Current is WaitForSeconds w ? Time.time + w.seconds : 0f;
            return true;
        }
    }

    public class WaitForSeconds
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) => this.seconds = seconds;
    }

    public class Transform : Component
    {
        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;
        internal Transform parent;
        internal readonly List<Transform> children = new();

        public Vector3 position
        {
            // This stub has no scale, so a parent's scale plays no part in the position. In Unity,
            // it does.
            get => parent is null ? localPosition : parent.position + parent.rotation * localPosition;
            set => localPosition = parent is null ? value : Quaternion.Inverse(parent.rotation) * (value - parent.position);
        }

        public Quaternion rotation
        {
            get => parent is null ? localRotation : parent.rotation * localRotation;
            set => localRotation = parent is null ? value : Quaternion.Inverse(parent.rotation) * value;
        }

        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
        public Vector3 forward { get => rotation * Vector3.forward; set => rotation = Quaternion.LookRotation(value, Vector3.up); }

        public void SetParent(Transform p)
        {
            var (pos, rot) = (position, rotation);
            Attach(p);
            position = pos;
            rotation = rot;
        }

        internal void Attach(Transform p)
        {
            parent?.children.Remove(this);
            parent = p;
            p?.children.Add(this);
        }

        internal IEnumerable<Transform> Tree() => children.ToArray().SelectMany(c => c.Tree()).Prepend(this);
    }

    public class Rigidbody : Component
    {
        public Vector3 velocity;
        internal Vector3 force;
        public Vector3 position { get => transform.position; set => transform.position = value; }
        public Quaternion rotation { get => transform.rotation; set => transform.rotation = value; }
        public void AddForce(Vector3 f) => force += f;
        public void MovePosition(Vector3 p) => position = p;
        public void MoveRotation(Quaternion q) => rotation = q;
    }

    // A sphere around the object's position.
    public class Collider : Component
    {
        public float radius = 0.5f;
        public bool isTrigger;

        internal Rigidbody Body
        {
            get
            {
                for (var t = transform; t is not null; t = t.parent)
                    if (t.GetComponent<Rigidbody>() is { } body) return body;
                return null;
            }
        }
    }

    public class Collision
    {
        public Collider collider;
    }

    // A perspective camera over pixelWidth x pixelHeight pixels, looking along its forward.
    public class Camera : Behaviour
    {
        public float fieldOfView = 60f;
        public int pixelWidth = 800, pixelHeight = 600;

        /// <summary>
        /// Here the first camera on any active object counts, enabled or not. Unity's Camera.main
        /// takes the first enabled camera tagged MainCamera.
        /// </summary>
        public static Camera main => Engine.All<Camera>().FirstOrDefault();

        public Ray ScreenPointToRay(Vector3 pos)
        {
            float tan = MathF.Tan(fieldOfView * MathF.PI / 360f);
            var local = new Vector3((pos.x / pixelWidth * 2f - 1f) * tan * pixelWidth / pixelHeight, (pos.y / pixelHeight * 2f - 1f) * tan, 1f);
            // The ray starts at the camera's position here. Unity's starts on the near clip plane.
            return new Ray(transform.position, transform.rotation * local);
        }
    }

    public class Light : Behaviour
    {
        public float intensity = 1f;
    }

    public class Canvas : Behaviour
    {
    }

    public class Animator : Behaviour
    {
        public readonly Dictionary<string, bool> bools = new();
        readonly Dictionary<string, float> floats = new();
        /// <summary>
        /// Any name is stored here and read back, and an unknown name reads as false with no
        /// message. Unity's Animator ignores a parameter the controller does not define and logs a
        /// warning.
        /// </summary>
        public void SetBool(string name, bool value) => bools[name] = value;
        public bool GetBool(string name) => bools.GetValueOrDefault(name);
        public void SetFloat(string name, float value) => floats[name] = value;
        public float GetFloat(string name) => floats.GetValueOrDefault(name);
    }

    public class Renderer : Component
    {
        public Material material;
    }

    public class LineRenderer : Renderer
    {
        Vector3[] points = new Vector3[0];
        public int positionCount { get => points.Length; set => Array.Resize(ref points, value); }
        public void SetPosition(int index, Vector3 position) => points[index] = position;
        public Vector3 GetPosition(int index) => points[index];
    }

    public class Material
    {
        public readonly Dictionary<string, object> values = new();
        public void SetFloat(string name, float value) => values[name] = value;
        public void SetFloat(int nameID, float value) => values[Shader.names[nameID]] = value;
        public void SetVector(int nameID, Vector4 value) => values[Shader.names[nameID]] = value;
    }

    public static class Shader
    {
        internal static readonly List<string> names = new();

        public static int PropertyToID(string name)
        {
            if (!names.Contains(name)) names.Add(name);
            return names.IndexOf(name);
        }
    }

    public enum KeyCode { Space, A, D, E, F1, R, S, W, Escape, Mouse0, Mouse1 }

    public static class Input
    {
        static HashSet<KeyCode> held = new(), before = new();
        public static Vector3 mousePosition;
        public static bool GetKey(KeyCode key) => held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => held.Contains(key) && !before.Contains(key);
        public static bool GetKeyUp(KeyCode key) => !held.Contains(key) && before.Contains(key);

        // The host: the keys held during the coming frame.
        public static void Hold(IEnumerable<KeyCode> keys) => (before, held) = (held, new HashSet<KeyCode>(keys));
    }

    public static class Time
    {
        public static float deltaTime, time, unscaledDeltaTime, timeScale = 1f, fixedDeltaTime = 0.02f;
        public static int frameCount;
    }

    public static class Application
    {
        public static int targetFrameRate;
        public static bool quit;
        public static void Quit() => quit = true;
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
    }

    public class SerializeField : Attribute
    {
    }

    public class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header)
        {
        }
    }

    // The host's handle: the objects of the scene, one frame in Unity's order, and the end of a frame.
    public static class Engine
    {
        public static readonly List<GameObject> objects = new();
        internal static readonly List<(Object obj, float due)> doomed = new();
        internal static readonly List<Routine> routines = new();
        static readonly HashSet<(Collider, Collider)> touching = new();
        static readonly Dictionary<(Type, string), MethodInfo> methods = new();
        static float unsimulated;

        // Prefabs are assets: out of the scene, they get no messages.
        public static void Asset(GameObject prefab)
        {
            foreach (var t in prefab.transform.Tree()) objects.Remove(t.gameObject);
        }

        public static void Frame(float dt)
        {
            Time.frameCount++;
            Time.unscaledDeltaTime = dt;
            foreach (var g in objects.ToArray()) Wake(g);
            foreach (var m in objects.ToArray().SelectMany(Live))
                if (m.awake && !m.started && m.enabled)
                {
                    m.started = true;
                    Call(m, "Start");
                }

            Time.deltaTime = Time.fixedDeltaTime;
            for (unsimulated += dt * Time.timeScale; unsimulated >= Time.fixedDeltaTime; unsimulated -= Time.fixedDeltaTime)
            {
                Send("FixedUpdate");
                Step(Time.fixedDeltaTime);
            }

            Time.deltaTime = dt * Time.timeScale;
            Time.time += Time.deltaTime;
            Send("Update");
            foreach (var r in routines.ToArray())
                if (r.owner.destroyed || r.frame < Time.frameCount && Time.time >= r.until && !r.Step()) routines.Remove(r);
            Send("LateUpdate");
            EndFrame();
        }

        // Destroys what is due, then builds the scene asked for by SceneManager.LoadScene, if any.
        public static void EndFrame()
        {
            foreach (var d in doomed.ToArray())
                if (Time.time >= d.due && doomed.Remove(d)) Kill(d.obj);
            if (SceneManager.next < 0) return;
            foreach (var g in objects.ToArray())
                if (g.transform.parent is null && !g.kept) Kill(g);
            SceneManager.current = SceneManager.next;
            SceneManager.next = -1;
            SceneManager.scenes[SceneManager.current]();
        }

        internal static T[] All<T>() => objects.Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<T>()).ToArray();

        internal static void Wake(GameObject g)
        {
            foreach (var m in Live(g))
                if (!m.awake)
                {
                    m.awake = true;
                    Call(m, "Awake");
                }
        }

        static MonoBehaviour[] Live(GameObject g) => g.activeInHierarchy ? g.components.OfType<MonoBehaviour>().ToArray() : new MonoBehaviour[0];

        static void Send(string message)
        {
            foreach (var m in objects.ToArray().SelectMany(Live))
                if (m.started && m.enabled) Call(m, message);
        }

        static void Call(MonoBehaviour m, string message, params object[] args)
        {
            var key = (m.GetType(), message);
            if (!methods.TryGetValue(key, out var method))
                methods[key] = method = m.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            try
            {
                method?.Invoke(m, args);
            }
            catch (TargetInvocationException e)
            {
                Console.WriteLine(e.InnerException); // as Unity's console: logged, and the frame goes on
            }
        }

        static void Kill(Object o)
        {
            if (o.destroyed) return;
            o.destroyed = true;
            if (o is Component c)
            {
                c.gameObject.components.Remove(c);
                return;
            }
            var g = (GameObject)o;
            objects.Remove(g);
            g.transform.parent?.children.Remove(g.transform);
            foreach (var k in g.components) k.destroyed = true;
            foreach (var t in g.transform.children.ToArray()) Kill(t.gameObject);
        }

        // Forces and velocities, no gravity and no collision response; overlapping spheres send their messages.
        static void Step(float dt)
        {
            foreach (var body in All<Rigidbody>())
            {
                body.velocity += body.force * dt;
                body.force = Vector3.zero;
                body.position += body.velocity * dt;
            }
            var colliders = All<Collider>();
            var bodies = colliders.Select(c => c.Body).ToArray();
            for (int i = 0; i < colliders.Length; i++)
                for (int j = i + 1; j < colliders.Length; j++)
                {
                    Collider a = colliders[i], b = colliders[j];
                    if (bodies[i] == bodies[j]) continue;
                    if (Vector3.Distance(a.transform.position, b.transform.position) >= a.radius + b.radius)
                        touching.Remove((a, b));
                    else if (a.isTrigger || b.isTrigger)
                    {
                        // Here any overlapping pair that includes a trigger gets the messages,
                        // even with no Rigidbody on either side, and nothing is sent when they
                        // part. Unity needs a Rigidbody on one side and sends OnTriggerExit when
                        // they part.
                        if (touching.Add((a, b))) Touch(a, b, "OnTriggerEnter", false);
                        Touch(a, b, "OnTriggerStay", false);
                    }
                    else Touch(a, b, "OnCollisionStay", true);
                }
        }

        static void Touch(Collider a, Collider b, string message, bool collision)
        {
            foreach (var (self, other) in new[] { (a, b), (b, a) })
                foreach (var g in new[] { self.gameObject, self.Body?.gameObject }.Where(g => g != null).Distinct())
                    foreach (var m in Live(g))
                        if (m.started) Call(m, message, collision ? new Collision { collider = other } : other);
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        // Unity's build settings: the host fills them.
        public static Action[] scenes;
        public static int current = -1;
        internal static int next = -1;

        public static void LoadScene(int sceneBuildIndex) => next = sceneBuildIndex;
    }
}

namespace TMPro
{
    public class TextMeshProUGUI : UnityEngine.Component
    {
        public string text;
    }
}
