// Stand-in for Unity's object model (objects, components, transforms), written
// from what the game's scripts call. Not Unity's code.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        static int nextId;
        readonly int id = ++nextId;
        internal bool destroyed;

        public virtual string name { get; set; }
        public int GetInstanceID() => id;
        public override string ToString() => name;

        static Object Live(Object o) => o is null || o.destroyed ? null : o;
        public static bool operator ==(Object a, Object b) => ReferenceEquals(Live(a), Live(b));
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => Live(o) is not null;

        public static void Destroy(Object o) => Engine.Destroy(o);

        /// <summary>
        /// This marks any object here, whereas Unity applies DontDestroyOnLoad only to root
        /// objects.
        /// </summary>
        public static void DontDestroyOnLoad(Object o)
        {
            ((o as Component)?.gameObject ?? (GameObject)o).persistent = true;
        }

        public static T FindFirstObjectByType<T>() where T : Object =>
            Engine.objects.Where(g => g.activeInHierarchy).SelectMany(g => g.components).OfType<T>().FirstOrDefault();
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool persistent;
        bool active = true;

        public int layer;
        public string tag = "Untagged";
        public Transform transform => (Transform)components[0];

        public GameObject(string name = "GameObject", params Type[] types)
        {
            this.name = name;
            Attach(new Transform());
            Engine.objects.Add(this);
            foreach (Type t in types) AddComponent(t);
        }

        public bool activeSelf => active;
        public bool activeInHierarchy => active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        public bool CompareTag(string t) => tag == t;

        /// <summary>
        /// This matches the whole name only. Unity also resolves a path such as "Menu/MenuPanel"
        /// through the hierarchy, which finds nothing here.
        /// </summary>
        public static GameObject Find(string name) =>
            Engine.objects.FirstOrDefault(g => g.name == name && g.activeInHierarchy && !g.destroyed);

        public void SetActive(bool value)
        {
            bool was = activeInHierarchy;
            active = value;
            if (was == activeInHierarchy) return;
            foreach (GameObject g in transform.Subtree(false).Select(t => t.gameObject))
            {
                foreach (MonoBehaviour b in g.components.OfType<MonoBehaviour>().ToArray())
                {
                    if (value) Engine.Wake(b);
                    else Engine.Sleep(b);
                }
            }
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            foreach (RequireComponent r in type.GetCustomAttributes<RequireComponent>(true))
                foreach (Type t in r.types)
                    if (!t.IsAbstract && GetComponent(t) == null) AddComponent(t);

            Component c = (Component)Activator.CreateInstance(type);
            if (c is Transform t2)
            {
                // A RectTransform takes the plain Transform's place.
                Transform old = transform;
                t2.TakeOver(old);
                old.destroyed = true;
                components[0] = t2;
                t2.gameObject = this;
                return t2;
            }
            Attach(c);
            if (c is MonoBehaviour b) Engine.Added(b);
            return c;
        }

        void Attach(Component c)
        {
            c.gameObject = this;
            components.Add(c);
        }

        public Component GetComponent(Type t) => components.FirstOrDefault(t.IsInstanceOfType);
        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();

        public T[] GetComponentsInChildren<T>(bool includeInactive = false) =>
            transform.Subtree(includeInactive).SelectMany(t => t.gameObject.components.OfType<T>()).ToArray();

        public T GetComponentInParent<T>()
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                T found = t.gameObject.GetComponent<T>();
                if (found != null) return found;
            }
            return default;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }
        public string tag => gameObject.tag;

        public bool CompareTag(string t) => gameObject.CompareTag(t);
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T GetComponentInParent<T>() => gameObject.GetComponentInParent<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => gameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);
    }

    public class Behaviour : Component
    {
        bool on = true;

        public bool enabled
        {
            get => on;
            set
            {
                if (on == value) return;
                on = value;
                if (this is MonoBehaviour b)
                {
                    if (value) Engine.Wake(b);
                    else Engine.Sleep(b);
                }
            }
        }

        public bool isActiveAndEnabled => on && !destroyed && gameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, live, started;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var c = new Coroutine(this, routine);
            Engine.coroutines.Add(c);
            c.Advance();
            return c;
        }

        public void StopCoroutine(Coroutine c) => c?.Stop();
    }

    public class Transform : Component, IEnumerable
    {
        Transform parentT;
        List<Transform> children = new List<Transform>();

        public Vector3 localPosition;
        public Vector3 localScale = Vector3.one;
        public Quaternion localRotation = Quaternion.identity;

        public Transform parent
        {
            get => parentT;
            set => SetParent(value);
        }

        /// <summary>
        /// This keeps only the world position when worldPositionStays is true. Unity also adjusts
        /// local rotation and scale to keep them the same in world space.
        /// </summary>
        public void SetParent(Transform p, bool worldPositionStays = true)
        {
            Vector3 world = position;
            parentT?.children.Remove(this);
            parentT = p;
            p?.children.Add(this);
            if (worldPositionStays) position = world;
        }

        public Vector3 lossyScale => parentT == null ? localScale : Vector3.Scale(parentT.lossyScale, localScale);

        public Vector3 position
        {
            // Parent rotation is ignored here, unlike Unity, where the local offset is rotated
            // before being added.
            get => parentT == null ? localPosition : parentT.position + Vector3.Scale(parentT.lossyScale, localPosition);
            set
            {
                if (parentT == null) { localPosition = value; return; }
                Vector3 s = parentT.lossyScale, d = value - parentT.position;
                localPosition = new Vector3(d.x / s.x, d.y / s.y, d.z / s.z);
            }
        }

        /// <summary>
        /// This checks only direct children with the exact name, whereas Unity's Transform.Find
        /// also accepts a path like "a/b".
        /// </summary>
        public Transform Find(string n) => children.FirstOrDefault(c => c.name == n);
        public bool IsChildOf(Transform p) => this == p || (parentT != null && parentT.IsChildOf(p));
        public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();

        // Itself and everything below it, depth first; inactive branches only when asked.
        internal IEnumerable<Transform> Subtree(bool includeInactive)
        {
            if (!includeInactive && !gameObject.activeSelf) yield break;
            yield return this;
            foreach (Transform c in children.ToList())
                foreach (Transform t in c.Subtree(includeInactive))
                    yield return t;
        }

        internal void TakeOver(Transform old)
        {
            parentT = old.parentT;
            if (parentT != null) parentT.children[parentT.children.IndexOf(old)] = this;
            children = old.children;
            foreach (Transform c in children) c.parentT = this;
            localPosition = old.localPosition;
            localScale = old.localScale;
            localRotation = old.localRotation;
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 anchoredPosition
        {
            // This equals localPosition here. In Unity, anchoredPosition is measured from the
            // anchors, so the two can differ.
            get => localPosition;
            set => localPosition = value;
        }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public readonly Type[] types;
        public RequireComponent(params Type[] types) { this.types = types; }
    }

    public sealed class SerializeField : Attribute { }
    public sealed class HideInInspector : Attribute { }

    public sealed class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header) { }
    }

    public sealed class RangeAttribute : Attribute
    {
        public RangeAttribute(float min, float max) { }
    }

    public sealed class TooltipAttribute : Attribute
    {
        public TooltipAttribute(string tooltip) { }
    }

    public sealed class TextAreaAttribute : Attribute
    {
        public TextAreaAttribute(int minLines, int maxLines) { }
    }
}
