using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace ExampleHost
{
    // The host as the screen and the user's hands: prints the active UI objects (texts, input values, buttons, keypads)
    // and presses buttons, types into input fields and taps keypad keys by the object's path. A path runs from a root
    // object ("SetPasswordUI(Clone)/Canvas/MainLayout/ConfirmButton") or is its unique end ("MainLayout/ConfirmButton";
    // if several objects match, the newest one is taken); equal sibling names are told apart by "[index]".
    public partial class Globals
    {
        static readonly List<string> log = new List<string>();
        static Globals() => Application.logMessageReceived += (message, stackTrace, type) => { lock (log) log.Add(message); };

        /// <summary>The last verification code the SDK "sent" to the player (by text message or e-mail, i.e. to the log).</summary>
        public string VerificationCode()
        {
            lock (log)
                return log.Select(m => Regex.Match(m, @"verification code is (\d+)")).LastOrDefault(m => m.Success)?.Groups[1].Value
                    ?? throw new InvalidOperationException("no verification code was sent");
        }

        /// <summary>Prints what is on screen: every active object that shows a text, an input field, a button or a keypad.</summary>
        public void Screen()
        {
            foreach (var root in SceneManager.GetActiveScene().GetRootGameObjects().Where(g => g.activeInHierarchy))
            {
                var lines = new List<string>();
                foreach (var child in Children(root.transform).Where(c => c.t.gameObject.activeInHierarchy))
                    Describe(child.t, child.name, lines);
                if (lines.Count == 0) continue;
                Console.WriteLine($"[screen] {root.name}");
                foreach (var line in lines) Console.WriteLine("  " + line);
            }
        }

        /// <summary>Presses the button at the path (a keypad key too) and runs the frames that bring the answer.</summary>
        public void Press(string path)
        {
            var button = FindObject(path).GetComponents<Button>().FirstOrDefault() ?? throw new ArgumentException($"no button at {path}");
            if (!button.interactable) throw new InvalidOperationException($"{path} is disabled");
            button.onClick.Invoke();
            Wait(0.25f);
        }

        /// <summary>Types the text into the input field at the path, one character at a time as a keyboard does.</summary>
        public void Type(string path, string text)
        {
            var field = FindObject(path).GetComponents<TMP_InputField>().FirstOrDefault() ?? throw new ArgumentException($"no input field at {path}");
            foreach (var c in text) field.Type(c);
            Wait(0.05f);
        }

        /// <summary>Taps, on the newest keypad screen, the keys that show these digits.</summary>
        public void Keys(string digits)
        {
            foreach (var digit in digits)
            {
                var (screen, key) = Keypads().LastOrDefault();
                if (screen == null) throw new InvalidOperationException("no keypad on screen");
                var index = key.IndexOf(digit);
                if (index < 0) throw new ArgumentException($"no key {digit}");
                var grid = Descendants(screen.transform).First(t => t.name == "GridLayout");
                grid.GetChild(index < 9 ? index : 10).GetComponents<Button>().First().onClick.Invoke();
                Wait(0.05f);
            }
        }

        static void Describe(Transform t, string path, List<string> lines)
        {
            var go = t.gameObject;
            var button = go.GetComponents<Button>().FirstOrDefault();
            var field = go.GetComponents<TMP_InputField>().FirstOrDefault();
            var text = go.GetComponents<TMP_Text>().FirstOrDefault();
            var keypad = Keypads().FirstOrDefault(k => t.name == "GridLayout" && Descendants(k.screen.transform).Contains(t));
            if (keypad.screen != null)
            {
                lines.Add($"{path}  keypad [{string.Join(" ", KeyLabels(t, keypad.key))}]");
                return;
            }
            if (t.name == "Asterisks")
                lines.Add($"{path}  entered {t.Cast<Transform>().Count(c => c.gameObject.activeSelf)} digits");
            if (button != null)
            {
                var label = t.Cast<Transform>().FirstOrDefault(c => c.name == "Text" && c.gameObject.activeInHierarchy)?.GetComponents<TMP_Text>().FirstOrDefault();
                lines.Add($"{path}  button{(button.interactable ? "" : " (disabled)")}{(label != null ? $" \"{Plain(label.text)}\"" : "")}");
            }
            else if (field != null)
                lines.Add($"{path}  input \"{field.text}\"");
            else if (text != null && !string.IsNullOrEmpty(text.text) && !(t.name == "Text" && t.parent.GetComponents<Button>().Any()))
                lines.Add($"{path}  \"{Plain(text.text)}\"");
            foreach (var child in Children(t).Where(c => c.t.gameObject.activeInHierarchy))
                Describe(child.t, path + "/" + child.name, lines);
        }

        // The digit each of the 12 touch panels shows: 0..8 and 10 show key[0..9], 9 is Reset and 11 is Delete.
        static IEnumerable<string> KeyLabels(Transform grid, string key) =>
            Enumerable.Range(0, grid.childCount).Select(i => i < 9 ? key[i].ToString() : i == 10 ? key[9].ToString()
                : i == 9 ? Plain(grid.GetChild(i).GetComponentsInChildren<TMP_Text>().FirstOrDefault()?.text ?? "Reset") : "Del");

        // The keypad screens and the layout their keypad image shows now (the second one of set_password after 6 digits).
        static IEnumerable<(MonoBehaviour screen, string key)> Keypads()
        {
            foreach (var root in SceneManager.GetActiveScene().GetRootGameObjects().Where(g => g.activeInHierarchy))
                foreach (var screen in root.GetComponents<MonoBehaviour>())
                {
                    var data = Field(screen, "uiData");
                    if (!(data != null && Field(data, "keypad") is IList keypads && keypads.Count > 0)) continue;
                    var entered = Field(screen, "password") as string ?? "";
                    var shown = keypads.Count > 1 && entered.Length >= 6 ? 1 : 0;
                    yield return (screen, (string)Field(keypads[shown], "key"));
                }
        }

        static object Field(object o, string name) =>
            o.GetType().GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.GetValue(o);

        static GameObject FindObject(string path)
        {
            var found = SceneManager.GetActiveScene().GetRootGameObjects().Where(g => g.activeInHierarchy)
                .SelectMany(root => Paths(root.transform, root.name))
                .Where(p => p.path == path || p.path.EndsWith("/" + path)).Select(p => p.t).LastOrDefault();
            return found?.gameObject ?? throw new ArgumentException($"nothing active at {path}");
        }

        static IEnumerable<(Transform t, string path)> Paths(Transform t, string path) =>
            new[] { (t, path) }.Concat(Children(t).Where(c => c.t.gameObject.activeInHierarchy).SelectMany(c => Paths(c.t, path + "/" + c.name)));

        static IEnumerable<(Transform t, string name)> Children(Transform t)
        {
            var children = t.Cast<Transform>().ToList();
            return children.Select(c => (c, children.Count(o => o.name == c.name) > 1
                ? $"{c.name}[{children.Where(o => o.name == c.name).ToList().IndexOf(c)}]" : c.name));
        }

        static IEnumerable<Transform> Descendants(Transform t) => t.Cast<Transform>().SelectMany(c => new[] { c }.Concat(Descendants(c)));

        // What rich text shows: the text without its tags.
        static string Plain(string richText) => Regex.Replace(richText ?? "", "<[^>]+>", "");
    }
}
