// Stand-in for Unity's immediate-mode GUI (UnityEngine.GUI, GUILayout, GUILayoutOption) and Screen. Nothing is drawn:
// each frame StandInHost.Step calls OnGUI of the active behaviours through StandInGUI.Draw, which records the controls the
// pass shows (boxes, labels, buttons, text fields with their values, textures). The host reads them (StandInGUI.Controls,
// Describe) and acts as the user: a queued button press or text entry is answered on the next OnGUI pass.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Screen
    {
        public static int width { get; internal set; } = 1280;
        public static int height { get; internal set; } = 720;
    }

    public sealed class GUILayoutOption
    {
        internal readonly string name;
        internal readonly float value;
        internal GUILayoutOption(string name, float value) { this.name = name; this.value = value; }
    }

    public static class GUI
    {
        public static void Box(Rect position, string text) => StandInGUI.Add("box", text);
        public static void DrawTexture(Rect position, Texture image) =>
            StandInGUI.Add("texture", image == null ? "" : $"{image.name} {image.width}x{image.height}");
    }

    public static class GUILayout
    {
        public static void BeginArea(Rect screenRect) { }
        public static void EndArea() { }
        public static Vector2 BeginScrollView(Vector2 scrollPosition, params GUILayoutOption[] options) => scrollPosition;
        public static void EndScrollView() { }
        public static void BeginHorizontal(params GUILayoutOption[] options) { }
        public static void EndHorizontal() { }
        public static void FlexibleSpace() { }
        public static void Space(float pixels) { }
        public static GUILayoutOption MaxHeight(float maxHeight) => new GUILayoutOption("MaxHeight", maxHeight);
        public static void Label(string text, params GUILayoutOption[] options) => StandInGUI.Add("label", text);
        public static bool Button(string text, params GUILayoutOption[] options) => StandInGUI.Button(text);
        public static string TextField(string text, params GUILayoutOption[] options) => StandInGUI.TextField(text);
    }

    /// <summary>What the OnGUI passes of the last frame showed, and the user's queued actions.</summary>
    public static class StandInGUI
    {
        public sealed class Control
        {
            public MonoBehaviour owner { get; internal set; }
            public string kind { get; internal set; }   // box, label, button, textfield, texture
            public string text { get; internal set; }
            internal int indexInOwner;                   // n-th control of its kind in the owner's pass
            public override string ToString() => $"{kind}: {text}";
        }

        static readonly Dictionary<MonoBehaviour, List<Control>> shown = new Dictionary<MonoBehaviour, List<Control>>();
        static readonly List<(MonoBehaviour owner, int index, string text)> presses = new List<(MonoBehaviour, int, string)>();
        static readonly Dictionary<(MonoBehaviour, int), string> typing = new Dictionary<(MonoBehaviour, int), string>();
        static MonoBehaviour current;
        static List<Control> pass;

        /// <summary>The controls the live behaviours' last OnGUI passes showed, in drawing order.</summary>
        public static IReadOnlyList<Control> Controls
        {
            get
            {
                foreach (var gone in shown.Keys.Where(b => b == null || !b.isActiveAndEnabled).ToList()) shown.Remove(gone);
                return shown.Values.SelectMany(c => c).ToList();
            }
        }

        /// <summary>One line per control; text fields are numbered from 1 (the number Type takes).</summary>
        public static string Describe()
        {
            int field = 0;
            return string.Join(Environment.NewLine, Controls
                .Where(c => c.kind != "box" || !string.IsNullOrEmpty(c.text))
                .Select(c => c.kind == "textfield" ? $"[{c.owner.GetType().Name}] field {++field}: \"{c.text}\"" : $"[{c.owner.GetType().Name}] {c}"));
        }

        /// <summary>Queues a press of the button with this text; the next OnGUI pass that draws it answers true once.</summary>
        public static void Press(string buttonText)
        {
            var button = Controls.FirstOrDefault(c => c.kind == "button" && c.text == buttonText);
            presses.Add((button?.owner, button?.indexInOwner ?? -1, buttonText));
        }

        /// <summary>Queues typing: text field number n (from 1, as Describe shows) gets this value on the next pass.</summary>
        public static bool Type(int field, string value)
        {
            var target = Controls.Where(c => c.kind == "textfield").ElementAtOrDefault(field - 1);
            if (target == null) return false;
            typing[(target.owner, target.indexInOwner)] = value;
            return true;
        }

        /// <summary>Calls the behaviour's OnGUI, if it has one, and records what it shows.</summary>
        public static void Draw(MonoBehaviour behaviour)
        {
            var method = Behaviour.FindMethod(behaviour.GetType(), "OnGUI");
            if (method == null) return;
            current = behaviour;
            pass = new List<Control>();
            try { method.Invoke(behaviour, null); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
            finally
            {
                shown[behaviour] = pass;
                current = null;
                pass = null;
            }
        }

        internal static Control Add(string kind, string text)
        {
            if (pass == null) return null;  // GUI calls outside an OnGUI pass show nothing
            var control = new Control { owner = current, kind = kind, text = text ?? "", indexInOwner = pass.Count(c => c.kind == kind) };
            pass.Add(control);
            return control;
        }

        internal static bool Button(string text)
        {
            var control = Add("button", text);
            if (control == null) return false;
            var press = presses.FindIndex(p => p.text == control.text && (p.owner == null || (p.owner == current && p.index == control.indexInOwner)));
            if (press < 0) return false;
            presses.RemoveAt(press);
            return true;
        }

        internal static string TextField(string text)
        {
            var control = Add("textfield", text);
            if (control == null) return text;
            if (typing.TryGetValue((current, control.indexInOwner), out var typed))
            {
                typing.Remove((current, control.indexInOwner));
                control.text = text = typed;
            }
            return text;
        }
    }
}
