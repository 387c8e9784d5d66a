/*
 * Maps the supported UI languages to and from lowercase language tags, with English as the
 * fallback in both directions.
 */
using System;

namespace MidaVex.Security.Data.Type
{
    enum LanguageType
    {
        Korean,
        Japanese,
        Zh_Hant,
        Zh_Hans,
        English
    }
    static class LanguageTypeExtensions
    {
        internal static string ToCustomString(this LanguageType languageTypeviewType)
        {
            switch (languageTypeviewType)
            {
                case LanguageType.Korean:
                    return "ko";
                case LanguageType.Japanese:
                    return "ja";
                case LanguageType.Zh_Hant:
                    return "zh-hant";
                case LanguageType.Zh_Hans:
                    return "zh-hans";
                case LanguageType.English:
                    return "en";
                default:
                    // Example: a value cast from 7 has no case and gives "en", the same code as
                    // English.
                    return "en";
            };
        }

        internal static LanguageType ToLanguageType(this string str)
        {
            if (string.Equals(str, "ko", StringComparison.OrdinalIgnoreCase)) return LanguageType.Korean;
            if (string.Equals(str, "ja", StringComparison.OrdinalIgnoreCase)) return LanguageType.Japanese;
            if (string.Equals(str, "zh-hant", StringComparison.OrdinalIgnoreCase)) return LanguageType.Zh_Hant;
            if (string.Equals(str, "zh-hans", StringComparison.OrdinalIgnoreCase)) return LanguageType.Zh_Hans;
            if (string.Equals(str, "en", StringComparison.OrdinalIgnoreCase)) return LanguageType.English;
            // Unknown, null or empty text gives English, so "fr" becomes English and converts back
            // as "en"; the original text is not kept.
            return LanguageType.English;
        }
    }
}
