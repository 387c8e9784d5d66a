/*
 * Lists the screen layouts of the security UI and converts each one to and from a fixed snake_case
 * code. WrongType and "wrong_type" catch anything unmapped.
 */
using System;

namespace MidaVex.Security.Data.Type
{
    /// <summary>
    /// Members take implicit values 0 through 10; only WrongType has a fixed number.
    /// </summary>
    internal enum ViewType
    {
        GuideCenter,
        Guide2Line,
        InputCode,
        InputPhone,
        InputEmail,
        SetPassword,
        InputPassword,
        Popup,
        PopupRestrict,
        ResetDigitCode,
        Result,
        /// <summary>
        /// Pinned to 9999, so new layouts added above it leave its value unchanged.
        /// </summary>
        WrongType=9999
    }
    static class ViewTypeExtensions {
        /// <summary>
        /// Example: ViewType.Guide2Line gives "guide_2line", and ToViewType("GUIDE_2LINE") returns
        /// Guide2Line because matching ignores case.
        /// </summary>
        internal static string ToCustomString(this ViewType viewType)
        {
            switch (viewType)
            {
                case ViewType.GuideCenter:
                    return "guide_center";
                case ViewType.Guide2Line:
                    return "guide_2line";
                case ViewType.InputCode:
                    return "input_code";
                case ViewType.InputPhone:
                    return "input_phone";
                case ViewType.InputEmail:
                    return "input_email";
                case ViewType.SetPassword:
                    return "set_password";
                case ViewType.InputPassword:
                    return "input_password";
                case ViewType.Popup:
                    return "popup";
                case ViewType.PopupRestrict:
                    return "popup_restrict";
                case ViewType.ResetDigitCode:
                    return "reset_digit_code";
                case ViewType.Result:
                    return "result";
                // Also reached for numbers cast into the enum without a member.
                default:
                    return "wrong_type";
            };
        }

        /// <summary>
        /// Tests each code in declared order and returns on the first whole-string match. A new
        /// layout needs an entry here as well as in ToCustomString, or its code will read back as
        /// WrongType.
        /// </summary>
        internal static ViewType ToViewType(this string str)
        {
            if (string.Equals(str, "guide_center", StringComparison.OrdinalIgnoreCase)) return ViewType.GuideCenter;
            if (string.Equals(str, "guide_2line", StringComparison.OrdinalIgnoreCase)) return ViewType.Guide2Line;
            if (string.Equals(str, "input_code", StringComparison.OrdinalIgnoreCase)) return ViewType.InputCode;
            if (string.Equals(str, "input_phone", StringComparison.OrdinalIgnoreCase)) return ViewType.InputPhone;
            if (string.Equals(str, "input_email", StringComparison.OrdinalIgnoreCase)) return ViewType.InputEmail;
            if (string.Equals(str, "set_password", StringComparison.OrdinalIgnoreCase)) return ViewType.SetPassword;
            if (string.Equals(str, "input_password", StringComparison.OrdinalIgnoreCase)) return ViewType.InputPassword;
            if (string.Equals(str, "popup", StringComparison.OrdinalIgnoreCase)) return ViewType.Popup;
            if (string.Equals(str, "popup_restrict", StringComparison.OrdinalIgnoreCase)) return ViewType.PopupRestrict;
            if (string.Equals(str, "reset_digit_code", StringComparison.OrdinalIgnoreCase)) return ViewType.ResetDigitCode;
            if (string.Equals(str, "result", StringComparison.OrdinalIgnoreCase)) return ViewType.Result;

            // Null, empty and unknown text end here.
            return ViewType.WrongType;
        }
    }
}
