using System;
using System.Threading.Tasks;
using MidaVex.Core;
using MidaVex.Core.Unity;
using UnityEditor;

namespace MidaVex.Editor.Core.Unity.Util
{
    /// <summary>The Editor's play mode: an action when play ends, and ending play from any thread.</summary>
    internal static class EditorUtil
    {
        private static readonly string TAG = typeof(EditorUtil).Name;
        private static Action afterQuit;

        /// <summary>Runs the action when the Editor leaves play mode; a later call replaces the earlier action.</summary>
        public static void SetActionForAfterQuit(Action action)
        {
            EditorApplication.playModeStateChanged -= OnPlayModeStateChanged;
            afterQuit = action;
            EditorApplication.playModeStateChanged += OnPlayModeStateChanged;
        }

        /// <summary>Ends play mode on the main thread, after the given seconds.</summary>
        public static void QuitEditorPlay(int delaySeconds = 0)
        {
            GameLog.Information(TAG, $"QuitEditorPlay - in {delaySeconds} s");
            Task.Delay(TimeSpan.FromSeconds(delaySeconds)).ContinueWith(_ =>
                AsyncManager.Instance.QueueOnMainThread(() => EditorApplication.isPlaying = false));
        }

        private static void OnPlayModeStateChanged(PlayModeStateChange state)
        {
            if (state == PlayModeStateChange.ExitingPlayMode)
                afterQuit?.Invoke();
        }
    }
}
