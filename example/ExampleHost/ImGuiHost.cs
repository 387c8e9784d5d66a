using System;
using UnityEngine;

namespace ExampleHost
{
    // The host as the screen and the user's hands for IMGUI (OnGUI) screens: each frame the stand-in records what the
    // active behaviours' OnGUI passes show; these print it, press a button by its text and type into a text field by
    // the number GuiScreen shows. The action is answered on the next OnGUI pass.
    public partial class Globals
    {
        /// <summary>Prints the IMGUI controls of the last frame: boxes, labels, buttons, textures and numbered text fields.</summary>
        public void GuiScreen()
        {
            var text = StandInGUI.Describe();
            Console.WriteLine(text.Length == 0 ? "[gui] nothing shown" : "[gui]" + Environment.NewLine + text);
        }

        /// <summary>Presses the IMGUI button with this text and runs the frames that bring the answer.</summary>
        public void GuiPress(string buttonText)
        {
            StandInGUI.Press(buttonText);
            Wait(0.25f);
        }

        /// <summary>Types the text into IMGUI text field number <paramref name="field"/> (from 1, as GuiScreen shows).</summary>
        public void GuiType(int field, string text)
        {
            if (!StandInGUI.Type(field, text)) throw new ArgumentException($"no text field {field} on screen");
            Wait(0.05f);
        }
    }
}
