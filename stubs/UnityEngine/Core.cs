// Stand-in for the Unity engine's object model (UnityEngine.Object, GameObject, Component, Transform, MonoBehaviour,
// ScriptableObject): enough of the engine for the project's code to run in the example host and the tests.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public partial class Object
    {
        internal bool destroyed;
        public virtual string name { get; set; } = "";

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = ReferenceEquals(a, null) || a.destroyed, bNull = ReferenceEquals(b, null) || b.destroyed;
            if (aNull || bNull) return aNull && bNull;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object other) => other is Object o ? this == o : (other == null && destroyed);
        public override int GetHashCode() => base.GetHashCode();
        public override string ToString() => $"{name} ({GetType().Name})";

        /// <summary>
        /// This stub destroys the object at once and ignores t. Unity defers destruction to the end
        /// of the frame, or until t seconds have passed.
        /// </summary>
        public static void Destroy(Object obj, float t = 0f)
        {
            if (obj == null) return;
            if (obj is GameObject go) go.DestroyHierarchy();
            else if (obj is Component c) c.gameObject.RemoveComponent(c);
            else obj.destroyed = true;
        }

        /// <summary>
        /// Does nothing in this stub; Unity keeps the object alive across scene loads.
        /// </summary>
        public static void DontDestroyOnLoad(Object target) { }

        public static T Instantiate<T>(T original) where T : Object => (T)Clone(original, null);
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object => (T)Clone(original, parent);

        static Object Clone(Object original, Transform parent)
        {
            if (original is GameObject go)
            {
                var copy = go.CloneHierarchy(parent);
                copy.name = go.name + "(Clone)";
                return copy;
            }
            if (original is Component c)
                return Clone(c.gameObject, parent) is GameObject g ? g.GetComponent(c.GetType()) : null;
            var o = (Object)original.MemberwiseClone();
            o.name = original.name + "(Clone)";
            return o;
        }

        /// <summary>
        /// Inactive objects and Resources placeholders are searched too, unlike Unity, which by
        /// default returns only components on active objects.
        /// </summary>
        public static T FindObjectOfType<T>() where T : Object =>
            GameObject.All.SelectMany(g => g.components).OfType<T>().FirstOrDefault();
    }

    public class GameObject : Object
    {
        internal static readonly List<GameObject> All = new List<GameObject>();
        internal readonly List<Component> components = new List<Component>();
        internal bool activeSelf_ = true;
        internal bool placeholder;
        internal bool asset; // a prefab loaded from Resources: never in the scene itself
        public Transform transform { get; }
        public string tag { get; set; } = "Untagged";
        public int layer { get; set; }

        public GameObject(string name) : this(name, new Type[0]) { }
        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            // Every GameObject gets a RectTransform here, where Unity gives a plain Transform to
            // objects that are not UI elements.
            transform = new RectTransform();
            transform.gameObject = this;
            this.components.Add(transform);
            All.Add(this);
            foreach (var type in components) AddComponent(type);
        }

        public bool activeSelf => activeSelf_;
        public bool activeInHierarchy => !destroyed && !asset && activeSelf_ && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (activeSelf_ == value) return;
            bool wasActive = activeInHierarchy;
            activeSelf_ = value;
            if (wasActive != activeInHierarchy) NotifyActive(activeInHierarchy);
        }

        void NotifyActive(bool active)
        {
            foreach (var b in components.OfType<Behaviour>().ToList())
                if (b.enabled) b.SendEvent(active ? "OnEnable" : "OnDisable");
            foreach (var child in transform.children.ToList())
                if (child.gameObject.activeSelf_) child.gameObject.NotifyActive(active);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            foreach (RequireComponent required in type.GetCustomAttributes(typeof(RequireComponent), true))
                if (GetComponent(required.m_Type0) == null) AddComponent(required.m_Type0);
            var component = (Component)Activator.CreateInstance(type, true);
            component.gameObject = this;
            component.name = name;
            components.Add(component);
            if (component is Behaviour b)
            {
                // Awake runs at once even when the object is inactive, unlike Unity, which delays
                // it until the object first becomes active.
                b.SendEvent("Awake");
                if (activeInHierarchy && b.enabled) b.SendEvent("OnEnable");
            }
            return component;
        }

        internal void RemoveComponent(Component c)
        {
            if (c is Behaviour b)
            {
                if (activeInHierarchy && b.enabled) b.SendEvent("OnDisable");
                b.SendEvent("OnDestroy");
            }
            components.Remove(c);
            c.destroyed = true;
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));

        public Component GetComponent(Type type)
        {
            var found = components.FirstOrDefault(c => type.IsInstanceOfType(c));
            // A placeholder adds a missing concrete component on demand; Unity returns null here.
            if (found == null && placeholder && typeof(Component).IsAssignableFrom(type) && !type.IsAbstract)
                found = AddComponent(type);
            return found;
        }

        // On a placeholder that has none, the component is added to the object itself.
        public T GetComponentInChildren<T>(bool includeInactive = false) =>
            GetComponentsInChildren<T>(includeInactive) is var found && (found.Length > 0 || !placeholder) ? found.FirstOrDefault() : GetComponent<T>();

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var list = new List<T>();
            if (!includeInactive && !activeInHierarchy) return list.ToArray();
            list.AddRange(components.OfType<T>());
            foreach (var child in transform.children)
                list.AddRange(child.gameObject.GetComponentsInChildren<T>(includeInactive));
            return list.ToArray();
        }

        public T[] GetComponents<T>() => components.OfType<T>().ToArray();

        public static GameObject Find(string name)
        {
            if (name.Contains("/"))
            {
                var parts = name.TrimStart('/').Split(new[] { '/' }, 2);
                var root = All.FirstOrDefault(g => g.transform.parent == null && g.name == parts[0] && g.activeInHierarchy);
                var t = root?.transform.Find(parts[1]);
                return t != null && t.gameObject.activeInHierarchy ? t.gameObject : null;
            }
            return All.FirstOrDefault(g => g.name == name && g.activeInHierarchy);
        }

        /// <summary>
        /// A message that no component receives is dropped silently here, while Unity logs an error
        /// by default.
        /// </summary>
        public void SendMessage(string methodName, object value)
        {
            foreach (var c in components.OfType<MonoBehaviour>().ToList())
            {
                var method = c.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                    .FirstOrDefault(m => m.Name == methodName && m.GetParameters().Length <= 1);
                if (method == null) continue;
                method.Invoke(c, method.GetParameters().Length == 0 ? null : new[] { value });
            }
        }

        internal void DestroyHierarchy()
        {
            if (destroyed) return;
            foreach (var child in transform.children.ToList()) child.gameObject.DestroyHierarchy();
            foreach (var c in components.ToList())
                if (!(c is Transform)) RemoveComponent(c);
            transform.SetParent(null);
            destroyed = true;
            transform.destroyed = true;
            All.Remove(this);
        }

        internal GameObject CloneHierarchy(Transform parent)
        {
            var copy = new GameObject(name) { placeholder = placeholder, activeSelf_ = activeSelf_, tag = tag, layer = layer };
            copy.transform.SetParent(parent);
            foreach (var child in transform.children.ToList()) child.gameObject.CloneHierarchy(copy.transform);
            foreach (var c in components.Where(c => !(c is Transform)))
            {
                var cc = copy.AddComponent(c.GetType());
                foreach (var f in c.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                    .Where(f => f.IsPublic || f.GetCustomAttribute<SerializeField>() != null))
                    f.SetValue(cc, f.GetValue(c));
            }
            return copy;
        }
    }

    public class Component : Object
    {
        GameObject gameObject_;
        public GameObject gameObject { get => gameObject_; internal set => gameObject_ = value; }
        // As in Unity, a component's name is its GameObject's name.
        public override string name { get => gameObject_ != null ? gameObject_.name : base.name; set { if (gameObject_ != null) gameObject_.name = value; else base.name = value; } }
        public Transform transform => gameObject?.transform;

        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public Component GetComponent(Type type) => gameObject.GetComponent(type);
        public T GetComponentInChildren<T>(bool includeInactive = false) => gameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);
        public T[] GetComponents<T>() => gameObject.GetComponents<T>();
    }

    public class Transform : Component, IEnumerable
    {
        internal readonly List<Transform> children = new List<Transform>();
        public Transform parent { get; private set; }
        public int childCount => children.Count;

        public void SetParent(Transform p) => SetParent(p, true);

        public void SetParent(Transform p, bool worldPositionStays)
        {
            parent?.children.Remove(this);
            parent = p;
            p?.children.Add(this);
        }

        // On a placeholder the missing children are made on demand, named by their index.
        public Transform GetChild(int index)
        {
            while (gameObject.placeholder && children.Count <= index) Find(children.Count.ToString());
            return children[index];
        }

        // Slash-separated path below this transform. On a placeholder (a prefab the project doesn't ship) the child is made on demand.
        public Transform Find(string path)
        {
            var t = this;
            foreach (var part in path.Split('/'))
            {
                var next = t.children.FirstOrDefault(c => c.name == part);
                if (next == null && t.gameObject.placeholder)
                {
                    var go = new GameObject(part) { placeholder = true };
                    go.transform.SetParent(t);
                    next = go.transform;
                }
                if (next == null) return null;
                t = next;
            }
            return t;
        }

        public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();
    }

    public class RectTransform : Transform
    {
        public Vector2 sizeDelta { get; set; }
        /// <summary>
        /// Only sizeDelta is used, which matches Unity's rect only when the anchors coincide.
        /// </summary>
        public Rect rect => new Rect(0, 0, sizeDelta.x, sizeDelta.y);
    }

    public class Behaviour : Component
    {
        bool enabled_ = true;
        public bool enabled
        {
            get => enabled_;
            set
            {
                if (enabled_ == value) return;
                enabled_ = value;
                if (gameObject != null && gameObject.activeInHierarchy) SendEvent(value ? "OnEnable" : "OnDisable");
            }
        }
        public bool isActiveAndEnabled => enabled && gameObject.activeInHierarchy;

        internal void SendEvent(string name)
        {
            var method = FindMethod(GetType(), name);
            if (method == null) return;
            try { method.Invoke(this, null); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
        }

        internal static MethodInfo FindMethod(Type type, string name)
        {
            for (var t = type; t != null && t != typeof(Behaviour); t = t.BaseType)
            {
                var m = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (m != null) return m;
            }
            return null;
        }
    }

    public partial class MonoBehaviour : Behaviour
    {
        internal bool started;
        internal readonly List<Coroutine> coroutines = new List<Coroutine>();

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var coroutine = new Coroutine(routine);
            coroutines.Add(coroutine);
            coroutine.Step(Time.time);
            return coroutine;
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine == null) return;
            routine.done = true;
            coroutines.Remove(routine);
        }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));

        public static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            // Unity leaves the name of a new instance empty; this stub gives it the type's name.
            so.name = type.Name;
            Behaviour.FindMethod(type, "Awake")?.Invoke(so, null);
            Behaviour.FindMethod(type, "OnEnable")?.Invoke(so, null);
            return so;
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute { public Type m_Type0; public RequireComponent(Type type) { m_Type0 = type; } }
}
