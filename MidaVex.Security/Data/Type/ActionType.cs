/*
 * Defines the action codes of the security UI flow and converts each one between the enum and a
 * fixed snake_case text code. ToCustomString maps a value to its code and ToActionType maps text
 * back, so the two tables must list the same pairs. A value or text without a pair falls to
 * "wrong_type" or WrongType.
 */
using System;

namespace MidaVex.Security.Data.Type
{
    /// <summary>
    /// Members take implicit values 0 through 30 in declaration order. Inserting a member shifts
    /// the number of every member after it, so a stored number would then read as a different
    /// action; the text codes are unaffected.
    /// </summary>
    enum ActionType {
        EnterIsAllowedAccess,
        EnterShowPasswordSettingView,
        Exit,
        ClosePopup,
        RestrictAccess,
        ShowPutPassword,
        SetRequestCode,
        SetCodeSms,
        SetCodeTalk,
        SetCodeEmail,
        SetAgree,
        SetPhoneNumber,
        SetEmail,
        ResetDigitCode1,
        ResetDigitCode2,
        KeypadTimeLimit,
        KeypadTimeLimit1,
        KeypadTimeLimit2,
        SetPassword,
        SetComplete,
        RequestReset,
        RequestRemove,
        PutPassword,
        ResetRequestCode,
        ResetCode,
        ResetPassword,
        ResetComplete,
        RemoveConfirm,
        RemoveRequestCode,
        RemoveCode,
        RemoveComplete,
        /// <summary>
        /// Pinned to 9999, far from the implicit range, so adding members before it does not change
        /// its value.
        /// </summary>
        WrongType=9999
    }
    static class ActionTypeExtensions {
        /// <summary>
        /// Each member up to RemoveComplete returns its own code. WrongType, and any number cast
        /// into the enum without a member, land in default.
        /// </summary>
        internal static string ToCustomString(this ActionType actionType)
        {
            switch (actionType)
            {
                case ActionType.EnterIsAllowedAccess:
                    return "is_allowed_access";
                case ActionType.EnterShowPasswordSettingView:
                    return "show_password_setting_view";
                case ActionType.Exit:
                    return "exit";
                case ActionType.ClosePopup:
                    return "close_popup";
                case ActionType.RestrictAccess:
                    return "restrict_access";
                case ActionType.ShowPutPassword:
                    return "show_put_password";
                case ActionType.SetRequestCode:
                    return "set_request_code";
                case ActionType.SetCodeSms:
                    return "set_code_sms";
                case ActionType.SetCodeTalk:
                    return "set_code_talk";
                case ActionType.SetCodeEmail:
                    return "set_code_email";
                case ActionType.SetAgree:
                    return "set_agree";
                case ActionType.SetPhoneNumber:
                    return "set_phone_number";
                case ActionType.SetEmail:
                    return "set_email";
                case ActionType.ResetDigitCode1:
                    return "reset_digit_code_1";
                case ActionType.ResetDigitCode2:
                    return "reset_digit_code_2";
                case ActionType.KeypadTimeLimit:
                    return "keypad_time_limit";
                case ActionType.KeypadTimeLimit1:
                    return "keypad_time_limit_1";
                case ActionType.KeypadTimeLimit2:
                    return "keypad_time_limit_2";
                case ActionType.SetPassword:
                    return "set_password";
                case ActionType.SetComplete:
                    return "set_complete";
                case ActionType.RequestReset:
                    return "request_reset";
                case ActionType.RequestRemove:
                    return "request_remove";
                case ActionType.PutPassword:
                    return "put_password";
                case ActionType.ResetRequestCode:
                    return "reset_request_code";
                case ActionType.ResetCode:
                    return "reset_code";
                case ActionType.ResetPassword:
                    return "reset_password";
                case ActionType.ResetComplete:
                    return "reset_complete";
                case ActionType.RemoveConfirm:
                    return "remove_confirm";
                case ActionType.RemoveRequestCode:
                    return "remove_request_code";
                case ActionType.RemoveCode:
                    return "remove_code";
                case ActionType.RemoveComplete:
                    return "remove_complete";
                // Example: (ActionType)9999 gives "wrong_type". ToActionType("wrong_type") then
                // finds no match and returns WrongType, so the pair still round-trips.
                default:
                    return "wrong_type";
            };
        }

        /// <summary>
        /// Tests the codes one by one in the order written and returns on the first match, so
        /// lookup cost grows with a code's position in the list.
        /// </summary>
        internal static ActionType ToActionType(this string str)
        {
            // OrdinalIgnoreCase compares characters without culture rules. Both "EXIT" and "exit"
            // give Exit, while text with extra spaces matches nothing.
            if (string.Equals(str, "is_allowed_access", StringComparison.OrdinalIgnoreCase)) return ActionType.EnterIsAllowedAccess;
            if (string.Equals(str, "show_password_setting_view", StringComparison.OrdinalIgnoreCase)) return ActionType.EnterShowPasswordSettingView;
            if (string.Equals(str, "exit", StringComparison.OrdinalIgnoreCase)) return ActionType.Exit;
            if (string.Equals(str, "close_popup", StringComparison.OrdinalIgnoreCase)) return ActionType.ClosePopup;
            if (string.Equals(str, "restrict_access", StringComparison.OrdinalIgnoreCase)) return ActionType.RestrictAccess;
            if (string.Equals(str, "show_put_password", StringComparison.OrdinalIgnoreCase)) return ActionType.ShowPutPassword;
            if (string.Equals(str, "set_request_code", StringComparison.OrdinalIgnoreCase)) return ActionType.SetRequestCode;
            if (string.Equals(str, "set_code_sms", StringComparison.OrdinalIgnoreCase)) return ActionType.SetCodeSms;
            if (string.Equals(str, "set_code_talk", StringComparison.OrdinalIgnoreCase)) return ActionType.SetCodeTalk;
            if (string.Equals(str, "set_code_email", StringComparison.OrdinalIgnoreCase)) return ActionType.SetCodeEmail;
            if (string.Equals(str, "set_agree", StringComparison.OrdinalIgnoreCase)) return ActionType.SetAgree;
            if (string.Equals(str, "set_phone_number", StringComparison.OrdinalIgnoreCase)) return ActionType.SetPhoneNumber;
            if (string.Equals(str, "set_email", StringComparison.OrdinalIgnoreCase)) return ActionType.SetEmail;
            if (string.Equals(str, "reset_digit_code_1", StringComparison.OrdinalIgnoreCase)) return ActionType.ResetDigitCode1;
            if (string.Equals(str, "reset_digit_code_2", StringComparison.OrdinalIgnoreCase)) return ActionType.ResetDigitCode2;
            // Matches are whole-string, so "keypad_time_limit_1" never stops at the shorter
            // "keypad_time_limit" entry, and the order of these three lines does not matter.
            if (string.Equals(str, "keypad_time_limit", StringComparison.OrdinalIgnoreCase)) return ActionType.KeypadTimeLimit;
            if (string.Equals(str, "keypad_time_limit_1", StringComparison.OrdinalIgnoreCase)) return ActionType.KeypadTimeLimit1;
            if (string.Equals(str, "keypad_time_limit_2", StringComparison.OrdinalIgnoreCase)) return ActionType.KeypadTimeLimit2;
            if (string.Equals(str, "set_password", StringComparison.OrdinalIgnoreCase)) return ActionType.SetPassword;
            if (string.Equals(str, "set_complete", StringComparison.OrdinalIgnoreCase)) return ActionType.SetComplete;
            if (string.Equals(str, "request_reset", StringComparison.OrdinalIgnoreCase)) return ActionType.RequestReset;
            if (string.Equals(str, "request_remove", StringComparison.OrdinalIgnoreCase)) return ActionType.RequestRemove;
            if (string.Equals(str, "put_password", StringComparison.OrdinalIgnoreCase)) return ActionType.PutPassword;
            if (string.Equals(str, "reset_request_code", StringComparison.OrdinalIgnoreCase)) return ActionType.ResetRequestCode;
            if (string.Equals(str, "reset_code", StringComparison.OrdinalIgnoreCase)) return ActionType.ResetCode;
            if (string.Equals(str, "reset_password", StringComparison.OrdinalIgnoreCase)) return ActionType.ResetPassword;
            if (string.Equals(str, "reset_complete", StringComparison.OrdinalIgnoreCase)) return ActionType.ResetComplete;
            if (string.Equals(str, "remove_confirm", StringComparison.OrdinalIgnoreCase)) return ActionType.RemoveConfirm;
            if (string.Equals(str, "remove_request_code", StringComparison.OrdinalIgnoreCase)) return ActionType.RemoveRequestCode;
            if (string.Equals(str, "remove_code", StringComparison.OrdinalIgnoreCase)) return ActionType.RemoveCode;
            if (string.Equals(str, "remove_complete", StringComparison.OrdinalIgnoreCase)) return ActionType.RemoveComplete;

            // Reached for null, empty or unknown text, since string.Equals returns false for every
            // code when given null.
            return ActionType.WrongType;
        }
    }
}
