// Stand-in for the UnityEngine core: objects, components, the MonoBehaviour life cycle run by a
// frame loop that the host drives, time, keys, maths and JsonUtility. Nothing is rendered.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    public class Object
    {
        internal bool _destroyed;
        public string name { get; set; } = "";

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = (object)a == null || a._destroyed;
            bool bNull = (object)b == null || b._destroyed;
            if (aNull || bNull) return aNull && bNull;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => o != null;

        /// <summary>
        /// Destruction happens at once here, running OnDestroy and detaching children before the
        /// call returns, while Unity delays it until after the current Update loop.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if (obj == null) return;
            if (obj is GameObject go) go.DestroyTree();
            else if (obj is Component c) c.gameObject.RemoveComponent(c);
            else obj._destroyed = true;
        }

        /// <summary>
        /// Only MonoBehaviours in Engine.Behaviours are searched, including those on inactive
        /// objects, while Unity's FindObjectsOfType finds any loaded object type and skips inactive
        /// objects by default.
        /// </summary>
        public static T[] FindObjectsOfType<T>() where T : Object
            => Engine.Behaviours.OfType<T>().Where(b => b != null).ToArray();
    }

    /// <summary>The frame loop: runs Awake, Start, Update and LateUpdate as Unity does.</summary>
    public static class Engine
    {
        internal static readonly List<MonoBehaviour> Behaviours = new List<MonoBehaviour>();
        private static readonly Dictionary<(Type, string), MethodInfo> _methods = new Dictionary<(Type, string), MethodInfo>();

        internal static void Call(object target, string method)
        {
            Type type = target.GetType();
            if (!_methods.TryGetValue((type, method), out MethodInfo m))
            {
                for (Type t = type; t != null && m == null; t = t.BaseType)
                    m = t.GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                _methods[(type, method)] = m;
            }
            m?.Invoke(target, null);
        }

        /// <summary>
        /// Only Awake, Start, Update, LateUpdate and OnDestroy are ever called; Unity also calls
        /// OnEnable, OnDisable and FixedUpdate, which never run in this stub.
        /// </summary>
        public static void RunFrame(float deltaTime)
        {
            Time.frameCount++;
            Time.deltaTime = deltaTime;
            Time.time += deltaTime;
            foreach (MonoBehaviour b in Behaviours.ToList())
            {
                if (b == null || !b.enabled || !b.gameObject.activeInHierarchy) continue;
                if (!b._started) { b._started = true; Call(b, "Start"); }
                if (b != null) Call(b, "Update");
            }
            foreach (MonoBehaviour b in Behaviours.ToList())
                if (b != null && b._started && b.enabled && b.gameObject.activeInHierarchy) Call(b, "LateUpdate");
            Input.EndFrame();
        }
    }

    public class GameObject : Object
    {
        private readonly List<Component> _components = new List<Component>();
        private bool _active = true;

        /// <summary>
        /// The default name here is GameObject; Unity names such an object New Game Object.
        /// </summary>
        public GameObject() : this("GameObject") { }

        public GameObject(string name)
        {
            this.name = name;
            // Every object gets a RectTransform as its first component, which transform casts to;
            // Unity gives a plain Transform unless a RectTransform is asked for.
            AddComponent<RectTransform>();
        }

        public Transform transform => (Transform)_components[0];
        public GameObject gameObject => this;
        public bool activeSelf => _active;
        public bool activeInHierarchy => _active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        /// <summary>
        /// Only Awake is run on activation; Unity also calls OnEnable here and OnDisable on
        /// deactivation.
        /// </summary>
        public void SetActive(bool value)
        {
            _active = value;
            if (activeInHierarchy) WakeTree();
        }

        private void WakeTree()
        {
            foreach (Component c in _components.ToList()) c.Wake();
            foreach (Transform child in transform.Children.ToList()) if (child.gameObject.activeSelf) child.gameObject.WakeTree();
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            var c = (Component)Activator.CreateInstance(type);
            c.gameObject = this;
            c.name = name;
            _components.Add(c);
            if (c is MonoBehaviour b) Engine.Behaviours.Add(b);
            if (type == typeof(TextMesh) && GetComponent<MeshRenderer>() == null) AddComponent<MeshRenderer>();
            if (activeInHierarchy) c.Wake();
            return c;
        }

        public T GetComponent<T>() => _components.Where(c => c != null).OfType<T>().FirstOrDefault();
        public T GetComponentInParent<T>() => transform.GetComponentInParent<T>();
        public T GetComponentInChildren<T>() => transform.GetComponentInChildren<T>();
        public T[] GetComponentsInChildren<T>() => transform.GetComponentsInChildren<T>();
        internal IEnumerable<Component> Components => _components.Where(c => c != null);

        internal void RemoveComponent(Component c)
        {
            _components.Remove(c);
            c.Kill();
        }

        internal void DestroyTree()
        {
            if (_destroyed) return;
            foreach (Transform child in transform.Children.ToList()) child.gameObject.DestroyTree();
            transform.SetParent(null);
            foreach (Component c in _components.ToList()) c.Kill();
            _destroyed = true;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        internal bool _awoken;

        internal void Wake()
        {
            if (_awoken || _destroyed) return;
            _awoken = true;
            if (this is MonoBehaviour) Engine.Call(this, "Awake");
        }

        internal void Kill()
        {
            if (_destroyed) return;
            if (this is MonoBehaviour b)
            {
                if (_awoken) Engine.Call(this, "OnDestroy");
                Engine.Behaviours.Remove(b);
            }
            _destroyed = true;
        }

        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T GetComponentInParent<T>() => gameObject.GetComponentInParent<T>();
        public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>();
        public T[] GetComponentsInChildren<T>() => gameObject.GetComponentsInChildren<T>();
    }

    public class Behaviour : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool _started;
    }

    public class Transform : Component
    {
        internal readonly List<Transform> Children = new List<Transform>();
        public Transform parent { get; private set; }
        public Vector3 position { get; set; }
        public Quaternion rotation { get; set; } = Quaternion.identity;
        public Vector3 forward => rotation * Vector3.forward;
        public Transform root => parent == null ? this : parent.root;
        public int childCount => Children.Count;
        public Transform GetChild(int index) => Children[index];

        /// <summary>
        /// worldPositionStays is ignored, and position is a stored value that never follows the
        /// parent, unlike Unity, where a child's world position moves with its parent.
        /// </summary>
        public void SetParent(Transform newParent, bool worldPositionStays = true)
        {
            parent?.Children.Remove(this);
            parent = newParent;
            newParent?.Children.Add(this);
            if (newParent != null && newParent.gameObject.activeInHierarchy) gameObject.SetActive(gameObject.activeSelf);
        }

        public new T GetComponentInParent<T>()
        {
            for (Transform t = this; t != null; t = t.parent)
            {
                T found = t.gameObject.GetComponent<T>();
                if (found != null) return found;
            }
            return default;
        }

        public new T GetComponentInChildren<T>() => GetComponentsInChildren<T>().FirstOrDefault();

        public new T[] GetComponentsInChildren<T>()
        {
            var all = new List<T>();
            Collect(all);
            return all.ToArray();
        }

        private void Collect<T>(List<T> into)
        {
            into.AddRange(gameObject.Components.OfType<T>());
            foreach (Transform child in Children) child.Collect(into);
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 anchoredPosition { get; set; }
        public Vector2 sizeDelta { get; set; }
    }

    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
        public static int frameCount { get; internal set; }
    }

    public static class Input
    {
        private static readonly HashSet<KeyCode> _down = new HashSet<KeyCode>();

        /// <summary>Host side: the key counts as pressed during the next frame only.</summary>
        public static void Press(KeyCode key) => _down.Add(key);
        public static bool GetKeyDown(KeyCode key) => _down.Contains(key);
        internal static void EndFrame() => _down.Clear();
    }

    /// <summary>
    /// These members take consecutive values from zero, unlike Unity's KeyCode, whose values
    /// differ, so casts to or from int give other numbers.
    /// </summary>
    public enum KeyCode
    {
        None, Backspace, Tab, Return, Escape, Space, Delete,
        Alpha0, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12, LeftShift, LeftControl, LeftAlt
    }

    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
        public static Vector2 zero => new Vector2(0f, 0f);
        public static Vector2 operator +(Vector2 a, Vector2 b) => new Vector2(a.x + b.x, a.y + b.y);
        public override string ToString() => $"({x:0.#}, {y:0.#})";
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 zero => new Vector3(0f, 0f, 0f);
        public static Vector3 up => new Vector3(0f, 1f, 0f);
        public static Vector3 forward => new Vector3(0f, 0f, 1f);
        public float sqrMagnitude => x * x + y * y + z * z;
        public float magnitude => (float)Math.Sqrt(sqrMagnitude);
        public Vector3 normalized => magnitude > 1E-05f ? this / magnitude : zero;
        public static float Distance(Vector3 a, Vector3 b) => (a - b).magnitude;
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator -(Vector3 a) => new Vector3(-a.x, -a.y, -a.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
        public static Vector3 operator /(Vector3 a, float d) => new Vector3(a.x / d, a.y / d, a.z / d);
        /// <summary>
        /// Any index other than 0 or 1 gives z, while Unity throws for an index outside 0 to 2.
        /// </summary>
        public float this[int i] => i == 0 ? x : i == 1 ? y : z;
    }

    public struct Quaternion
    {
        public float x, y, z, w;
        public Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }
        public static Quaternion identity => new Quaternion(0f, 0f, 0f, 1f);

        public static Vector3 operator *(Quaternion q, Vector3 v)
        {
            // v + 2w(u x v) + 2u x (u x v), with u the vector part.
            var u = new Vector3(q.x, q.y, q.z);
            Vector3 t = Cross(u, v) * 2f;
            return v + t * q.w + Cross(u, t);
        }

        private static Vector3 Cross(Vector3 a, Vector3 b)
            => new Vector3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
    }

    public static class Mathf
    {
        public static int Clamp(int value, int min, int max) => value < min ? min : value > max ? max : value;
        public static float Clamp(float value, float min, float max) => value < min ? min : value > max ? max : value;
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a = 1f) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public static Color white => new Color(1f, 1f, 1f);
        public static Color black => new Color(0f, 0f, 0f);
    }

    public static class ColorUtility
    {
        /// <summary>
        /// Only the #RRGGBB form is accepted; Unity also takes #RGB, #RGBA, #RRGGBBAA and colour
        /// names.
        /// </summary>
        public static bool TryParseHtmlString(string html, out Color color)
        {
            color = Color.white;
            if (html == null || !html.StartsWith("#") || html.Length != 7
                || !int.TryParse(html.Substring(1), System.Globalization.NumberStyles.HexNumber, null, out int rgb))
                return false;
            color = new Color((rgb >> 16 & 255) / 255f, (rgb >> 8 & 255) / 255f, (rgb & 255) / 255f);
            return true;
        }
    }

    public struct Ray
    {
        public Vector3 origin, direction;
        public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction.normalized; }
    }

    public struct Bounds
    {
        public Vector3 center, size;
        public Bounds(Vector3 center, Vector3 size) { this.center = center; this.size = size; }
        public Vector3 min => center - size * 0.5f;
        public Vector3 max => center + size * 0.5f;

        public void Encapsulate(Bounds other)
        {
            Vector3 lo = new Vector3(Math.Min(min.x, other.min.x), Math.Min(min.y, other.min.y), Math.Min(min.z, other.min.z));
            Vector3 hi = new Vector3(Math.Max(max.x, other.max.x), Math.Max(max.y, other.max.y), Math.Max(max.z, other.max.z));
            center = (lo + hi) * 0.5f;
            size = hi - lo;
        }

        /// <summary>Slab test: the distance along the ray to the box's entry point.</summary>
        public bool IntersectRay(Ray ray, out float distance)
        {
            float near = float.NegativeInfinity, far = float.PositiveInfinity;
            for (int i = 0; i < 3; i++)
            {
                float o = ray.origin[i], d = ray.direction[i];
                if (Math.Abs(d) < 1E-07f)
                {
                    if (o < min[i] || o > max[i]) { distance = 0f; return false; }
                    continue;
                }
                float t1 = (min[i] - o) / d, t2 = (max[i] - o) / d;
                near = Math.Max(near, Math.Min(t1, t2));
                far = Math.Min(far, Math.Max(t1, t2));
            }
            distance = Math.Max(near, 0f);
            return near <= far && far >= 0f;
        }
    }

    public class Renderer : Component
    {
        public Bounds bounds { get; set; }
        public Material material { get; set; }
    }

    public class MeshRenderer : Renderer { }
    public class SkinnedMeshRenderer : Renderer { }
    public class Material : Object { }
    public class Sprite : Object { }

    public class Font : Object
    {
        public Material material { get; } = new Material();
    }

    public enum TextAnchor { MiddleCenter }
    public enum TextAlignment { Center }

    public class TextMesh : Component
    {
        public string text { get; set; }
        public bool richText { get; set; }
        public int fontSize { get; set; }
        public float characterSize { get; set; }
        public TextAnchor anchor { get; set; }
        public TextAlignment alignment { get; set; }
        public Color color { get; set; }
        public Font font { get; set; }
    }

    /// <summary>Public fields only, as Unity serializes them; Newtonsoft.Json does the work.</summary>
    public static class JsonUtility
    {
        /// <summary>
        /// Only public instance fields are written and read; Unity's JsonUtility also handles
        /// private fields marked SerializeField.
        /// </summary>
        private class FieldsOnly : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type objectType)
                => objectType.GetFields(BindingFlags.Public | BindingFlags.Instance).Cast<MemberInfo>().ToList();
        }

        private static readonly JsonSerializerSettings _settings = new JsonSerializerSettings
        {
            ContractResolver = new FieldsOnly(),
            ObjectCreationHandling = ObjectCreationHandling.Replace
        };

        public static T FromJson<T>(string json) => JsonConvert.DeserializeObject<T>(json, _settings);

        public static string ToJson(object obj, bool prettyPrint)
            => JsonConvert.SerializeObject(obj, prettyPrint ? Formatting.Indented : Formatting.None, _settings);
    }
}
