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

    }
}
