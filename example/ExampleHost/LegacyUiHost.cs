using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace ExampleHost
{
    // The host as the screen and the user's hands for the older generation's legacy uGUI screens (coupon input, message
    // boxes, promotion popups): prints their texts, input fields, buttons, toggles and shown promotions, and types into a
    // legacy input field by its path (paths as for Press, which presses their buttons).
    public partial class Globals
    {
        /// <summary>Prints every active legacy uGUI screen: texts, input fields, buttons, toggles and the promotion shown.</summary>
        public void UiScreen()
        {
            var shown = false;
            foreach (var root in SceneManager.GetActiveScene().GetRootGameObjects().Where(g => g.activeInHierarchy))
            {
                var lines = new List<string>();
                foreach (var behaviour in root.GetComponents<MonoBehaviour>())
                    if (behaviour.GetType().GetProperty("promotion")?.GetValue(behaviour) is Midavex.Impl.KGPromotion promotion)
                        lines.Add($"promotion {promotion.sequence} \"{promotion.name}\" apply {promotion.applyType}, image {promotion.landscapeImageUrl ?? promotion.portraitImageUrl}, link {promotion.linkUrl}");
                foreach (var (t, path) in Paths(root.transform, root.name).Skip(1))
                    DescribeLegacy(t, path, lines);
                if (lines.Count == 0) continue;
                shown = true;
                Console.WriteLine($"[ui] {root.name}");
                foreach (var line in lines) Console.WriteLine("  " + line);
            }
            if (!shown) Console.WriteLine("[ui] nothing shown");
        }

        /// <summary>
        /// Types the text into the legacy input field at the path. A path from a screen's root name reaches the fields its
        /// prefab has before the code first looks at them ("KGCouponUI(Clone)/Layer/InputField").
        /// </summary>
        public void UiType(string path, string text)
        {
            var slash = path.IndexOf('/');
            var root = slash < 0 ? null : SceneManager.GetActiveScene().GetRootGameObjects().LastOrDefault(g => g.activeInHierarchy && g.name == path.Substring(0, slash));
            var target = root != null ? root.transform.Find(path.Substring(slash + 1))?.gameObject : FindObject(path);
            var field = target?.GetComponent<InputField>() ?? throw new ArgumentException($"no input field at {path}");
            field.text = text;
            Wait(0.05f);
        }

        /// <summary>Switches the legacy toggle at the path on or off.</summary>
        public void UiToggle(string path, bool on)
        {
            var toggle = FindObject(path).GetComponents<Toggle>().FirstOrDefault() ?? throw new ArgumentException($"no toggle at {path}");
            toggle.isOn = on;
            Wait(0.05f);
        }

        static void DescribeLegacy(Transform t, string path, List<string> lines)
        {
            var go = t.gameObject;
            if (go.GetComponents<Button>().FirstOrDefault() != null)
            {
                var label = t.Cast<Transform>().FirstOrDefault(c => c.name == "Text")?.GetComponents<Text>().FirstOrDefault();
                lines.Add($"{path}  button{(label != null && !string.IsNullOrEmpty(label.text) ? $" \"{label.text}\"" : "")}");
            }
            else if (go.GetComponents<InputField>().FirstOrDefault() is InputField field)
                lines.Add($"{path}  input \"{field.text}\"");
            else if (go.GetComponents<Toggle>().FirstOrDefault() is Toggle toggle)
                lines.Add($"{path}  toggle {(toggle.isOn ? "on" : "off")}");
            else if (go.GetComponents<Text>().FirstOrDefault() is Text text && !string.IsNullOrEmpty(text.text) && !(t.name == "Text" && t.parent.GetComponents<Button>().Any()))
                lines.Add($"{path}  \"{text.text}\"");
        }
    }
}
