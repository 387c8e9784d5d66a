// Stand-in for UnityEngine.UIElements (the Editor's UI toolkit): a real element tree with class lists, inline style
// values, value-change callbacks and the controls the setting tools (MidaVex.Setting) build. Nothing is drawn.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.UIElements
{
    public delegate void EventCallback<in TEventType>(TEventType evt);

    public class EventBase { }

    public class ChangeEvent<T> : EventBase
    {
        public T newValue { get; set; }
        /// <summary>
        /// The previous value is dropped, so this stub's event carries only newValue. Unity's
        /// ChangeEvent also exposes previousValue.
        /// </summary>
        public static ChangeEvent<T> GetPooled(T previousValue, T newValue) => new ChangeEvent<T> { newValue = newValue };
    }

    public enum DisplayStyle { Flex, None }
    public enum Justify { FlexStart, Center, FlexEnd, SpaceBetween, SpaceAround }
    public enum ScrollerVisibility { Auto, AlwaysVisible, Hidden }
    public enum HelpBoxMessageType { None, Info, Warning, Error }

    public struct StyleLength { public float value; public StyleLength(float v) { value = v; } public static implicit operator StyleLength(float v) => new StyleLength(v); }
    public struct StyleFloat { public float value; public StyleFloat(float v) { value = v; } public static implicit operator StyleFloat(float v) => new StyleFloat(v); }
    public struct StyleColor { public Color value; public StyleColor(Color v) { value = v; } }
    public struct StyleEnum<T> where T : struct { public T value; public StyleEnum(T v) { value = v; } public static implicit operator StyleEnum<T>(T v) => new StyleEnum<T>(v); }
    public struct StyleBackground { public Texture2D value; public StyleBackground(Texture2D v) { value = v; } public static implicit operator StyleBackground(Texture2D v) => new StyleBackground(v); }
    public struct Angle { public float value; public Angle(float degrees) { value = degrees; } public static Angle Degrees(float value) => new Angle(value); }
    public struct Rotate { public Angle angle; public Rotate(Angle angle) { this.angle = angle; } }
    public struct StyleRotate { public Rotate value; public StyleRotate(Rotate v) { value = v; } }

    public interface IStyle
    {
        StyleLength marginLeft { get; set; }
        StyleLength marginTop { get; set; }
        StyleLength width { get; set; }
        StyleLength height { get; set; }
        StyleFloat borderTopWidth { get; set; }
        StyleFloat borderBottomWidth { get; set; }
        StyleFloat borderLeftWidth { get; set; }
        StyleFloat borderRightWidth { get; set; }
        StyleColor borderTopColor { get; set; }
        StyleColor borderBottomColor { get; set; }
        StyleColor borderLeftColor { get; set; }
        StyleColor borderRightColor { get; set; }
        StyleEnum<DisplayStyle> display { get; set; }
        StyleFloat flexGrow { get; set; }
        StyleFloat flexShrink { get; set; }
        StyleEnum<Justify> justifyContent { get; set; }
        StyleBackground backgroundImage { get; set; }
        StyleRotate rotate { get; set; }
    }

    public interface IResolvedStyle
    {
        Rotate rotate { get; }
        DisplayStyle display { get; }
    }

    internal sealed class InlineStyle : IStyle, IResolvedStyle
    {
        public StyleLength marginLeft { get; set; }
        public StyleLength marginTop { get; set; }
        public StyleLength width { get; set; }
        public StyleLength height { get; set; }
        public StyleFloat borderTopWidth { get; set; }
        public StyleFloat borderBottomWidth { get; set; }
        public StyleFloat borderLeftWidth { get; set; }
        public StyleFloat borderRightWidth { get; set; }
        public StyleColor borderTopColor { get; set; }
        public StyleColor borderBottomColor { get; set; }
        public StyleColor borderLeftColor { get; set; }
        public StyleColor borderRightColor { get; set; }
        public StyleEnum<DisplayStyle> display { get; set; }
        public StyleFloat flexGrow { get; set; }
        public StyleFloat flexShrink { get; set; }
        public StyleEnum<Justify> justifyContent { get; set; }
        public StyleBackground backgroundImage { get; set; }
        public StyleRotate rotate { get; set; }
        Rotate IResolvedStyle.rotate => rotate.value;
        DisplayStyle IResolvedStyle.display => display.value;
    }

    public class StyleSheet : ScriptableObject { }

    public sealed class VisualElementStyleSheetSet
    {
        readonly List<StyleSheet> sheets = new List<StyleSheet>();
        public void Add(StyleSheet styleSheet) { if (styleSheet != null && !sheets.Contains(styleSheet)) sheets.Add(styleSheet); }
        public int count => sheets.Count;
    }

    public interface IVisualElementScheduledItem
    {
        IVisualElementScheduledItem StartingIn(long delayMs);
    }

    public interface IVisualElementScheduler
    {
        IVisualElementScheduledItem Execute(Action timerUpdateEvent);
    }

    // Scheduled work is kept, not run: nothing in the stand-in draws frames for it.
    internal sealed class Scheduler : IVisualElementScheduler
    {
        internal readonly List<ScheduledItem> items = new List<ScheduledItem>();
        public IVisualElementScheduledItem Execute(Action timerUpdateEvent)
        {
            var item = new ScheduledItem { action = timerUpdateEvent };
            items.Add(item);
            return item;
        }
    }

    internal sealed class ScheduledItem : IVisualElementScheduledItem
    {
        internal Action action;
        internal long delayMs;
        public IVisualElementScheduledItem StartingIn(long delayMs) { this.delayMs = delayMs; return this; }
    }

    public partial class VisualElement
    {
        readonly List<VisualElement> children = new List<VisualElement>();
        readonly List<string> classes = new List<string>();
        readonly InlineStyle inlineStyle = new InlineStyle();
        internal readonly List<(Type type, Delegate callback)> callbacks = new List<(Type, Delegate)>();

        public string name { get; set; } = "";
        public string viewDataKey { get; set; }
        public string tooltip { get; set; }
        public VisualElement parent { get; private set; }
        public IStyle style => inlineStyle;
        /// <summary>
        /// This reads back the inline values set through style, with no style sheet or layout
        /// applied. In Unity, resolvedStyle holds the values computed after style resolution and
        /// layout.
        /// </summary>
        public IResolvedStyle resolvedStyle => inlineStyle;
        public VisualElementStyleSheetSet styleSheets { get; } = new VisualElementStyleSheetSet();
        public IVisualElementScheduler schedule { get; } = new Scheduler();
        public bool enabledSelf { get; private set; } = true;
        public bool enabledInHierarchy => enabledSelf && (parent == null || parent.enabledInHierarchy);
        public int childCount => children.Count;
        public VisualElement this[int index] => children[index];

        public virtual void Add(VisualElement child)
        {
            child.parent?.children.Remove(child);
            child.parent = this;
            children.Add(child);
        }

        public void Clear()
        {
            foreach (var child in children) child.parent = null;
            children.Clear();
        }

        public IEnumerable<VisualElement> Children() => children;
        public void AddToClassList(string className) { if (!classes.Contains(className)) classes.Add(className); }
        public bool ClassListContains(string cls) => classes.Contains(cls);
        public void SetEnabled(bool value) => enabledSelf = value;

        public void RegisterCallback<TEventType>(EventCallback<TEventType> callback) where TEventType : EventBase =>
            callbacks.Add((typeof(TEventType), callback));

        /// <summary>
        /// Runs this element's own callbacks for exactly that event type, at once and in
        /// registration order, over a copy so a callback may register more. Unity dispatches the
        /// event through the element's panel, where it can trickle down and bubble up through
        /// ancestors.
        /// </summary>
        internal void SendEvent<TEventType>(TEventType evt) where TEventType : EventBase
        {
            foreach (var (type, callback) in callbacks.ToList())
                if (type == typeof(TEventType)) ((EventCallback<TEventType>)callback)(evt);
        }
    }

    public static class UQueryExtensions
    {
        /// <summary>The first element of type T (the element itself or a descendant, depth first) with the given name and class.</summary>
        public static T Q<T>(this VisualElement e, string name = null, string className = null) where T : VisualElement =>
            Descendants(e).OfType<T>().FirstOrDefault(x => (name == null || x.name == name) && (className == null || x.ClassListContains(className)));

        internal static IEnumerable<VisualElement> Descendants(VisualElement e) =>
            new[] { e }.Concat(e.Children().SelectMany(Descendants));
    }

    public class BindableElement : VisualElement { }

    public class TextElement : BindableElement
    {
        public virtual string text { get; set; } = "";
    }

    public interface ITextSelection
    {
        bool isSelectable { get; set; }
    }

    public partial class Label : TextElement
    {
        sealed class Selection : ITextSelection { public bool isSelectable { get; set; } }
        public ITextSelection selection { get; } = new Selection();
        public Label() { }
        public Label(string text) { this.text = text; }
    }

    public partial class Button : TextElement
    {
        public event Action clicked;
        public Button() { }
        public Button(Action clickEvent) { clicked += clickEvent; }
    }

    public interface INotifyValueChanged<T> { }

    public static class INotifyValueChangedExtensions
    {
        public static bool RegisterValueChangedCallback<T>(this INotifyValueChanged<T> control, EventCallback<ChangeEvent<T>> callback)
        {
            if (!(control is VisualElement element)) return false;
            element.RegisterCallback(callback);
            return true;
        }
    }

    public abstract class BaseField<TValueType> : BindableElement, INotifyValueChanged<TValueType>
    {
        TValueType current;
        public string label { get; set; }

        public virtual TValueType value
        {
            get => current;
            set
            {
                if (EqualityComparer<TValueType>.Default.Equals(current, value)) return;
                var previous = current;
                current = value;
                SendEvent(ChangeEvent<TValueType>.GetPooled(previous, value));
            }
        }

        public void SetValueWithoutNotify(TValueType newValue) => current = newValue;
    }

    public partial class Toggle : BaseField<bool>
    {
        public string text { get; set; }
        public Toggle() { }
        public Toggle(string label) { this.label = label; }
    }

    public partial class DropdownField : BaseField<string>
    {
        public List<string> choices { get; set; }
        public DropdownField(List<string> choices, int defaultIndex)
        {
            this.choices = choices;
            if (defaultIndex >= 0 && defaultIndex < choices.Count) SetValueWithoutNotify(choices[defaultIndex]);
        }
    }

    public partial class Foldout : BindableElement, INotifyValueChanged<bool>
    {
        bool open = true;
        public string text { get; set; }
        public bool value
        {
            get => open;
            set
            {
                if (open == value) return;
                open = value;
                SendEvent(ChangeEvent<bool>.GetPooled(!value, value));
            }
        }
    }

    public partial class HelpBox : VisualElement
    {
        readonly Label label = new Label();
        public HelpBox() { Add(label); }
        public HelpBox(string text, HelpBoxMessageType messageType) : this() { this.text = text; this.messageType = messageType; }
        public string text { get => label.text; set => label.text = value; }
        public HelpBoxMessageType messageType { get; set; }
    }

    public partial class ScrollView : VisualElement
    {
        public ScrollerVisibility horizontalScrollerVisibility { get; set; }
    }

    public partial class ProgressBar : BindableElement
    {
        public string title { get; set; }
        public float value { get; set; }
    }

    public readonly struct TreeViewItemData<T>
    {
        readonly List<TreeViewItemData<T>> children_;
        public int id { get; }
        public T data { get; }
        public IEnumerable<TreeViewItemData<T>> children => children_ ?? Enumerable.Empty<TreeViewItemData<T>>();

        public TreeViewItemData(int id, T data, List<TreeViewItemData<T>> children = null)
        {
            this.id = id;
            this.data = data;
            children_ = children;
        }
    }

    /// <summary>A tree shown as its rows in order (all expanded); row indices count the shown rows.</summary>
    public partial class TreeView : VisualElement
    {
        readonly List<(int id, object data, int depth)> rows = new List<(int, object, int)>();
        IList roots;
        public Func<VisualElement> makeItem { get; set; }
        public Action<VisualElement, int> bindItem { get; set; }
        public int selectedIndex { get; private set; } = -1;
        public event Action<IEnumerable<int>> selectedIndicesChanged;

        public void SetRootItems<T>(IList<TreeViewItemData<T>> rootItems)
        {
            roots = (IList)rootItems;
            rows.Clear();
            void Walk(IEnumerable<TreeViewItemData<T>> items, int depth)
            {
                foreach (var item in items)
                {
                    rows.Add((item.id, item.data, depth));
                    Walk(item.children, depth + 1);
                }
            }
            Walk(rootItems, 0);
        }

        public void ExpandAll() { }

        public T GetItemDataForIndex<T>(int index) => (T)rows[index].data;
        public int GetDepthForIndex(int index) => rows[index].depth;
        public int rowCount => rows.Count;

        /// <summary>
        /// Makes and binds one element for every row and adds them all as direct children, so
        /// childCount equals rowCount. Unity's TreeView creates only the rows it shows and recycles
        /// them while scrolling.
        /// </summary>
        public void Rebuild()
        {
            Clear();
            if (makeItem == null) return;
            for (var i = 0; i < rows.Count; i++)
            {
                var row = makeItem();
                bindItem?.Invoke(row, i);
                Add(row);
            }
        }

        public void SetSelection(int index)
        {
            if (index < 0 || index >= rows.Count) return;
            selectedIndex = index;
            selectedIndicesChanged?.Invoke(new[] { index });
        }
    }
}
