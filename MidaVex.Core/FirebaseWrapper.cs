/*
 * Reaches optional Firebase features through reflection, so the core runs with or without the
 * MidaVex.FirebaseWrapper assembly. FirebaseAppService loads that assembly, finds AppWrapper and
 * invokes its static Initialize. FirebaseCrashlyticsService.Initialize only caches the
 * CrashlyticsWrapper type. After that, Log, the PlayerId setter and the IsTestPlayer setter each
 * look up a public static method by name on the cached type and invoke it. Until Initialize has
 * stored the type, those calls return without doing anything. Lookup failures are logged at
 * Information level instead of being thrown.
 */
using System.Reflection;

namespace MidaVex.Core
{
    internal static class FirebaseAppService
    {
        private static readonly string TAG = "FirebaseAppService";
        /// <summary>
        /// Each service class keeps its own reference and loads the assembly by name itself.
        /// </summary>
        static Assembly firebaseWrapperAssembly = null;
        static System.Type AppWrapperType { get; set; }

        public static void Initialize()
        {
            // The FirebaseWrapper assembly might not exist, and accessing a method to an unexisted assembly would cause Exception.
            // We need to check if assembly exists or not, and get a method only it exists.
            try
            {
                firebaseWrapperAssembly = Assembly.Load("MidaVex.FirebaseWrapper");
            }
            catch (System.Exception e)
            {
                GameLog.Information(TAG, $"{e}");
                return;
            }

            if (firebaseWrapperAssembly == null)
            {
                GameLog.Information(TAG, "MidaVex.FirebaseWrapper.dll doesn't exist.");
                return;
            }

            try
            {
                AppWrapperType = firebaseWrapperAssembly.GetType("MidaVex.FirebaseWrapper.AppWrapper");
            }
            catch (System.Exception e)
            {
                GameLog.Information(TAG, $"{e}");
                return;
            }

            if (AppWrapperType == null)
            {
                GameLog.Information(TAG, "MidaVex.FirebaseWrapper.AppWrapper type doesn't exist.");
                return;
            }

            // Only a public static method named Initialize is looked up. It is invoked with no
            // target and no arguments, so its parameter list must be empty. Exceptions thrown
            // inside it are not caught here.
            var methodInfo = AppWrapperType.GetMethod("Initialize", BindingFlags.Public | BindingFlags.Static);
            if (methodInfo == null)
            {
                GameLog.Information(TAG, "MidaVex.FirebaseWrapper.AppWrapper.Initialize method doesn't exist.");
                return;
            }

            methodInfo.Invoke(null, null);
        }
    }

    internal static class FirebaseCrashlyticsService
    {
        private static readonly string TAG = "FirebaseCrashlyticsService";
        static Assembly firebaseWrapperAssembly = null;
        /// <summary>
        /// Stays null when the assembly or type cannot be found. Log, SetKeyValue and SetPlayerId
        /// test this before doing any reflection.
        /// </summary>
        static System.Type crashlyticsWrapperType { get; set; }

        public static string PlayerId
        {
            // Forwards to the wrapper's SetUserId method.
            set { SetPlayerId(value); }
        }

        public static bool IsTestPlayer
        {
            // The bool is sent in its ToString form, "True" or "False", under a fixed key.
            set { SetKeyValue("midavex.sdk.testplayer", value.ToString()); }
        }

        public static void Initialize()
        {
            // The FirebaseWrapper assembly might not exist, and accessing a method to an unexisted assembly would cause Exception.
            // We need to check if assembly exists or not, and get a method only it exists.
            try
            {
                firebaseWrapperAssembly = Assembly.Load("MidaVex.FirebaseWrapper");
            }
            catch (System.Exception e)
            {
                GameLog.Information(TAG, $"{e}");
                return;
            }

            if (firebaseWrapperAssembly == null)
            {
                GameLog.Information(TAG, "MidaVex.FirebaseWrapper.dll doesn't exist.");
                return;
            }

            try
            {
                // GetType returns null for a missing type without throwing, so no log line is
                // written here. The later calls then do nothing.
                crashlyticsWrapperType = firebaseWrapperAssembly.GetType("MidaVex.FirebaseWrapper.CrashlyticsWrapper");
            }
            catch (System.Exception e)
            {
                GameLog.Information(TAG, $"{e}");
            }
        }

        public static void Log(string message)
        {
            if (crashlyticsWrapperType == null) return;

            MethodInfo methodInfo;
            try
            {
                // The method is looked up on every call. If GetMethod throws, for example on
                // ambiguous overloads, the exception is logged and the message is dropped.
                methodInfo = crashlyticsWrapperType.GetMethod("Log", BindingFlags.Public | BindingFlags.Static);
            }
            catch (System.Exception e)
            {
                GameLog.Information(TAG, $"{e}");
                return;
            }

            if (methodInfo == null)
            {
                GameLog.Information(TAG, "MidaVex.FirebaseWrapper.CrashlyticsWrapper.Log method doesn't exist.");
                return;
            }

            // Invoked as a static method with the message as its single argument.
            methodInfo.Invoke(null, new object[] { message });
        }

        static void SetKeyValue(string key, string value)
        {
            if (crashlyticsWrapperType == null) return;

            MethodInfo methodInfo;
            try
            {
                methodInfo = crashlyticsWrapperType.GetMethod("SetKeyValue", BindingFlags.Public | BindingFlags.Static);
            }
            catch (System.Exception e)
            {
                GameLog.Information(TAG, $"{e}");
                return;
            }

            if (methodInfo == null)
            {
                GameLog.Information(TAG, "MidaVex.FirebaseWrapper.CrashlyticsWrapper.SetKeyValue method doesn't exist.");
                return;
            }

            // Arguments are passed in key, value order, so the wrapper method must take two
            // parameters in that order.
            methodInfo.Invoke(null, new object[] { key, value });
        }

        static void SetPlayerId(string playerId)
        {
            if (crashlyticsWrapperType == null) return;

            MethodInfo methodInfo;
            try
            {
                methodInfo = crashlyticsWrapperType.GetMethod("SetUserId", BindingFlags.Public | BindingFlags.Static);
            }
            catch (System.Exception e)
            {
                GameLog.Information(TAG, $"{e}");
                return;
            }

            if (methodInfo == null)
            {
                GameLog.Information(TAG, "MidaVex.FirebaseWrapper.CrashlyticsWrapper.SetUserId method doesn't exist.");
                return;
            }

            methodInfo.Invoke(null, new object[] { playerId });
        }
    }
}
