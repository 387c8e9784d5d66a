// Stand-in for what the Unity Editor shows in editor windows and the Inspector, and for the user in front of them:
// - a bound PropertyField's contents: its [CustomPropertyDrawer]'s GUI, else a field for a value (text, toggle, enum,
//   integer) or a foldout of the fields of a class or list;
// - the binding update of every editor tick: a serialized value changed by code is shown and its field's change
//   callbacks run;
// - the Inspector, showing the selected object with its custom editor;
// - the user's eyes and hands: a panel printed as text (labels, fields with values, buttons, help boxes, trees), and a
//   button clicked, a field changed or a tree row chosen by the label shown.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEditor.UIElements;
using UnityEngine;
using UnityEngine.UIElements;

namespace UnityEditor.UIElements
{
    public partial class PropertyField
    {
        bool built;
        object shown;
        Action refresh;

        /// <summary>Bound to its object: the contents are made, then the change callbacks run once.</summary>
        internal void Bound()
        {
            EditorPanels.Hook();
            Build();
            if (refresh != null) shown = property.boxedValue;
            NotifyChanged();
        }

        /// <summary>The binding update: when the value differs from the one shown, it is shown and the change callbacks run.</summary>
        internal void Sync()
        {
            if (refresh == null) return;
            var now = property.boxedValue;
            if (Equals(now, shown)) return;
            shown = now;
            refresh();
            NotifyChanged();
        }

        void Build()
        {
            if (built || property == null) return;
            built = true;
            var type = property.valueType;
            var drawerType = EditorStandIn.Types().FirstOrDefault(t => typeof(PropertyDrawer).IsAssignableFrom(t) &&
                t.GetCustomAttributes<CustomPropertyDrawer>().Any(a => a.type == type));
            if (drawerType != null && ((PropertyDrawer)Activator.CreateInstance(drawerType, true)).CreatePropertyGUI(property) is VisualElement gui)
            {
                Add(gui);
                return;
            }

            var text = label ?? property.displayName;
            if (type == typeof(string)) Leaf(new TextField(text), () => property.stringValue ?? "", v => property.stringValue = v);
            else if (type == typeof(bool)) Leaf(new Toggle(text), () => property.boolValue, v => property.boolValue = v);
            else if (type.IsEnum) Leaf(new EnumField(text), () => (Enum)property.boxedValue, v => property.boxedValue = v);
            else if (type == typeof(int) || type == typeof(long)) Leaf(new IntegerField(text), () => property.intValue, v => property.intValue = v);
            else if (property.isArray)
            {
                var list = new Foldout { text = text };
                for (var i = 0; i < property.arraySize; i++) list.Add(new PropertyField(property.GetArrayElementAtIndex(i)));
                Add(list);
            }
            else if (type.IsClass)
            {
                var group = new Foldout { text = text };
                foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public))
                    group.Add(new PropertyField(property.FindPropertyRelative(field.Name)));
                Add(group);
            }
            else Add(new Label(text + ": " + property.boxedValue));
        }

        // A value field: shows the property, and writes it back (applied) when the user changes it.
        void Leaf<T>(BaseField<T> field, Func<T> read, Action<T> write)
        {
            field.SetValueWithoutNotify(read());
            field.RegisterValueChangedCallback(evt =>
            {
                write(evt.newValue);
                property.serializedObject.ApplyModifiedProperties();
                Sync();
            });
            refresh = () => field.SetValueWithoutNotify(read());
            Add(field);
        }
    }
}

namespace UnityEditor
{
    public static class EditorPanels
    {
        static bool hooked;
        static UnityEditor.Editor inspectorEditor;
        static VisualElement inspectorRoot;

        internal static void Hook()
        {
            if (hooked) return;
            hooked = true;
            StandInHost.Stepped += UpdateBindings;
        }

        /// <summary>What is on screen: the open editor windows' roots and the Inspector.</summary>
        public static IEnumerable<VisualElement> Panels =>
            EditorWindow.open.Select(w => w.rootVisualElement)
                .Concat(inspectorRoot != null && inspectorEditor.target == Selection.activeObject ? new[] { inspectorRoot } : Enumerable.Empty<VisualElement>()).ToList();

        /// <summary>The Inspector's contents for the selected object (made again when the selection changed); null when nothing is selected.</summary>
        public static VisualElement Inspector
        {
            get
            {
                var target = Selection.activeObject;
                if (target == null) return null;
                if (inspectorEditor == null || inspectorEditor.target != target)
                {
                    if (inspectorEditor != null) EditorStandIn.Message(inspectorEditor, "OnDisable");
                    inspectorEditor = UnityEditor.Editor.CreateEditor(target);
                    inspectorRoot = null;
                    EditorStandIn.Invoke(() =>
                    {
                        var root = inspectorEditor.CreateInspectorGUI() ?? new VisualElement();
                        root.Bind(inspectorEditor.serializedObject);
                        inspectorRoot = root;
                    });
                }
                return inspectorRoot;
            }
        }

        /// <summary>The binding update of one editor tick, for every panel on screen.</summary>
        public static void UpdateBindings()
        {
            foreach (var panel in Panels)
                foreach (var field in UQueryExtensions.Descendants(panel).OfType<PropertyField>().ToList())
                    EditorStandIn.Invoke(field.Sync);
        }

        /// <summary>The panel as the user sees it, one line per shown element; hidden elements and their contents are left out.</summary>
        public static string Describe(VisualElement root)
        {
            var text = new StringBuilder();
            Describe(root, 0, text);
            return text.ToString().TrimEnd();
        }

        /// <summary>Clicks the shown, enabled button with this text; "Group/Text" looks only inside the foldout or field "Group".</summary>
        public static void Click(VisualElement root, string text)
        {
            var button = Find<Button>(root, text, b => new[] { b.text, b.name });
            if (!button.enabledInHierarchy) throw new InvalidOperationException($"button '{text}' is disabled");
            Debug.Log($"[Editor] click {button.text}");
            EditorStandIn.Invoke(button.Click);
            UpdateBindings();
        }

        /// <summary>Sets the shown field with this label (text, toggle, enum, integer or dropdown field) as the user would type or pick it.</summary>
        public static void Set(VisualElement root, string label, string value)
        {
            var field = Find<VisualElement>(root, label, e => e is Toggle t ? new[] { t.text, t.label, t.name }
                : e is DropdownField d ? new[] { d.label, d.viewDataKey, d.name }
                : e is TextField tf ? new[] { tf.label, tf.name }
                : e is EnumField ef ? new[] { ef.label, ef.name }
                : e is IntegerField inf ? new[] { inf.label, inf.name }
                : new string[0]);
            if (!field.enabledInHierarchy) throw new InvalidOperationException($"field '{label}' is disabled");
            Debug.Log($"[Editor] set {label} = {value}");
            EditorStandIn.Invoke(() =>
            {
                switch (field)
                {
                    case Toggle toggle: toggle.value = bool.Parse(value); break;
                    case TextField textField: textField.value = value; break;
                    case IntegerField integer: integer.value = int.Parse(value, CultureInfo.InvariantCulture); break;
                    case EnumField enumField: enumField.value = (Enum)Enum.Parse(enumField.value.GetType(), value, true); break;
                    case DropdownField dropdown:
                        if (!dropdown.choices.Contains(value)) throw new ArgumentException($"'{value}' is not one of {string.Join(", ", dropdown.choices)}");
                        dropdown.value = value;
                        break;
                }
            });
            UpdateBindings();
        }

        /// <summary>Chooses the row with this text in the first tree shown.</summary>
        public static void Choose(VisualElement root, string row)
        {
            var tree = Shown(root).OfType<TreeView>().FirstOrDefault() ?? throw new ArgumentException("no tree shown");
            var rows = tree.Children().ToList();
            var index = rows.FindIndex(r => string.Equals(r.Q<Label>()?.text?.Trim(), row.Trim(), StringComparison.OrdinalIgnoreCase));
            if (index < 0) throw new ArgumentException($"no row '{row}' in the tree");
            Debug.Log($"[Editor] choose {row}");
            EditorStandIn.Invoke(() => tree.SetSelection(index));
            UpdateBindings();
        }

        /// <summary>The shown foldout (else property field) with this text ("Outer/Inner" for one inside another).</summary>
        public static VisualElement Group(VisualElement root, string path)
        {
            var scope = root;
            foreach (var group in path.Split('/'))
            {
                var shown = Shown(scope).Where(e => e != scope).ToList();
                scope = (VisualElement)shown.OfType<Foldout>().FirstOrDefault(f => Same(f.text, group)) ?? shown.OfType<PropertyField>().FirstOrDefault(p => Same(p.label, group))
                    ?? throw new ArgumentException($"no group '{group}' shown");
            }
            return scope;
        }

        static T Find<T>(VisualElement root, string path, Func<T, string[]> names) where T : VisualElement
        {
            var parts = path.Split('/');
            var scope = parts.Length > 1 ? Group(root, string.Join("/", parts.Take(parts.Length - 1))) : root;
            return Shown(scope).OfType<T>().FirstOrDefault(e => names(e).Any(n => Same(n, parts.Last())))
                ?? throw new ArgumentException($"no {typeof(T).Name.Replace("VisualElement", "field")} '{path}' shown");
        }

        static bool Same(string a, string b) => a != null && string.Equals(a.Trim(), b.Trim(), StringComparison.OrdinalIgnoreCase);

        static bool Hidden(VisualElement e) => e.resolvedStyle.display == DisplayStyle.None || (e.parent is Foldout f && !f.value);

        static IEnumerable<VisualElement> Shown(VisualElement e) =>
            Hidden(e) ? Enumerable.Empty<VisualElement>() : new[] { e }.Concat(e.Children().SelectMany(Shown));

        static void Describe(VisualElement e, int depth, StringBuilder text)
        {
            if (Hidden(e)) return;
            void Line(string line) => text.Append(' ', depth * 2).Append(line.Replace("\n", "\n" + new string(' ', depth * 2 + 2)))
                .Append(e.enabledInHierarchy ? "" : " (disabled)").Append('\n');
            var inner = depth;
            switch (e)
            {
                case HelpBox help: Line($"HelpBox {help.messageType}: {help.text}"); return;
                case Button button: Line($"Button [{button.text}]"); return;
                case Toggle toggle: Line($"Toggle [{(toggle.value ? "x" : " ")}] {(toggle.text ?? toggle.label)?.Trim()}"); return;
                case DropdownField dropdown: Line($"Dropdown {dropdown.label ?? dropdown.viewDataKey}: {dropdown.value} ({string.Join(", ", dropdown.choices)})"); return;
                case TextField field: Line($"Text {field.label}: \"{field.value}\""); return;
                case EnumField field: Line($"Enum {field.label}: {field.value}"); return;
                case IntegerField field: Line($"Integer {field.label}: {field.value}"); return;
                case ProgressBar bar: Line($"Progress {bar.title}: {bar.value:0}%"); return;
                case TreeView tree:
                    Line("Tree");
                    for (var i = 0; i < tree.rowCount && i < tree.childCount; i++)
                        text.Append(' ', (depth + 1 + tree.GetDepthForIndex(i)) * 2).Append(i == tree.selectedIndex ? "> " : "- ")
                            .Append(tree[i].Q<Label>()?.text).Append('\n');
                    return;
                case Label label:
                    Line(label.ClassListContains("guide-text__head1") ? "# " + label.text
                        : label.ClassListContains("guide-text__head2") ? "## " + label.text
                        : label.ClassListContains("guide-text__code-label") ? "Code: " + label.text
                        : $"Label \"{label.text}\"");
                    return;
                case Foldout foldout:
                    Line($"Foldout {foldout.text}{(foldout.value ? "" : " (closed)")}");
                    inner++;
                    break;
                default:
                    if (e.style.backgroundImage.value is Texture2D image) Line($"Image {image.width}x{image.height}");
                    if (e.ClassListContains("guide-text__numberic")) { Line("List item"); inner++; }
                    break;
            }
            foreach (var child in e.Children().ToList()) Describe(child, inner, text);
        }
    }
}
