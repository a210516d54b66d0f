// Stand-in for the Unity engine (UnityEngine) and TextMeshPro (TMPro), not the engine itself: objects and
// components in one scene list, Awake on add, Start and coroutines in the frames that the host runs (EngineLoop),
// and asset bundles read from a small JSON file of prefabs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;

namespace UnityEngine
{
    public class Object
    {
        static int lastId;
        readonly int id = ++lastId;
        internal bool destroyed;
        public virtual string name { get; set; } = "";

        public int GetInstanceID() => id;
        public static implicit operator bool(Object o) => o is not null && !o.destroyed;
        public static bool operator ==(Object a, Object b) => a ? ReferenceEquals(a, b) : !b;
        public static bool operator !=(Object a, Object b) => !(a == b);

        /// <summary>Copies the object with its components and children; references inside it point at the copy.</summary>
        public static GameObject Instantiate(GameObject original)
        {
            var copies = new Dictionary<Object, Object>();
            GameObject copy = original.Copy(null, copies);
            // Every instance field declared below Component is copied, public or private, while
            // Unity copies only serialized fields; a field pointing into the copied hierarchy is
            // redirected to the copy, and any other reference is shared.
            foreach (var (from, to) in copies)
                for (Type t = to.GetType(); to is Component && t != typeof(MonoBehaviour) && t != typeof(Component); t = t.BaseType)
                    foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        f.SetValue(to, f.GetValue(from) is Object o && copies.TryGetValue(o, out Object c) ? c : f.GetValue(from));
            copy.name = original.name + "(Clone)";
            foreach (Component c in copies.Values.OfType<Component>().ToList()) Call(c, "Awake");
            return copy;
        }

        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation)
        {
            GameObject copy = Instantiate(original);
            copy.transform.position = position;
            copy.transform.rotation = rotation;
            return copy;
        }

        public static void Destroy(Object obj)
        {
            // Destruction takes effect at once, while Unity's Destroy waits for the end of the
            // frame; a destroyed component stays in its list, but GetComponent and the bool
            // conversion skip it.
            obj.destroyed = true;
            if (obj is not GameObject g) return;
            GameObject.scene.Remove(g);
            g.components.ForEach(Destroy);
            g.children.ForEach(Destroy);
        }

        internal static void Call(object target, string method) =>
            target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(target, null);
    }

    public enum HideFlags { HideAndDontSave = 61 }

    public class Transform
    {
        internal GameObject gameObject;
        Transform _parent;
        /// <summary>
        /// This is a world position that never moves with the parent, unlike Unity, where children
        /// follow their parent's movement and rotation.
        /// </summary>
        public Vector3 position;
        public Quaternion rotation = Quaternion.identity;

        public Transform parent
        {
            get => _parent;
            set { _parent?.gameObject.children.Remove(gameObject); _parent = value; value?.gameObject.children.Add(gameObject); }
        }
    }

    public class GameObject : Object
    {
        internal static readonly List<GameObject> scene = new();
        internal readonly List<Component> components = new();
        internal readonly List<GameObject> children = new();
        public readonly Transform transform;
        public HideFlags hideFlags;

        public GameObject(string name) : this(name, true) { }

        internal GameObject(string name, bool inScene)
        {
            this.name = name;
            transform = new Transform { gameObject = this };
            if (inScene) scene.Add(this);
        }

        public T AddComponent<T>() where T : Component, new()
        {
            T component = (T)Add(new T());
            // OnEnable is never called here or in Instantiate, unlike Unity, which calls it right
            // after Awake on an active object.
            Call(component, "Awake");
            return component;
        }

        internal Component Add(object component)
        {
            var c = (Component)component;
            c.gameObject = this;
            components.Add(c);
            return c;
        }

        public T GetComponent<T>() where T : Component => (T)GetComponent(typeof(T));
        internal Component GetComponent(Type type) => components.Find(c => c && type.IsInstanceOfType(c));
        public T GetComponentInChildren<T>() where T : Component =>
            GetComponent<T>() ?? children.Select(c => c.GetComponentInChildren<T>()).FirstOrDefault(c => c);
        public static GameObject Find(string name) => scene.Find(g => g.name == name);

        internal GameObject Copy(Transform parent, Dictionary<Object, Object> copies)
        {
            var copy = new GameObject(name) { hideFlags = hideFlags };
            copies[this] = copy;
            copy.transform.parent = parent;
            copy.transform.position = transform.position;
            copy.transform.rotation = transform.rotation;
            foreach (Component c in components) copies[c] = copy.Add(Activator.CreateInstance(c.GetType()));
            foreach (GameObject child in children) child.Copy(copy.transform, copies);
            return copy;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }
        public T GetComponent<T>() where T : Component => gameObject.GetComponent<T>();
        public T GetComponentInChildren<T>() where T : Component => gameObject.GetComponentInChildren<T>();
    }

    public class MonoBehaviour : Component
    {
        internal bool started;
        /// <summary>
        /// This returns nothing, where Unity returns a Coroutine; any yielded value other than
        /// WaitForSeconds, such as a nested IEnumerator, just waits one frame, where Unity waits
        /// for the nested routine.
        /// </summary>
        public void StartCoroutine(IEnumerator routine) => EngineLoop.Run(this, routine);
    }

    public class ScriptableObject : Object { }

    public class WaitForSeconds(float seconds)
    {
        internal readonly float seconds = seconds;
    }

    /// <summary>The host's side of the engine: the frames it runs and the scenes it loads.</summary>
    public static class EngineLoop
    {
        static float time;
        static readonly List<(MonoBehaviour owner, IEnumerator routine, float due)> routines = new();

        internal static void Run(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine.MoveNext())
                routines.Add((owner, routine, time + ((routine.Current as WaitForSeconds)?.seconds ?? 0)));
        }

        /// <summary>One frame: Start for behaviours that have not had it, then the coroutines that are due.</summary>
        public static void Frame(float deltaTime)
        {
            foreach (MonoBehaviour b in GameObject.scene.SelectMany(g => g.components).OfType<MonoBehaviour>().Where(b => !b.started).ToList())
            {
                b.started = true;
                Object.Call(b, "Start");
            }
            time += deltaTime;
            foreach (var r in routines.ToList().Where(r => r.due <= time))
            {
                routines.Remove(r);
                if (r.owner) Run(r.owner, r.routine);
            }
        }

        /// <summary>Loads a new scene: every object goes but those kept with HideAndDontSave.</summary>
        public static void LoadScene()
        {
            // An object survives only if its own hideFlags is exactly HideAndDontSave, and the
            // rest are destroyed at once rather than at the end of the frame as in Unity.
            foreach (GameObject g in GameObject.scene.Where(g => g.hideFlags != HideFlags.HideAndDontSave).ToList()) Object.Destroy(g);
        }
    }

    public struct Vector3(float x, float y, float z)
    {
        public float x = x, y = y, z = z;
        public static Vector3 operator +(Vector3 a, Vector3 b) => new(a.x + b.x, a.y + b.y, a.z + b.z);
        public static float Distance(Vector3 a, Vector3 b) => MathF.Sqrt((a.x - b.x) * (a.x - b.x) + (a.y - b.y) * (a.y - b.y) + (a.z - b.z) * (a.z - b.z));
        public override string ToString() => $"({x:0.00}, {y:0.00}, {z:0.00})";
    }

    public struct Quaternion(float x, float y, float z, float w)
    {
        public float x = x, y = y, z = z, w = w;
        public static Quaternion identity => new(0, 0, 0, 1);
        public static Quaternion operator *(Quaternion a, Quaternion b) => new(
            a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
            a.w * b.y - a.x * b.z + a.y * b.w + a.z * b.x,
            a.w * b.z + a.x * b.y - a.y * b.x + a.z * b.w,
            a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);
    }

    public static class Mathf
    {
        public static float Round(float f) => MathF.Round(f);
    }

    /// <summary>
    /// A bundle file is a JSON list of prefabs: {"name", "position": [x, y, z], "rotation": [x, y, z, w],
    /// "components": {"Type.Name": {"field": "child name"}}, "children": [...]}; a field names the child whose
    /// component of the field's type it holds.
    /// </summary>
    public class AssetBundle : Object
    {
        readonly Dictionary<string, Object> assets = new();

        public static AssetBundle LoadFromFile(string path)
        {
            if (!File.Exists(path)) return null;
            var bundle = new AssetBundle();
            foreach (JsonElement prefab in JsonDocument.Parse(File.ReadAllText(path)).RootElement.EnumerateArray())
            {
                GameObject g = Build(prefab, null);
                bundle.assets[g.name] = g;
            }
            return bundle;
        }

        public T LoadAsset<T>(string name) where T : Object => assets.GetValueOrDefault(name) as T;

        static GameObject Build(JsonElement e, Transform parent)
        {
            var g = new GameObject(e.GetProperty("name").GetString(), false);
            g.transform.parent = parent;
            float[] At(string key) => e.TryGetProperty(key, out JsonElement v) ? v.EnumerateArray().Select(n => n.GetSingle()).ToArray() : null;
            if (At("position") is float[] p) g.transform.position = new Vector3(p[0], p[1], p[2]);
            if (At("rotation") is float[] r) g.transform.rotation = new Quaternion(r[0], r[1], r[2], r[3]);
            if (e.TryGetProperty("children", out JsonElement children))
                foreach (JsonElement child in children.EnumerateArray()) Build(child, g.transform);
            foreach (JsonProperty type in e.GetProperty("components").EnumerateObject())
            {
                Component c = g.Add(Activator.CreateInstance(AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(type.Name)).First(t => t != null)));
                foreach (JsonProperty field in type.Value.EnumerateObject())
                {
                    FieldInfo f = c.GetType().GetField(field.Name);
                    f.SetValue(c, g.children.Find(child => child.name == field.Value.GetString()).GetComponent(f.FieldType));
                }
            }
            return g;
        }
    }
}

namespace TMPro
{
    public class TextMeshProUGUI : UnityEngine.MonoBehaviour
    {
        public string text = "";
    }
}
