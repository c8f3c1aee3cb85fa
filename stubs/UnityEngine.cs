// Stand-in for the Unity engine (UnityEngine.CoreModule), written from what the mod calls. No
// rendering and no engine loop (the host ends each frame): it holds the state that the mod sets
// and reads back.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Object
    {
        public string name;

        // Copies the whole hierarchy with every component's values, as Unity does.
        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            // Only a GameObject can be passed here; a component fails on the null cast. Unity also
            // accepts a component and returns the matching component on the copy.
            return (T)(Object)(original as GameObject).Clone(parent);
        }

        private static readonly List<GameObject> destroyed = new List<GameObject>();

        // As in Unity, the object stays in place until the end of the frame.
        public static void Destroy(Object obj)
        {
            // A component passed here is ignored, whereas Unity removes it from its object at the
            // end of the frame.
            if (obj is GameObject go) destroyed.Add(go);
        }

        /// <summary>The engine's end of frame, called by the host: destroyed objects go now.</summary>
        public static void EndFrame()
        {
            foreach (GameObject go in destroyed)
            {
                go.transform.SetParent(null, false);
                foreach (Transform t in go.GetComponentsInChildren<Transform>(true))
                    GameObject.all.Remove(t.gameObject);
            }
            destroyed.Clear();
        }
    }

    public class GameObject : Object
    {
        // Every live object, so the host can find one by name as in a scene.
        internal static readonly List<GameObject> all = new List<GameObject>();
        internal List<Component> components = new List<Component>();
        private bool _active = true;

        public Transform transform { get; private set; }
        public bool activeSelf => _active;
        public bool activeInHierarchy => _active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public GameObject(string name, params Type[] types)
        {
            this.name = name;
            transform = (Transform)Attach(types.Contains(typeof(RectTransform)) ? new RectTransform() : new Transform());
            foreach (Type t in types)
                if (t != typeof(RectTransform)) Attach((Component)Activator.CreateInstance(t));
            all.Add(this);
        }

        /// <summary>The first active object of that name, or null (Unity's GameObject.Find).</summary>
        public static GameObject Find(string name)
        {
            return all.FirstOrDefault(g => g.name == name && g.activeInHierarchy);
        }

        public void SetActive(bool value) { _active = value; }

        public T AddComponent<T>() where T : Component, new() { return (T)Attach(new T()); }

        public T GetComponent<T>() { return components.OfType<T>().FirstOrDefault(); }

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            return GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            List<T> found = new List<T>();
            if (!includeInactive && !_active) return found.ToArray();
            found.AddRange(components.OfType<T>());
            foreach (Transform child in transform.children)
                found.AddRange(child.gameObject.GetComponentsInChildren<T>(includeInactive));
            return found.ToArray();
        }

        private Component Attach(Component c)
        {
            c.gameObject = this;
            components.Add(c);
            return c;
        }

        internal GameObject Clone(Transform parent)
        {
            GameObject copy = (GameObject)MemberwiseClone();
            copy.components = new List<Component>();
            // Each component is copied field by field, private fields included and references kept
            // as they are. Unity copies only serialized fields and points references inside the
            // copied hierarchy at the copies.
            foreach (Component c in components) copy.Attach(c.Copy());
            copy.transform = (Transform)copy.components[0];
            copy.transform.SetParent(parent, false);
            foreach (Transform child in transform.children) child.gameObject.Clone(copy.transform);
            all.Add(copy);
            return copy;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public T GetComponent<T>() { return gameObject.GetComponent<T>(); }

        /// <summary>A copy of this component's values for a cloned object.</summary>
        protected internal virtual Component Copy() { return (Component)MemberwiseClone(); }
    }

    public class MonoBehaviour : Component { }

    public class Transform : Component
    {
        internal List<Transform> children = new List<Transform>();
        public Transform parent { get; private set; }
        public Vector3 localScale = Vector3.one;

        public int childCount => children.Count;
        public Transform GetChild(int index) { return children[index]; }
        public Transform Find(string n) { return children.FirstOrDefault(c => c.gameObject.name == n); }
        public int GetSiblingIndex() { return parent == null ? 0 : parent.children.IndexOf(this); }

        /// <summary>
        /// worldPositionStays is ignored and local values are never changed. Unity, given true,
        /// adjusts them to keep the world position.
        /// </summary>
        public void SetParent(Transform p, bool worldPositionStays)
        {
            parent?.children.Remove(this);
            parent = p;
            p?.children.Add(this);
        }

        public void SetSiblingIndex(int index)
        {
            if (parent == null) return;
            parent.children.Remove(this);
            parent.children.Insert(Math.Min(index, parent.children.Count), this);
        }

        protected internal override Component Copy()
        {
            Transform t = (Transform)base.Copy();
            t.children = new List<Transform>();
            t.parent = null;
            return t;
        }
    }

    public class RectTransform : Transform
    {
        public enum Axis { Horizontal, Vertical }

        public Vector2 anchorMin = new Vector2(0.5f, 0.5f), anchorMax = new Vector2(0.5f, 0.5f), pivot = new Vector2(0.5f, 0.5f);
        public Vector2 sizeDelta = new Vector2(100, 100), anchoredPosition, offsetMin, offsetMax;

        /// <summary>
        /// The size comes from sizeDelta alone. This matches Unity only when anchorMin equals
        /// anchorMax; with stretched anchors Unity also adds the parent's size times the anchor
        /// spread, here and in SetSizeWithCurrentAnchors.
        /// </summary>
        public Rect rect => new Rect(-pivot.x * sizeDelta.x, -pivot.y * sizeDelta.y, sizeDelta.x, sizeDelta.y);

        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            if (axis == Axis.Horizontal) sizeDelta.x = size; else sizeDelta.y = size;
        }
    }

    public struct Rect
    {
        public float x, y, width, height;
        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
    }

    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
        public static Vector2 zero => new Vector2(0, 0);
        public static Vector2 one => new Vector2(1, 1);
        public static Vector2 operator -(Vector2 a, Vector2 b) { return new Vector2(a.x - b.x, a.y - b.y); }
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 one => new Vector3(1, 1, 1);
    }

    public struct Vector4
    {
        public float x, y, z, w;
        public Vector4(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a = 1f) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public static Color white => new Color(1, 1, 1);
    }

    public static class Mathf
    {
        public static float Max(params float[] values) { return values.Max(); }
        public static float Sqrt(float f) { return (float)Math.Sqrt(f); }
        public static float Abs(float f) { return Math.Abs(f); }
        public static float Clamp(float value, float min, float max) { return Math.Max(min, Math.Min(max, value)); }
        public static float Clamp01(float value) { return Clamp(value, 0f, 1f); }
    }

    public enum TextureFormat { RGBA32 }
    public enum SpriteMeshType { FullRect, Tight }
    public enum RenderMode { ScreenSpaceOverlay }
    public enum TextAnchor { MiddleLeft }
    public enum KeyCode { None, Escape }

    public class Texture2D : Object
    {
        public Color[] pixels;
        public Texture2D(int width, int height, TextureFormat format, bool mipChain) { }
        public void SetPixels(Color[] colors) { pixels = colors; }
        public void Apply() { }
    }

    public class Sprite : Object
    {
        public Texture2D texture;
        public Vector4 border;

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude, SpriteMeshType meshType, Vector4 border)
        {
            return new Sprite { texture = texture, border = border };
        }
    }

    public class Canvas : Component
    {
        public RenderMode renderMode;
        public int sortingOrder;
    }

    public class RectOffset
    {
        public int left, right, top, bottom;
        public RectOffset(int left, int right, int top, int bottom) { this.left = left; this.right = right; this.top = top; this.bottom = bottom; }
    }

    public static class Input
    {
        /// <summary>The key the host presses for the current frame.</summary>
        public static KeyCode KeyDownThisFrame;
        public static bool GetKeyDown(KeyCode key) { return key == KeyDownThisFrame; }
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        private List<UnityAction> _calls = new List<UnityAction>();
        public void AddListener(UnityAction call) { _calls.Add(call); }
        public void Invoke() { foreach (UnityAction call in _calls.ToList()) call(); }

        internal UnityEvent Copy()
        {
            UnityEvent e = (UnityEvent)MemberwiseClone();
            e._calls = new List<UnityAction>(_calls);
            return e;
        }
    }
}
