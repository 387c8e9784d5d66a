using System;
using System.Globalization;
using System.Linq;
using UnityEngine;

namespace MidaVex.Editor.Core.Unity.Util
{
    /// <summary>Facts about the machine from the engine: OS, system language and device model.</summary>
    internal static class EngineUtil
    {
        public static string GetOs()
        {
            var os = SystemInfo.operatingSystem ?? string.Empty;
            if (os.IndexOf("Windows", StringComparison.OrdinalIgnoreCase) >= 0) return "windows";
            if (os.IndexOf("Mac", StringComparison.OrdinalIgnoreCase) >= 0) return "mac";
            return "linux";
        }

        /// <summary>The system language as an ISO 639-1 code ("en" when the engine doesn't know it).</summary>
        public static string GetSystemLanguageCode()
        {
            var language = Application.systemLanguage.ToString();
            if (language.StartsWith("Chinese"))
                return "zh";
            var culture = CultureInfo.GetCultures(CultureTypes.NeutralCultures)
                .FirstOrDefault(c => string.Equals(c.EnglishName, language, StringComparison.OrdinalIgnoreCase));
            return culture?.TwoLetterISOLanguageName ?? "en";
        }

        public static string GetDeviceModel() => SystemInfo.deviceModel;
    }
}
