/*
 * Adds three editor menu commands: one opens the welcome window with bounded size, one selects the
 * configuration asset returned by SettingManager, and one applies the configuration.
 */
using MidaVex.Setting.UI;
using UnityEditor;
using UnityEngine;

namespace MidaVex.Setting
{
    internal static class MILATRAMenu
    {
        [MenuItem("MidaVex/Welcome Screen")]
        public static void OpenWelcomeScreen()
        {
            // Passing true opens it as a utility window; GetWindow reuses an already open one.
            var window = EditorWindow.GetWindow<MidaVexWelcomeScreen>(true);
            window.minSize = new Vector2(800, 600);
            window.maxSize = new Vector2(1600, 1200);
            window.titleContent = new GUIContent("Welcome Screen");
        }
        
        [MenuItem("MidaVex/Configure SDK")]
        public static void Config_SDK()
        {
            Selection.activeObject = SettingManager.GetConfiguration();
        }

        [MenuItem("MidaVex/Apply Configuration")]
        public static void Apply_Configuration()
        {
            SettingManager.ApplyConfiguration();
        }
    }
}
