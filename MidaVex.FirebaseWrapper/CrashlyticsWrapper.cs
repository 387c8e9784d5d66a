/*
 * Forwards log messages, custom key-value pairs and the user id to Firebase Crashlytics, echoing
 * each call to the verbose game log first. Each call is wrapped so that an exception from
 * Crashlytics is logged through GameLog.Exception and swallowed instead of reaching the caller.
 */
using System;
using MidaVex.Core;

// https://firebase.google.com/docs/reference/unity/namespace/firebase/crashlytics#methods

namespace MidaVex.FirebaseWrapper
{
    internal static class CrashlyticsWrapper
    {
        private static readonly string TAG = "CrashlyticsWrapper";

        public static void Log(string message)
        {
            GameLog.Verbose(TAG, "Log(" + message + ")");

            try
            {
                Firebase.Crashlytics.Crashlytics.Log(message);
            }
            catch (Exception e)
            {
                GameLog.Exception(e);
            }
        }
        public static void SetKeyValue(string key, string value)
        {
            // The verbose text names the Crashlytics method, SetCustomKey, rather than this
            // wrapper's name.
            GameLog.Verbose(TAG, "SetCustomKey(" + key + ", " + value + ")");

            try
            {
                Firebase.Crashlytics.Crashlytics.SetCustomKey(key, value);
            }
            catch (Exception e)
            {
                GameLog.Exception(e);
            }
        }
        /// <summary>
        /// Crashlytics attaches the player id as the user id on later crash reports.
        /// </summary>
        public static void SetUserId(string playerId)
        {
            GameLog.Verbose(TAG, "SetUserId(" + playerId + ")");

            try
            {
                Firebase.Crashlytics.Crashlytics.SetUserId(playerId);
            }
            catch (Exception e)
            {
                GameLog.Exception(e);
            }    
        }
    }
}
