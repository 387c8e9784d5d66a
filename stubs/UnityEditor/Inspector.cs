// Stand-in for UnityEditor's windows and inspectors: EditorWindow, Editor (custom editors), PropertyDrawer, and a
// serialized view of an object's fields (SerializedObject/SerializedProperty) read and written by reflection;
// plus UnityEditor.UIElements (PropertyField, binding).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine;
using UnityEngine.UIElements;

namespace UnityEditor
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class CustomEditor : Attribute
    {
        public Type inspectedType { get; }
        public CustomEditor(Type inspectedType) { this.inspectedType = inspectedType; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class CustomPropertyDrawer : Attribute
    {
        public Type type { get; }
        public CustomPropertyDrawer(Type type) { this.type = type; }
    }

    public partial class EditorWindow : ScriptableObject
    {
        internal static readonly List<EditorWindow> open = new List<EditorWindow>();

        public VisualElement rootVisualElement { get; } = new VisualElement();
        public Vector2 minSize { get; set; }
        public Vector2 maxSize { get; set; }
        public GUIContent titleContent { get; set; } = new GUIContent("");

        /// <summary>The open window of type T, or a new one: OnEnable runs as it is made, then CreateGUI.</summary>
        public static T GetWindow<T>(bool utility) where T : EditorWindow
        {
            // The utility argument is ignored here; in Unity, true opens the window as a floating
            // utility window. This stub also never calls Show, so the window is only added to the
            // open list.
            var window = open.OfType<T>().FirstOrDefault();
            if (window != null) return window;
            window = CreateInstance<T>();
            open.Add(window);
            Debug.Log($"[Editor] window {typeof(T).Name} opened");
            var createGUI = typeof(T).GetMethod("CreateGUI", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            if (createGUI != null) EditorStandIn.Invoke(createGUI, window, null);
            return window;
        }

        public void Close()
        {
            if (!open.Remove(this)) return;
            Debug.Log($"[Editor] window {GetType().Name} closed");
            EditorStandIn.Message(this, "OnDisable");
            EditorStandIn.Message(this, "OnDestroy");
        }
    }

    public partial class Editor : ScriptableObject
    {
        public UnityEngine.Object target { get; internal set; }
        public SerializedObject serializedObject { get; internal set; }

        public virtual VisualElement CreateInspectorGUI() => null;

        /// <summary>An editor for the object: its [CustomEditor] class when there is one, with target set before OnEnable.</summary>
        public static Editor CreateEditor(UnityEngine.Object targetObject)
        {
            var type = EditorStandIn.Types().FirstOrDefault(t => typeof(Editor).IsAssignableFrom(t) &&
                t.GetCustomAttributes<CustomEditor>().Any(a => a.inspectedType.IsInstanceOfType(targetObject))) ?? typeof(Editor);
            var editor = (Editor)Activator.CreateInstance(type, true);
            editor.target = targetObject;
            editor.serializedObject = new SerializedObject(targetObject);
            editor.name = type.Name;
            EditorStandIn.Message(editor, "OnEnable");
            return editor;
        }
    }

    public abstract partial class PropertyDrawer
    {
        public virtual VisualElement CreatePropertyGUI(SerializedProperty property) => null;
    }

    public partial class SerializedObject
    {
        public UnityEngine.Object targetObject { get; }
        public SerializedObject(UnityEngine.Object obj) { targetObject = obj; }

        public SerializedProperty FindProperty(string propertyPath)
        {
            SerializedProperty property = null;
            foreach (var name in propertyPath.Split('.'))
                property = property == null ? SerializedProperty.Field(this, null, targetObject, name) : property.FindPropertyRelative(name);
            return property;
        }

        /// <summary>Values are written to the object at once; this marks it changed, as applying does in the Editor.</summary>
        public bool ApplyModifiedProperties()
        {
            // This always returns true, unlike Unity, which returns whether any modified values
            // were applied. In Unity, property writes stay buffered until this call, but here each
            // setter has already changed the object.
            EditorUtility.SetDirty(targetObject);
            return true;
        }
    }

    public partial class SerializedProperty
    {
        readonly Func<object> get;
        readonly Action<object> set;
        public SerializedObject serializedObject { get; }
        public string name { get; }
        public string propertyPath { get; }
        public Type valueType { get; }

        SerializedProperty(SerializedObject owner, string path, string name, Type type, Func<object> get, Action<object> set)
        {
            serializedObject = owner; propertyPath = path; this.name = name; valueType = type; this.get = get; this.set = set;
        }

        internal static SerializedProperty Field(SerializedObject owner, SerializedProperty parent, object container, string name)
        {
            // The stub reflects over every instance field of the declared type, including private
            // fields without [SerializeField] and fields Unity does not serialize, which Unity's
            // SerializedObject does not expose. An unknown name gives null here, as FindProperty
            // does in Unity.
            var field = container?.GetType().GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (field == null) return null;
            return new SerializedProperty(owner, parent == null ? name : parent.propertyPath + "." + name, name, field.FieldType,
                () => field.GetValue(container), v => field.SetValue(container, v));
        }

        public string displayName => name.StartsWith("Element ") ? name : Nicify(name);

        public SerializedProperty FindPropertyRelative(string relativePropertyPath) =>
            Field(serializedObject, this, get(), relativePropertyPath);

        public object boxedValue { get => get(); set => set(value); }
        public bool boolValue { get => (bool)get(); set => set(value); }
        public string stringValue { get => (string)get(); set => set(value); }
        public int intValue { get => Convert.ToInt32(get()); set => set(Convert.ChangeType(value, valueType)); }
        public int enumValueIndex
        {
            get => Array.IndexOf(Enum.GetValues(valueType), get());
            set => set(Enum.GetValues(valueType).GetValue(value));
        }

        public bool isArray => typeof(IList).IsAssignableFrom(valueType);
        public int arraySize => (get() as IList)?.Count ?? 0;

        public SerializedProperty GetArrayElementAtIndex(int index)
        {
            var list = (IList)get();
            var type = valueType.IsArray ? valueType.GetElementType() : valueType.GetGenericArguments().FirstOrDefault() ?? typeof(object);
            return new SerializedProperty(serializedObject, $"{propertyPath}.Array.data[{index}]", "Element " + index, type,
                () => list[index], v => list[index] = v);
        }

        // As the Editor labels fields: "appGroup" -> "App Group", "useAutoUpdate" -> "Use Auto Update".
        static string Nicify(string name)
        {
            // Unity's ObjectNames.NicifyVariableName also drops a leading "m_" or "_" (so
            // "m_appGroup" becomes "App Group"). This stub keeps such prefixes, which gives "M_app
            // Group" for "m_appGroup".
            var text = new StringBuilder();
            for (var i = 0; i < name.Length; i++)
            {
                var c = name[i];
                if (i > 0 && char.IsUpper(c) && (char.IsLower(name[i - 1]) || (i + 1 < name.Length && char.IsLower(name[i + 1]))))
                    text.Append(' ');
                text.Append(i == 0 ? char.ToUpperInvariant(c) : c);
            }
            return text.ToString();
        }
    }
}

namespace UnityEditor.UIElements
{
    public class SerializedPropertyChangeEvent : EventBase
    {
        public SerializedProperty changedProperty { get; set; }
    }

    /// <summary>A field showing one serialized property; its change callbacks run when it is bound and when the value changes.</summary>
    public partial class PropertyField : VisualElement
    {
        readonly List<EventCallback<SerializedPropertyChangeEvent>> changeCallbacks = new List<EventCallback<SerializedPropertyChangeEvent>>();
        public SerializedProperty property { get; }
        public string label { get; set; }

        public PropertyField(SerializedProperty property) : this(property, null) { }
        public PropertyField(SerializedProperty property, string label)
        {
            this.property = property;
            this.label = label ?? property?.displayName;
        }

        public void RegisterValueChangeCallback(EventCallback<SerializedPropertyChangeEvent> callback) => changeCallbacks.Add(callback);

        internal void NotifyChanged()
        {
            foreach (var callback in changeCallbacks.ToList())
                callback(new SerializedPropertyChangeEvent { changedProperty = property });
        }
    }

    public static class BindingExtensions
    {
        public static void Bind(this VisualElement element, SerializedObject obj)
        {
            if (element is PropertyField field) field.Bound();
            foreach (var child in element.Children().ToList()) child.Bind(obj);
        }
    }
}
