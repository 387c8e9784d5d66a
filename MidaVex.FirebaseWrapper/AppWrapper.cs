/*
 * Starts Firebase by asynchronously checking and fixing its dependencies, then logs the outcome
 * and touches the default app once they are available. Initialize returns before the check
 * finishes, so callers cannot assume Firebase is ready when it returns.
 */
using Firebase;
using MidaVex.Core;

namespace MidaVex.FirebaseWrapper
{
    internal static class AppWrapper
    {
        private static readonly string TAG = "AppWrapper";

        public static void Initialize()
        {
            //https://firebase.google.com/docs/reference/unity/namespace/firebase
            GameLog.Verbose(TAG, "MidaVex.FirebaseWrapper.AppWrapper.Initialize called.");

            FirebaseApp.CheckAndFixDependenciesAsync().ContinueWith(task =>
            {
                // The continuation runs only after the check task completes, so reading Result
                // here does not block.
                DependencyStatus dependencyStatus = task.Result;
                if (dependencyStatus == DependencyStatus.Available)
                {
                    GameLog.Information(TAG, "Initialize - DependencyStatus is available");
                    var app = FirebaseApp.DefaultInstance;
                }
                else
                {
                    GameLog.Error(TAG, $"Initialize - Could not resolve all Firebase dependencies: {dependencyStatus}");
                }
            });
        }
    }
}
