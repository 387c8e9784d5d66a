// Stand-in for UnityEngine.Events, UnityEngine.UI and TextMeshPro (TMPro): components that hold their state
// so that the host can read what a screen shows and act as the user (click, type).
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public class UnityEvent
    {
        readonly List<UnityAction> listeners = new List<UnityAction>();
        public void AddListener(UnityAction call) => listeners.Add(call);
        public void Invoke() { foreach (var l in listeners.ToArray()) l(); }
    }

    public class UnityEvent<T0>
    {
        readonly List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();
        public void AddListener(UnityAction<T0> call) => listeners.Add(call);
        public void Invoke(T0 arg0) { foreach (var l in listeners.ToArray()) l(arg0); }
    }
}

namespace UnityEngine.EventSystems
{
    public class UIBehaviour : MonoBehaviour { }
}

namespace UnityEngine.UI
{
    using UnityEngine.Events;
    using UnityEngine.EventSystems;

    public class Graphic : UIBehaviour
    {
        public virtual Color color { get; set; } = Color.white;
    }

    public class MaskableGraphic : Graphic { }

    public class Image : MaskableGraphic
    {
        public Sprite sprite { get; set; }
    }

    public class RawImage : MaskableGraphic
    {
        public Texture texture { get; set; }
    }

    public partial class Text : MaskableGraphic
    {
        public string text { get; set; } = "";
    }

    public class Selectable : UIBehaviour
    {
        public bool interactable { get; set; } = true;
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();
    }

    public class Toggle : Selectable
    {
        public class ToggleEvent : UnityEvent<bool> { }
        bool isOn_;
        public ToggleEvent onValueChanged { get; set; } = new ToggleEvent();
        public bool isOn { get => isOn_; set { if (isOn_ == value) return; isOn_ = value; onValueChanged.Invoke(value); } }
    }

    public abstract class LayoutGroup : UIBehaviour
    {
        public RectOffset padding { get; set; } = new RectOffset();
        protected RectTransform rectTransform => (RectTransform)transform;
        /// <summary>
        /// Both layout passes are empty in this stub, and GridLayoutGroup overrides neither. Its
        /// cell size, spacing and constraint are only stored, and no child is moved or sized. In
        /// Unity the grid places its children in cells from these values.
        /// </summary>
        public virtual void SetLayoutHorizontal() { }
        public virtual void SetLayoutVertical() { }
    }

    public class GridLayoutGroup : LayoutGroup
    {
        public enum Constraint { Flexible = 0, FixedColumnCount = 1, FixedRowCount = 2 }
        public Vector2 cellSize { get; set; } = new Vector2(100, 100);
        public Vector2 spacing { get; set; }
        public Constraint constraint { get; set; }
        public int constraintCount { get; set; } = 2;
    }
}

namespace TMPro
{
    using UnityEngine;
    using UnityEngine.Events;
    using UnityEngine.UI;

    public class TMP_Text : MaskableGraphic
    {
        public virtual string text { get; set; } = "";
        // A fixed advance per character stands in for the font's metrics.
        public float preferredWidth => (text ?? "").Length * 10f;
    }

    public class TextMeshProUGUI : TMP_Text { }

    public class TMP_InputField : Selectable
    {
        public delegate char OnValidateInput(string text, int charIndex, char addedChar);
        public class OnChangeEvent : UnityEvent<string> { }

        string text_ = "";
        public OnValidateInput onValidateInput;
        public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();
        public int characterLimit { get; set; }

        public string text
        {
            get => text_;
            set
            {
                value = value ?? "";
                if (text_ == value) return;
                text_ = value;
                onValueChanged.Invoke(text_);
            }
        }

        /// <summary>What typing a character does: the validator may change or drop it ('\0').</summary>
        public void Type(char c)
        {
            if (onValidateInput != null) c = onValidateInput(text_, text_.Length, c);
            if (c == '\0' || (characterLimit > 0 && text_.Length >= characterLimit)) return;
            text = text_ + c;
        }
    }
}
