// Stand-in for UnityEditor.EditorApplication's play-mode members that the editor SDK (MidaVex.Editor) calls:
// isPlaying and playModeStateChanged. Setting isPlaying to false leaves play mode as the Editor does:
// ExitingPlayMode, then EnteredEditMode, to every listener (the host itself keeps running).
using System;

namespace UnityEditor
{
    public enum PlayModeStateChange { EnteredEditMode, ExitingEditMode, EnteredPlayMode, ExitingPlayMode }

    public static partial class EditorApplication
    {
        private static bool playing = true;

        public static event Action<PlayModeStateChange> playModeStateChanged;

        public static bool isPlaying
        {
            get => playing;
            set
            {
                if (playing == value)
                    return;
                playing = UnityEngine.Application.isPlaying = value;
                UnityEngine.Debug.Log($"[EditorApplication] play mode {(value ? "entered" : "exited")}");
                if (value)
                {
                    playModeStateChanged?.Invoke(PlayModeStateChange.ExitingEditMode);
                    playModeStateChanged?.Invoke(PlayModeStateChange.EnteredPlayMode);
                }
                else
                {
                    playModeStateChanged?.Invoke(PlayModeStateChange.ExitingPlayMode);
                    playModeStateChanged?.Invoke(PlayModeStateChange.EnteredEditMode);
                }
            }
        }
    }
}
