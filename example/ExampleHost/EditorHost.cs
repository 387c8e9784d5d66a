using System;
using System.Linq;
using UnityEditor;
using UnityEngine;

namespace ExampleHost
{
    /// <summary>
    /// What the Unity Editor does for the setting tools (MidaVex.Setting): at start the [InitializeOnLoad] classes run against the
    /// project folder (which becomes the current folder, as in the Editor); script lines run menu items, switch the build
    /// target and build a player (the build callbacks run on the output), and answer the next dialogs.
    /// </summary>
    public partial class Globals
    {
        /// <summary>Opens the project in the Editor stand-in when the setting tools are present.</summary>
        public static void StartEditor()
        {
            if (!AppDomain.CurrentDomain.GetAssemblies().Any(a => a.GetName().Name == "MidaVex.Setting")) return;
            Console.WriteLine("[host] editor: opening the project (InitializeOnLoad)");
            EditorStandIn.Open(StandInHost.ProjectFolder);
        }

        /// <summary>Runs a menu item, e.g. Menu("MidaVex/Apply Configuration").</summary>
        public bool Menu(string path)
        {
            var found = EditorApplication.ExecuteMenuItem(path);
            Program.RunFrames(0);
            return found;
        }

        /// <summary>Switches the active build target (the build-target-change callbacks run).</summary>
        public BuildTarget SwitchTarget(BuildTarget target)
        {
            EditorUserBuildSettings.SwitchActiveBuildTarget(BuildPipeline.GetBuildTargetGroup(target), target);
            return EditorUserBuildSettings.activeBuildTarget;
        }

        /// <summary>Builds for the target into the output (folder; the .exe path for Windows) and runs the build steps.</summary>
        public string Build(BuildTarget target, string output)
        {
            EditorStandIn.Build(target, output);
            Program.RunFrames(0);
            return System.IO.Path.GetFullPath(output);
        }

        /// <summary>The answer of the next dialog: true = its OK button.</summary>
        public void Answer(bool ok) => EditorStandIn.DialogAnswers.Enqueue(ok);
    }
}
