// A plain stand-in for the Unity engine, not the engine: only what the game's scripts, the example
// and the tests call, with a small frame loop (Engine) in place of the player's.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.Rendering;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
        public static Vector2 operator +(Vector2 a, Vector2 b) => new Vector2(a.x + b.x, a.y + b.y);
        public static Vector2 operator *(Vector2 v, float f) => new Vector2(v.x * f, v.y * f);
        public static implicit operator Vector3(Vector2 v) => new Vector3(v.x, v.y, 0);
        public static implicit operator Vector2(Vector3 v) => new Vector2(v.x, v.y);
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 zero => new Vector3(0, 0, 0);
        public static Vector3 one => new Vector3(1, 1, 1);
        public static Vector3 up => new Vector3(0, 1, 0);
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator *(Vector3 v, float f) => new Vector3(v.x * f, v.y * f, v.z * f);
    }

    /// <summary>Held as Euler angles; it turns vectors about z alone, as the game is 2D.</summary>
    public struct Quaternion
    {
        public Vector3 eulerAngles;
        public static Quaternion identity => default;
        public static Quaternion Euler(float x, float y, float z) => new Quaternion { eulerAngles = new Vector3(Wrap(x), Wrap(y), Wrap(z)) };
        public static Quaternion Euler(Vector3 euler) => Euler(euler.x, euler.y, euler.z);
        static float Wrap(float angle) => (angle % 360 + 360) % 360;
        public static Vector3 operator *(Quaternion q, Vector3 v)
        {
            double r = q.eulerAngles.z * Math.PI / 180;
            float c = (float)Math.Cos(r), s = (float)Math.Sin(r);
            return new Vector3(v.x * c - v.y * s, v.x * s + v.y * c, v.z);
        }
    }

    public enum Space { World, Self }
    public enum KeyCode { Return, Space, M }

    public class Object
    {
        public virtual string name { get; set; }
        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation, Transform parent = null) => Engine.Clone(original, position, rotation, parent);
        /// <summary>
        /// Only a GameObject is queued here: destroying a component leaves a null entry that Frame
        /// skips, whereas Unity removes that component from its object.
        /// </summary>
        public static void Destroy(Object obj, float t = 0) => Engine.destroys.Add((obj as GameObject, Time.time + t));
        public static T[] FindObjectsOfType<T>() => Engine.objects.Where(o => o.activeInHierarchy).SelectMany(o => o.components.OfType<T>()).ToArray();
    }

    public class GameObject : Object
    {
        public string tag = "Untagged";
        public bool activeSelf { get; private set; } = true;
        public Transform transform { get; }
        internal List<Component> components = new List<Component>();
        internal bool inScene => Engine.objects.Contains(this);

        /// <summary>Joins the running scene, as in Unity; Engine.Prefab takes a prefab out of it.</summary>
        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform { gameObject = this };
            Engine.objects.Add(this);
        }

        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        public void SetActive(bool value) => activeSelf = value;
        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
        public T AddComponent<T>() where T : Component, new() => (T)Add(new T());
        internal Component Add(Component component) { component.gameObject = this; components.Add(component); return component; }
        public static GameObject Find(string name) => Engine.objects.FirstOrDefault(o => o.name == name && o.activeInHierarchy);
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public string tag => gameObject.tag;
        public override string name { get => gameObject.name; set => gameObject.name = value; }
        public T GetComponent<T>() => gameObject.GetComponent<T>();

        public T GetComponentInChildren<T>() where T : class
        {
            return GetComponent<T>() ?? transform.children.Select(c => c.GetComponentInChildren<T>()).FirstOrDefault(c => c != null);
        }
    }

    public class Transform : Component
    {
        /// <summary>
        /// This is a world position kept apart from the parent, so moving a parent leaves its
        /// children in place, while in Unity they move with it.
        /// </summary>
        public Vector3 position;
        public Quaternion rotation;
        public Vector3 localScale = Vector3.one;
        public Transform parent { get; private set; }
        internal List<Transform> children = new List<Transform>();
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];
        public void SetParent(Transform newParent) { parent?.children.Remove(this); parent = newParent; newParent?.children.Add(this); }
        public void Rotate(Vector3 eulers) => rotation = Quaternion.Euler(rotation.eulerAngles + eulers);
        public void Translate(Vector3 translation, Space relativeTo = Space.Self) => position += relativeTo == Space.World ? translation : rotation * translation;
        public Vector3 TransformPoint(Vector3 p) => position + rotation * new Vector3(p.x * localScale.x, p.y * localScale.y, p.z * localScale.z);
    }

    public class MonoBehaviour : Component
    {
        internal bool started;
        public void StartCoroutine(IEnumerator routine) => Engine.Step(this, routine);
        public static void print(object message) => Console.WriteLine(message);
    }

    /// <summary>Mass 1; forces and torque act over one frame.</summary>
    public class Rigidbody2D : Component
    {
        public Vector2 velocity;
        public float angularVelocity;
        /// <summary>
        /// No gravity or drag acts here, while Unity's Rigidbody2D falls under gravity unless its
        /// gravityScale is 0.
        /// </summary>
        public void AddForce(Vector2 force) => velocity += force * Time.deltaTime;
        public void AddRelativeForce(Vector2 relativeForce) => AddForce(transform.rotation * relativeForce);
        public void AddTorque(float torque) => angularVelocity += torque * Time.deltaTime;
    }

    /// <summary>A circle of radius × localScale.x.</summary>
    public class Collider2D : Component
    {
        /// <summary>
        /// Contact only sends messages, and bodies pass through each other, whereas Unity's
        /// non-trigger colliders push them apart.
        /// </summary>
        public float radius = 0.5f;
        public bool isTrigger;
    }

    public class Collision2D
    {
        public GameObject gameObject;
    }

    public class Camera : Component
    {
        public static Camera main => Engine.objects.Where(o => o.tag == "MainCamera" && o.activeInHierarchy).Select(o => o.GetComponent<Camera>()).FirstOrDefault(c => c != null);
    }

    public class Canvas : Component
    {
        public Camera worldCamera;
    }

    public class WaitForSeconds
    {
        public readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public static class Random
    {
        /// <summary>
        /// Seeded with 0, so runs repeat, unlike Unity, which seeds differently each run. The float
        /// Range here never returns max, while Unity's can.
        /// </summary>
        static System.Random random = new System.Random(0);
        public static void InitState(int seed) => random = new System.Random(seed);
        public static float Range(float min, float max) => min + (float)random.NextDouble() * (max - min);
        public static int Range(int min, int max) => random.Next(min, max);
    }

    /// <summary>The host sets the axes and the keys pressed in the next frame.</summary>
    public static class Input
    {
        public static Dictionary<string, float> axes = new Dictionary<string, float>();
        public static HashSet<KeyCode> keys = new HashSet<KeyCode>();
        /// <summary>
        /// The set value is returned at once, while Unity's keyboard axes ease toward their target
        /// over several frames.
        /// </summary>
        public static float GetAxis(string axisName) => axes.TryGetValue(axisName, out float value) ? value : 0;
        public static bool GetKeyDown(KeyCode key) => keys.Contains(key);
    }

    public static class Time
    {
        public static float time;
        /// <summary>
        /// Fixed at 1/60 rather than measured per frame as in Unity; Frame sets time to frames run
        /// times deltaTime, so 60 frames make 1.00.
        /// </summary>
        public static float deltaTime = 1f / 60;
    }

    public static class SystemInfo
    {
        public static GraphicsDeviceType graphicsDeviceType = GraphicsDeviceType.Vulkan;
    }

    public static class Application
    {
        public static bool hasQuit;
        /// <summary>
        /// Only the flag is set, and the host's input loop stops on it, whereas Unity's Quit ends
        /// the player.
        /// </summary>
        public static void Quit() => hasQuit = true;
    }

    /// <summary>Stand-in only: the frame loop that the Unity player runs.</summary>
    public static class Engine
    {
        internal static List<GameObject> objects = new List<GameObject>();
        internal static List<(GameObject obj, float at)> destroys = new List<(GameObject, float)>();
        static List<(MonoBehaviour owner, IEnumerator routine, float at)> routines = new List<(MonoBehaviour, IEnumerator, float)>();
        static HashSet<(Collider2D, Collider2D)> touching = new HashSet<(Collider2D, Collider2D)>();
        static int frame;

        /// <summary>Takes a prefab and its children out of the running scene.</summary>
        public static void Prefab(GameObject prefab) => Leave(prefab);

        static void Leave(GameObject obj)
        {
            objects.Remove(obj);
            foreach (var child in obj.transform.children) Leave(child.gameObject);
        }

        /// <summary>Back to a fresh start: no scene, time 0, no input, a renderer and the default seed.</summary>
        public static void Reset()
        {
            Clear();
            frame = 0;
            Time.time = 0;
            Input.axes.Clear();
            Input.keys.Clear();
            Random.InitState(0);
            Application.hasQuit = false;
            SystemInfo.graphicsDeviceType = GraphicsDeviceType.Vulkan;
            SceneManager.loadedScene = SceneManager.next = null;
        }

        public static void Run(int frames)
        {
            for (int i = 0; i < frames; i++) Frame();
        }

        static void Frame()
        {
            Time.time = ++frame * Time.deltaTime;
            var live = objects.Where(o => o.activeInHierarchy).ToList();
            var behaviours = live.SelectMany(o => o.components.OfType<MonoBehaviour>()).ToList();
            // Only Start, Update and the two Enter2D messages are ever called; Unity also calls
            // Awake, OnEnable, FixedUpdate, LateUpdate and OnDestroy.
            foreach (var b in behaviours.Where(b => !b.started))
            {
                b.started = true;
                Call(b, "Start");
            }
            Physics(live);
            foreach (var b in behaviours) Call(b, "Update");
            var ready = routines.FindAll(r => r.at <= Time.time);
            routines.RemoveAll(r => r.at <= Time.time);
            foreach (var r in ready) if (r.owner.gameObject.inScene) Step(r.owner, r.routine);
            Input.keys.Clear();
            var due = destroys.FindAll(d => d.at <= Time.time);
            destroys.RemoveAll(d => d.at <= Time.time);
            foreach (var d in due) if (d.obj != null && d.obj.inScene) Leave(d.obj);
            if (SceneManager.next != null)
            {
                Clear();
                SceneManager.loadedScene = SceneManager.next;
                SceneManager.next = null;
                if (SceneManager.scenes.TryGetValue(SceneManager.loadedScene, out Action build)) build();
            }
        }

        static void Clear()
        {
            objects.Clear();
            destroys.Clear();
            routines.Clear();
            touching.Clear();
        }

        static void Physics(List<GameObject> live)
        {
            foreach (var body in live.SelectMany(o => o.components.OfType<Rigidbody2D>()))
            {
                body.transform.position += (Vector3)(body.velocity * Time.deltaTime);
                body.transform.Rotate(new Vector3(0, 0, body.angularVelocity * Time.deltaTime));
            }
            var colliders = live.SelectMany(o => o.components.OfType<Collider2D>()).ToList();
            var now = new HashSet<(Collider2D, Collider2D)>();
            for (int i = 0; i < colliders.Count; i++)
                for (int j = i + 1; j < colliders.Count; j++)
                {
                    Collider2D a = colliders[i], b = colliders[j];
                    float dx = a.transform.position.x - b.transform.position.x, dy = a.transform.position.y - b.transform.position.y;
                    if (Math.Sqrt(dx * dx + dy * dy) > a.radius * a.transform.localScale.x + b.radius * b.transform.localScale.x) continue;
                    now.Add((a, b));
                    if (touching.Contains((a, b))) continue;
                    if (a.isTrigger || b.isTrigger)
                    {
                        Send(a.gameObject, "OnTriggerEnter2D", b);
                        Send(b.gameObject, "OnTriggerEnter2D", a);
                    }
                    else
                    {
                        Send(a.gameObject, "OnCollisionEnter2D", new Collision2D { gameObject = b.gameObject });
                        Send(b.gameObject, "OnCollisionEnter2D", new Collision2D { gameObject = a.gameObject });
                    }
                }
            touching = now;
        }

        static void Send(GameObject target, string message, object argument)
        {
            foreach (var b in target.components.OfType<MonoBehaviour>().ToList()) Call(b, message, argument);
        }

        /// <summary>Calls a message found by name, private or public; what it throws is logged and the frame goes on.</summary>
        static void Call(MonoBehaviour behaviour, string message, params object[] arguments)
        {
            var method = behaviour.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            try { method?.Invoke(behaviour, arguments); }
            catch (TargetInvocationException e) { Console.Error.WriteLine(e.InnerException); }
        }

        /// <summary>Runs a coroutine to its next yield; a WaitForSeconds holds it that long.</summary>
        internal static void Step(MonoBehaviour owner, IEnumerator routine)
        {
            try { if (!routine.MoveNext()) return; }
            catch (Exception e) { Console.Error.WriteLine(e); return; }
            // A yield other than WaitForSeconds is due at once, so a routine started in Start or
            // Update resumes within the same frame, where Unity waits for the next frame.
            routines.Add((owner, routine, Time.time + ((routine.Current as WaitForSeconds)?.seconds ?? 0)));
        }

        /// <summary>
        /// A new instance of each component, public fields copied but for NetworkVariables, and
        /// references into the original pointed at the clone.
        /// </summary>
        internal static GameObject Clone(GameObject original, Vector3 position, Quaternion rotation, Transform parent)
        {
            var map = new Dictionary<Object, Object>();
            var clone = Copy(original, map);
            clone.name = original.name + "(Clone)";
            foreach (var pair in map)
            {
                if (!(pair.Key is Component component) || component is Transform) continue;
                // Only public fields are copied, while Unity also copies private fields marked
                // SerializeField.
                foreach (var field in component.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
                {
                    if (field.FieldType.IsGenericType && field.FieldType.GetGenericTypeDefinition() == typeof(Unity.Netcode.NetworkVariable<>)) continue;
                    object value = field.GetValue(component);
                    field.SetValue(pair.Value, value is Object o && map.TryGetValue(o, out Object inside) ? inside : value);
                }
            }
            clone.transform.position = position;
            clone.transform.rotation = rotation;
            clone.transform.SetParent(parent);
            return clone;
        }

        static GameObject Copy(GameObject original, Dictionary<Object, Object> map)
        {
            var clone = new GameObject(original.name) { tag = original.tag };
            clone.SetActive(original.activeSelf);
            clone.transform.localScale = original.transform.localScale;
            map[original] = clone;
            map[original.transform] = clone.transform;
            foreach (var c in original.components) map[c] = clone.Add((Component)Activator.CreateInstance(c.GetType()));
            foreach (var child in original.transform.children) Copy(child.gameObject, map).transform.SetParent(clone.transform);
            return clone;
        }
    }
}

namespace UnityEngine.Rendering
{
    public enum GraphicsDeviceType { Null, Vulkan }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        /// <summary>Stand-in only: what builds each scene, registered by the host.</summary>
        public static Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        public static string loadedScene;
        internal static string next;

        /// <summary>Takes effect at the end of the frame.</summary>
        public static void LoadScene(string sceneName) => next = sceneName;
    }
}

namespace UnityEngine.UI
{
    public class Text : Component
    {
        public string text = "";
    }

    public class InputField : Component
    {
        public string text = "";
    }
}
