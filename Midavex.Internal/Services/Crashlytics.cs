/*
 * Looks up a Crashlytics type at runtime by reflection and forwards messages and key-value pairs
 * to its public static Log and SetKeyValue methods, so the SDK runs whether or not that library is
 * loaded. Initialize has to run first: until it sets hasCrashlytics, every forwarding call returns
 * at once. Any exception thrown by a reflected call is swallowed, so logging never reaches the
 * caller as an error.
 */
using System;
using System.Linq;
using System.Reflection;
using Midavex.Base;
using UnityEngine;

namespace Midavex.Internal.Services
{
    internal class Crashlytics
    {
        public static bool hasCrashlytics { get; private set; }
        static Type crashlytics { get; set; }

        public static string playerId
        {
            set{ SetKeyValue("midavex.sdk.playerId", value); }
        }

        public static bool isTestPlayer
        {
            // The flag is stored as the text of bool.ToString, that is True or False.
            set{ SetKeyValue("midavex.sdk.testplayer", value.ToString()); }
        }

        public static void Initialize()
        {
            crashlytics = null;

            // Scans the loaded assemblies and keeps the first type in namespace Fabric.Crashlytics
            // whose name contains Crashlytics. An assembly whose GetTypes throws is skipped by the
            // empty catch, and the scan goes on.
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                try
                {
                    crashlytics = (from x in assembly.GetTypes()
                        where x.Namespace == "Fabric.Crashlytics"
                        where x.Name.Contains("Crashlytics")
                        select x).FirstOrDefault();

                    if (crashlytics != null)
                    {
                        break;
                    }
                }
                catch
                {

                }
            }

            hasCrashlytics = crashlytics != null;

            Console.WriteLine("[HasCrashlytics] " + hasCrashlytics);
        }

        public static void Log(string message)
        {
            if (!hasCrashlytics) return;

            try
            {
                crashlytics.InvokeMember("Log",
                    BindingFlags.Static | BindingFlags.Public | BindingFlags.InvokeMethod,
                    null, null, new object[] { message });
            }
            catch (Exception)
            {
            }
        }

        public static void SetKeyValue(string key, string value)
        {
            if (!hasCrashlytics) return;

            try
            {
                crashlytics.InvokeMember("SetKeyValue",
                    BindingFlags.Static | BindingFlags.Public | BindingFlags.InvokeMethod,
                    null, null, new object[] { key, value });
            }
            catch (Exception)
            {
            }
        }
    }
}
