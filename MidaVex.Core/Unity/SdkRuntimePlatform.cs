/*
 * Answers platform questions from Application.platform, Application.isEditor and the useWindowsSdk
 * setting, and compares Unity versions.
 */
using UnityEngine;

namespace MidaVex.Core.Unity
{
    internal static class SdkRuntimePlatform
    {
        // Windows player, or the Editor set to use the Windows SDK.
        public static bool IsWindowsEnviroment(bool useWindowsSdk)
        {
            return Application.platform == RuntimePlatform.WindowsPlayer || (Application.isEditor && useWindowsSdk);
        }

        /// <summary>
        /// The Editor counts as the editor environment only while useWindowsSdk is off.
        /// </summary>
        public static bool IsEditorEnvironment(bool useWindowsSdk)
        {
            return Application.isEditor && !useWindowsSdk;
        }

        public static bool UseWindowsSdk()
        {
            return IsWindowsEnviroment(SdkGameObject.Config.editor.useWindowsSdk);
        }

        public static bool UseIosSdk()
        {
            return Application.platform == RuntimePlatform.IPhonePlayer;
        }

        // Compares the Editor's version ("2022.3.0f1") with a version such as "2022.2" by their numeric parts: -1, 0 or 1.
        public static int CompareUnityVersion(string version)
        {
            // Example: the current version "2022.3.0f1" yields 2022, 3, 0, 1. Against "2022.2" the
            // result is 1 at the second number. Against "2022.3" it is also 1, because missing
            // parts count as 0 and the final 1 beats 0.
            var current = System.Text.RegularExpressions.Regex.Matches(Application.unityVersion, @"\d+");
            var other = System.Text.RegularExpressions.Regex.Matches(version, @"\d+");
            for (int i = 0; i < System.Math.Max(current.Count, other.Count); i++)
            {
                int a = i < current.Count ? int.Parse(current[i].Value) : 0;
                int b = i < other.Count ? int.Parse(other[i].Value) : 0;
                if (a != b) return a > b ? 1 : -1;
            }
            return 0;
        }

    }
}
