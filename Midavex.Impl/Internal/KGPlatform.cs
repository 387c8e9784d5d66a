/*
 * Holds static platform flags, a shared string and logging hooks that other code calls to log.
 * Each hook is a settable delegate, so a host can swap in its own output at run time.
 */
using System;

namespace Midavex.Impl.Internal {
    /// <summary>
    /// SDK 구현에서 사용되는 플랫폼 함수를 추상화한 객체.
    /// </summary>
    public class KGPlatform {
        public static string SharedData { get; set; }

        public static bool isEditor { get; set; }

        public static bool isWindows { get; set; }

        public static Action<string> LogOutput { get; set; }

        public static Action<string> LogDebug { get; set; }

        public static Action<string> LogWarning { get; set; }

        public static Action<string> LogError { get; set; }

        public static Action<System.Exception> LogException { get; set; }

        /// <summary>
        /// Sets both flags false and points every hook at Console.WriteLine until replaced;
        /// SharedData stays null.
        /// </summary>
        static KGPlatform() {
            isEditor = false;
            isWindows = false;
            LogOutput = (x) => { Console.WriteLine(x); };
            LogDebug = (x) => { Console.WriteLine(x); };
            LogWarning = (x) => { Console.WriteLine(x); };
            LogError = (x) => { Console.WriteLine(x); };
            LogException = (x) => { Console.WriteLine(x); };
        }
    }
}
