/*
 * Names text styles, converts them to and from text codes, and wraps a string in rich-text tags
 * for each style. The tag helpers are plain string extensions that take no StyleType, so callers
 * pick the helper themselves. Styles nest by chaining helpers, such as s.Bold().Red().
 */
using System;

namespace MidaVex.Security.Data.Type
{
    enum StyleType {

        Nornmal,
        Red,
        Blue,
        Black,
        Gray,
        White,
        Bold,
        Underline,
        Large20,
        /// <summary>
        /// Pinned to 9999 and returned for unknown text; it has no tag helper.
        /// </summary>
        WrongType=9999
    }
    static class StyleTypeExtensions {
        internal static string ToCustomString(this StyleType styleType)
        {
            switch (styleType)
            {
                case StyleType.Nornmal:
                    return "normal";
                case StyleType.Red:
                    return "red";
                case StyleType.Blue:
                    return "blue";
                case StyleType.Black:
                    return "black";
                case StyleType.Gray:
                    return "gray";
                case StyleType.White:
                    return "white";
                case StyleType.Bold:
                    return "bold";
                case StyleType.Underline:
                    return "underline";
                case StyleType.Large20:
                    return "large20";
                default:
                    return "wrong_type";
            };
        }

        /// <summary>
        /// Uses a case-insensitive whole-string match, and null or unknown text returns WrongType.
        /// </summary>
        internal static StyleType ToStyleType(this string str)
        {
            if (string.Equals(str, "normal", StringComparison.OrdinalIgnoreCase)) return StyleType.Nornmal;
            if (string.Equals(str, "red", StringComparison.OrdinalIgnoreCase)) return StyleType.Red;
            if (string.Equals(str, "blue", StringComparison.OrdinalIgnoreCase)) return StyleType.Blue;
            if (string.Equals(str, "black", StringComparison.OrdinalIgnoreCase)) return StyleType.Black;
            if (string.Equals(str, "gray", StringComparison.OrdinalIgnoreCase)) return StyleType.Gray;
            if (string.Equals(str, "white", StringComparison.OrdinalIgnoreCase)) return StyleType.White;
            if (string.Equals(str, "bold", StringComparison.OrdinalIgnoreCase)) return StyleType.Bold;
            if (string.Equals(str, "underline", StringComparison.OrdinalIgnoreCase)) return StyleType.Underline;
            if (string.Equals(str, "large20", StringComparison.OrdinalIgnoreCase)) return StyleType.Large20;

            return StyleType.WrongType;
        }

        /// <summary>
        /// Returns the input unchanged, for the style that adds no tag.
        /// </summary>
        internal static string Normal(this string str) => str;
        /// <summary>
        /// Each colour helper wraps the string in a color tag with its own fixed hex value. A null
        /// string is concatenated as empty, so the result is just the bare tags.
        /// </summary>
        internal static string Red(this string str) => "<color=#fe4848>" + str + "</color>";
        internal static string Blue(this string str) => "<color=#5694e8>" + str + "</color>";
        internal static string Black(this string str) => "<color=#2a2a2a>" + str + "</color>";
        internal static string Gray(this string str) => "<color=#777777>" + str + "</color>";
        internal static string White(this string str) => "<color=#ffffff>" + str + "</color>";
        /// <summary>
        /// Chained calls nest from the inside out: "x".Bold().Red() puts the color tag outside the
        /// font-weight tag.
        /// </summary>
        internal static string Bold(this string str) => "<font-weight=500>" + str + "</font-weight>";
        internal static string UnderLine(this string str) => "<u>" + str + "</u>";
        /// <summary>
        /// Scales the text to 120% of the current size through a size tag.
        /// </summary>
        internal static string Large20(this string str) => "<size=120%>" + str + "</size>";

    }
}
