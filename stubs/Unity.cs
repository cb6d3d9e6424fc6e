// Stand-in for the Unity engine (UnityEngine, UnityEngine.UI, TMPro), which can't be had here: only
// the members that the plug-in and the start call. Objects count as null once destroyed, messages
// go out by name through reflection, RectTransforms lay out against their parent's rect, and
// Time.RunFrame (stand-in only) runs one frame. Nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

#pragma warning disable CS0660, CS0661
namespace UnityEngine
{
    public class Object
    {
        internal static readonly List<GameObject> All = new List<GameObject>();
        internal bool destroyed;
        public string name { get; set; }

        public static bool operator ==(Object a, Object b) =>
            a is null || a.destroyed ? b is null || b.destroyed : ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);

        public static T[] FindObjectsOfType<T>() =>
            All.Where(g => g.activeInHierarchy).SelectMany(g => g.comps).OfType<T>().ToArray();

        public static GameObject Instantiate(GameObject original, Transform parent) => Instantiate(original, parent, false);

        /// <summary>Deep copy of the tree; references into it point at the copies. Stays local (not world).</summary>
        public static GameObject Instantiate(GameObject original, Transform parent, bool instantiateInWorldSpace)
        {
            var map = new Dictionary<Object, Object>();
            GameObject copy = Clone(original, map);
            foreach (Object o in map.Values)
                for (Type t = o.GetType(); t != typeof(Object); t = t.BaseType)
                    foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (f.GetValue(o) is Object v && map.TryGetValue(v, out Object c)) f.SetValue(o, c);
            copy.transform.SetParent(parent, false);
            // Only Awake is sent to the active copies; Unity also sends them OnEnable.
            foreach (Component c in copy.Comps(false).ToList()) Send(c, "Awake");
            return copy;
        }

        private static GameObject Clone(GameObject g, Dictionary<Object, Object> map)
        {
            var c = (GameObject)g.MemberwiseClone();
            map[g] = c;
            All.Add(c);
            c.comps = g.comps.Select(x =>
            {
                var y = (Component)x.MemberwiseClone();
                if (y is Behaviour b) b.started = false;
                return (Component)(map[x] = y);
            }).ToList();
            c.transform.children = g.transform.children.Select(t => Clone(t.gameObject, map).transform).ToList();
            return c;
        }

        /// <summary>Takes effect at once: the object and all under it count as null, and it is detached.</summary>
        public static void Destroy(Object obj)
        {
            // Unity defers destruction to the end of the frame and sends OnDisable and OnDestroy
            // to the behaviours; here neither message is sent.
            if (obj is GameObject g)
            {
                g.transform.SetParent(null, false);
                Kill(g);
            }
            else if (obj is Component c) c.gameObject.comps.Remove(c);
            obj.destroyed = true;
        }

        private static void Kill(GameObject g)
        {
            g.destroyed = true;
            All.Remove(g);
            g.comps.ForEach(c => c.destroyed = true);
            g.transform.children.ToList().ForEach(t => Kill(t.gameObject));
        }

        internal static void Send(object target, string message) =>
            target.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic,
                null, Type.EmptyTypes, null)?.Invoke(target, null);
    }

    public sealed class GameObject : Object
    {
        internal List<Component> comps = new List<Component>();
        public bool activeSelf { get; private set; } = true;
        public bool activeInHierarchy => activeSelf && (transform.parent is null || transform.parent.gameObject.activeInHierarchy);
        public Transform transform => (Transform)comps[0];

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            All.Add(this);
            Add(components.Contains(typeof(RectTransform)) ? new RectTransform() : new Transform());
            foreach (Type t in components.Where(t => t != typeof(RectTransform))) AddComponent(t);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            var c = Add((Component)Activator.CreateInstance(type));
            // Awake is sent even when the object is inactive; Unity waits until the object first
            // becomes active, and also sends OnEnable to an active object.
            Send(c, "Awake");
            return c;
        }

        private Component Add(Component c)
        {
            c.gameObject = this;
            comps.Add(c);
            return c;
        }

        public T GetComponent<T>() => comps.OfType<T>().FirstOrDefault();

        /// <summary>Components of this tree, depth first; those of inactive objects only when asked.</summary>
        internal IEnumerable<Component> Comps(bool includeInactive) =>
            (includeInactive || activeInHierarchy ? comps : Enumerable.Empty<Component>())
            .Concat(transform.children.ToList().SelectMany(t => t.gameObject.Comps(includeInactive)));

        public void SetActive(bool value)
        {
            var disabled = value ? null : Comps(false).OfType<Behaviour>().Where(b => b.enabled).ToList();
            activeSelf = value;
            // Only deactivating sends a message; SetActive(true) sends no OnEnable here, unlike
            // Unity.
            disabled?.ForEach(b => Send(b, "OnDisable"));
        }

        /// <summary>
        /// A method that no component has is skipped silently; Unity's SendMessage logs an error by
        /// default when there is no receiver.
        /// </summary>
        public void SendMessage(string methodName) => comps.ToList().ForEach(c => Send(c, methodName));
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T GetComponentInChildren<T>(bool includeInactive) => gameObject.Comps(includeInactive).OfType<T>().FirstOrDefault();
        public T[] GetComponentsInChildren<T>(bool includeInactive) => gameObject.Comps(includeInactive).OfType<T>().ToArray();
    }

    public class Behaviour : Component
    {
        internal bool started;
        private bool _enabled = true;

        public bool enabled
        {
            get => _enabled;
            set
            {
                // Turning enabled back on sends no OnEnable here, unlike Unity.
                bool off = _enabled && !value && gameObject.activeInHierarchy;
                _enabled = value;
                if (off) Send(this, "OnDisable");
            }
        }
    }

    public class MonoBehaviour : Behaviour { }

    public sealed class CanvasRenderer : Component { }

    public sealed class CanvasGroup : Component
    {
        public float alpha = 1f;
        public bool interactable = true;
        public bool blocksRaycasts = true;
    }

    /// <summary>Translation and scale; no rotation.</summary>
    public class Transform : Component
    {
        private Transform _parent;
        internal List<Transform> children = new List<Transform>();
        protected Vector3 local;
        public Vector3 localScale = new Vector3(1f, 1f, 1f);

        public Transform parent => _parent;
        public virtual Vector3 localPosition { get => local; set => local = value; }
        public Vector3 position => _parent is null ? localPosition : _parent.TransformPoint(localPosition);

        public Vector3 TransformPoint(Vector3 p)
        {
            var q = localPosition + new Vector3(p.x * localScale.x, p.y * localScale.y, p.z * localScale.z);
            return _parent is null ? q : _parent.TransformPoint(q);
        }

        public Vector3 InverseTransformPoint(Vector3 p)
        {
            var q = (_parent is null ? p : _parent.InverseTransformPoint(p)) - localPosition;
            return new Vector3(q.x / localScale.x, q.y / localScale.y, q.z / localScale.z);
        }

        /// <summary>
        /// Direct children only, matched on the whole name; Unity's Find also takes slash-separated
        /// paths into deeper children.
        /// </summary>
        public Transform Find(string n) => children.FirstOrDefault(c => c.gameObject.name == n);

        /// <summary>Keeps the local values; the plug-in calls it with worldPositionStays false only.</summary>
        public void SetParent(Transform p, bool worldPositionStays)
        {
            _parent?.children.Remove(this);
            _parent = p;
            p?.children.Add(this);
        }
    }

    public sealed class RectTransform : Transform
    {
        public Vector2 anchorMin = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax = new Vector2(0.5f, 0.5f);
        public Vector2 pivot = new Vector2(0.5f, 0.5f);
        public Vector2 sizeDelta = new Vector2(100f, 100f);
        public Vector2 anchoredPosition;

        private float Size(int i) => ParentSize(i) * (anchorMax[i] - anchorMin[i]) + sizeDelta[i];
        private float ParentSize(int i) => parent is RectTransform p ? p.Size(i) : 0f;

        /// <summary>The point between the anchors, chosen by the pivot, in the parent's space.</summary>
        private float AnchorRef(int i) => (parent is RectTransform p ? -p.pivot[i] * p.Size(i) : 0f)
            + ParentSize(i) * (anchorMin[i] + (anchorMax[i] - anchorMin[i]) * pivot[i]);

        public Rect rect => new Rect(-pivot.x * Size(0), -pivot.y * Size(1), Size(0), Size(1));

        public override Vector3 localPosition
        {
            get => new Vector3(AnchorRef(0) + anchoredPosition.x, AnchorRef(1) + anchoredPosition.y, local.z);
            set
            {
                anchoredPosition = new Vector2(value.x - AnchorRef(0), value.y - AnchorRef(1));
                local.z = value.z;
            }
        }

        /// <summary>Bottom-left, top-left, top-right, bottom-right.</summary>
        public void GetWorldCorners(Vector3[] corners)
        {
            Rect r = rect;
            corners[0] = TransformPoint(new Vector3(r.xMin, r.yMin, 0f));
            corners[1] = TransformPoint(new Vector3(r.xMin, r.yMax, 0f));
            corners[2] = TransformPoint(new Vector3(r.xMax, r.yMax, 0f));
            corners[3] = TransformPoint(new Vector3(r.xMax, r.yMin, 0f));
        }
    }

    public struct Rect
    {
        public float x, y, width, height;
        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
        public float xMin => x;
        public float xMax => x + width;
        public float yMin => y;
        public float yMax => y + height;
    }

    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
        public static Vector2 zero => new Vector2(0f, 0f);
        public static Vector2 one => new Vector2(1f, 1f);
        public float this[int i] => i == 0 ? x : y;
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static bool operator ==(Vector3 a, Vector3 b) => a.x == b.x && a.y == b.y && a.z == b.z;
        public static bool operator !=(Vector3 a, Vector3 b) => !(a == b);
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a = 1f) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public static Color Lerp(Color p, Color q, float t)
        {
            t = Mathf.Clamp01(t);
            return new Color(p.r + (q.r - p.r) * t, p.g + (q.g - p.g) * t, p.b + (q.b - p.b) * t, p.a + (q.a - p.a) * t);
        }
        public static bool operator ==(Color p, Color q) => p.r == q.r && p.g == q.g && p.b == q.b && p.a == q.a;
        public static bool operator !=(Color p, Color q) => !(p == q);
    }

    public static class Mathf
    {
        public static float Abs(float f) => Math.Abs(f);
        public static float Min(float a, float b) => Math.Min(a, b);
        public static float Clamp01(float f) => f < 0f ? 0f : f > 1f ? 1f : f;
        public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp01(t);
        public static int RoundToInt(float f) => (int)Math.Round(f);
    }

    public static class Time
    {
        public static float deltaTime { get; private set; }

        /// <summary>
        /// Stand-in only: one frame. Start once before a behaviour's first frame, then Update and
        /// LateUpdate, to each enabled behaviour on an active GameObject.
        /// </summary>
        public static void RunFrame(float deltaTime)
        {
            Time.deltaTime = deltaTime;
            var live = Object.FindObjectsOfType<Behaviour>();
            foreach (string message in new[] { "Start", "Update", "LateUpdate" })
                foreach (Behaviour b in live.Where(b => b.enabled && b.gameObject.activeInHierarchy && b != null))
                {
                    if (message == "Start") { if (b.started) continue; b.started = true; }
                    Object.Send(b, message);
                }
        }
    }
}

namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour
    {
        public Color color = new Color(1f, 1f, 1f);
        public bool raycastTarget = true;
        public RectTransform rectTransform => (RectTransform)transform;
    }

    public class RawImage : Graphic { }
}

namespace TMPro
{
    public enum TextAlignmentOptions { Left, Center, Right }

    public class TextMeshProUGUI : UnityEngine.UI.Graphic
    {
        public string text = "";
        public float fontSize = 36f;
        public TextAlignmentOptions alignment;
        public bool enableAutoSizing;
    }
}
