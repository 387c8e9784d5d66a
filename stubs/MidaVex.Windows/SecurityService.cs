// Stand-in for the native Windows SDK's device protection and 2nd password service: the "engine UI" protocol that
// MidaVex.Security's SecurityUIManager drives (Internal.register2ndPasswordOnEngine, Internal.isAllowedAccessOnEngine,
// Internal.actionForEngineUI). Each answer is the next view as the data classes of MidaVex.Security.Data describe it.
// Verification codes are "sent" by writing them to the log; keypad images are blank placeholder files.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

namespace MidaVex.Windows
{
    internal sealed class SecurityService
    {
        const int Success = 200, InvalidState = 4002, NotSupported = 5001, VerifyIdentificationFailed = 5102, UserCanceled = 9001;
        const int PasswordLength = 6, MaxWrongPasswords = 5, LockSeconds = 30, KeypadLimitMinutes = 3;
        const string Lang = "en";

        readonly System.Random random = new System.Random();
        readonly string keypadFolder = Path.Combine(Path.GetTempPath(), "MidaVexWin", $"keypad-{Environment.ProcessId}");
        string password, phone, email, pendingEmail, code;
        // The actions the screens on show offer; no other action is taken, so no step can be skipped.
        readonly HashSet<string> offered = new HashSet<string>();
        int wrongPasswords;
        float lockedUntil; // in Time.realtimeSinceStartup
        bool accessFlow; // true: isAllowedAccess, false: register2ndPassword

        public bool HasPassword => password != null;
        public bool Certificated { get; private set; }
        public bool DeviceRegistered { get; private set; }

        // The native view can't be shown here: the device is registered once the player's identity is verified.
        public (int, string, object) RegisterDevice()
        {
            if (!Certificated) return (VerifyIdentificationFailed, "Verify your identity first.", null);
            DeviceRegistered = true;
            return (Success, "", null);
        }

        public (int, string, object) Start(bool isAllowedAccess)
        {
            accessFlow = isAllowedAccess;
            if (accessFlow)
                return password == null ? Result(true) : View(PasswordView());
            if (password != null) return View(PasswordView());
            return View(Guide("2nd password", "Protect your account with a 6-digit 2nd password.",
                "First we verify your mobile phone number.", Button("Later", "exit"), Button("Start", "set_agree")));
        }

        public (int, string, object) Act(string action, string content)
        {
            if (!offered.Contains(action)) return (InvalidState, $"Unexpected action: {action}", null);
            switch (action)
            {
                case "exit":
                    offered.Clear();
                    return (UserCanceled, "Canceled by the user.", null);
                case "set_agree":
                    return View(Form("input_phone", "Identity verification", "Mobile phone number",
                        "We send a 6-digit code by text message.", "Digits only", Button("Cancel", "exit"), Button("Send code", "set_phone_number")));
                case "set_phone_number":
                    if (content == null || content.Length < 10 || content.Length > 11 || !content.All(char.IsDigit))
                        return View(Popup("Enter a valid mobile phone number.", "close_popup"));
                    phone = content;
                    return View(CodeView("text message", phone, "set_code_sms", "exit"));
                case "set_code_sms":
                case "set_code_email":
                case "remove_code":
                    if (content?.Split(',')[0] != code)
                        return View(Popup("The verification code is not correct.", "close_popup"));
                    code = null;
                    Certificated = true;
                    if (action == "remove_code")
                    {
                        password = null;
                        return View(Guide("Remove 2nd password", "Your 2nd password was removed.", "", Button("Close", "remove_complete"), Button("OK", "remove_complete")));
                    }
                    if (action == "set_code_sms" && email == null)
                        return View(Form("input_email", "Identity verification", "Recovery e-mail address",
                            "If you forget your 2nd password, we send a code here.", "name@example.com", Button("Cancel", "exit"), Button("Send code", "set_email")));
                    email = pendingEmail ?? email;
                    pendingEmail = null;
                    return View(SetPasswordView(password == null ? "set_password" : "reset_password"));
                case "set_email":
                    if (content == null || !content.Contains("@") || !content.Contains("."))
                        return View(Popup("Enter a valid e-mail address.", "close_popup"));
                    pendingEmail = content;
                    return View(CodeView("e-mail", content, "set_code_email", "exit"));
                case "set_password":
                case "reset_password":
                    var pair = (content ?? "").Split(',');
                    if (pair.Length != 2 || pair[0].Length != PasswordLength || !pair[0].All(char.IsDigit))
                        return View(Popup($"Enter {PasswordLength} digits twice.", "reset_digit_code_2"));
                    if (pair[0] != pair[1])
                        return View(Popup("The passwords do not match. Enter them again.", "reset_digit_code_2"));
                    password = pair[0];
                    wrongPasswords = 0;
                    var next = action == "set_password" ? "set_complete" : "reset_complete";
                    return View(Guide("2nd password", "Your 2nd password is set.", "Use it whenever the game asks for it.",
                        Button("Close", next), Button("OK", next)));
                case "set_complete": return Result(accessFlow);
                case "reset_complete": return accessFlow ? View(PasswordView()) : Result(false);
                case "show_put_password": return View(PasswordView());
                case "remove_complete": return Result(accessFlow);
                case "put_password":
                    if (Time.realtimeSinceStartup < lockedUntil) return View(RestrictView());
                    if (content == password)
                    {
                        wrongPasswords = 0;
                        return accessFlow ? Result(true) : View(SetPasswordView("set_password"));
                    }
                    if (++wrongPasswords < MaxWrongPasswords)
                        return View(Popup($"The 2nd password is not correct. ({wrongPasswords}/{MaxWrongPasswords})", "reset_digit_code_1"));
                    wrongPasswords = 0;
                    lockedUntil = Time.realtimeSinceStartup + LockSeconds;
                    return View(RestrictView());
                case "restrict_access": return View(PasswordView());
                case "reset_digit_code_1":
                case "reset_digit_code_2":
                    var digitCode = Base("reset_digit_code");
                    digitCode["keypad"] = Keypads(action == "reset_digit_code_1" ? 1 : 2);
                    digitCode["keypad_limit"] = KeypadLimit(action == "reset_digit_code_1" ? "keypad_time_limit_1" : "keypad_time_limit_2");
                    return View(digitCode);
                case "keypad_time_limit_1":
                case "keypad_time_limit_2":
                    return View(Popup("The time for the keypad ran out. Enter again on a new keypad.", "reset_digit_code_" + action.Last()));
                case "request_reset":
                    var guide = Base("guide_2line");
                    guide["title_bar"] = Text("Reset 2nd password");
                    guide["exit"] = Exit("exit");
                    guide["title"] = Text("Forgot your 2nd password?");
                    guide["content"] = Text("We send a code to your recovery e-mail address, then you set a new one.");
                    guide["cancel"] = Button("Back", "show_put_password");
                    guide["confirm"] = Button("Next", "reset_request_code");
                    return View(guide);
                case "reset_request_code":
                    if (email == null) return View(Popup("No recovery e-mail address is registered.", "close_popup"));
                    return View(CodeView("e-mail", email, "set_code_email", "show_put_password"));
                case "request_remove":
                    return View(Guide("Remove 2nd password", "Remove the 2nd password from this account?",
                        "We send a code to your mobile phone first.", Button("Back", "show_put_password"), Button("Remove", "remove_confirm")));
                case "remove_confirm":
                    if (phone == null) return View(Popup("No mobile phone number is registered.", "close_popup"));
                    return View(CodeView("text message", phone, "remove_code", "show_put_password"));
            }
            return (NotSupported, $"Not supported: {action}", null);
        }

        (int, string, object) Result(bool withAccessKey)
        {
            var result = Base("result");
            if (withAccessKey) result["accessKey"] = Guid.NewGuid().ToString("N");
            return View(result);
        }

        (int, string, object) View(Dictionary<string, object> view)
        {
            var type = (string)view["type"];
            if (type != "popup" && type != "popup_restrict" && type != "reset_digit_code") offered.Clear(); // a new screen
            offered.UnionWith(Actions(view));
            return (Success, "", view);
        }

        static IEnumerable<string> Actions(object node) =>
            node is Dictionary<string, object> d ? d.SelectMany(p => p.Key == "action" ? new[] { (string)p.Value } : Actions(p.Value))
            : node is IEnumerable<object> list ? list.SelectMany(Actions) : Enumerable.Empty<string>();

        Dictionary<string, object> CodeView(string channel, string to, string confirmAction, string cancelAction)
        {
            code = random.Next(0, 1000000).ToString("D6");
            Debug.Log($"[MidaVex.Windows] {channel} to {to}: your verification code is {code}");
            var view = Form("input_code", "Identity verification", "Enter the code",
                $"Enter the 6-digit code we sent to {to}.", "6-digit code", Button("Cancel", cancelAction), Button("Confirm", confirmAction));
            view[channel == "e-mail" ? "email_address" : "phone_number"] = to;
            return view;
        }

        Dictionary<string, object> PasswordView()
        {
            var view = Base("input_password");
            view["title_bar"] = Text(accessFlow ? "2nd password" : "Change 2nd password");
            view["exit"] = Exit("exit");
            view["input"] = Text(accessFlow ? "Enter your 2nd password." : "Enter your current 2nd password.");
            view["detail"] = Text("The keypad changes its order every time.");
            view["has_passive"] = false;
            view["passive_desc"] = Text("Keep your account safe with a 2nd password.");
            view["passive"] = Text("");
            view["password_reset"] = Button("Forgot password", "request_reset");
            view["password_remove"] = Button("Remove password", "request_remove");
            view["reset"] = Button("Reset", "reset_digit_code_1");
            view["cancel"] = Button("Cancel", "exit");
            view["confirm"] = Button("Confirm", "put_password");
            view["keypad"] = Keypads(1);
            view["keypad_limit"] = KeypadLimit("keypad_time_limit_1");
            return view;
        }

        Dictionary<string, object> SetPasswordView(string confirmAction)
        {
            var view = Base("set_password");
            view["title_bar"] = Text("Set 2nd password");
            view["exit"] = Exit("exit");
            view["input"] = Text("Enter a new 6-digit password.");
            view["input_confirm"] = Text("Enter it again.");
            view["detail"] = Text("Don't use your birthday or repeated digits.");
            view["has_passive"] = false;
            view["passive_desc"] = Text("Keep your account safe with a 2nd password.");
            view["passive"] = Text("");
            view["reset"] = Button("Reset", "reset_digit_code_2");
            view["cancel"] = Button("Cancel", "exit");
            view["confirm"] = Button("Confirm", confirmAction);
            view["keypad"] = Keypads(2);
            view["keypad_limit"] = KeypadLimit("keypad_time_limit_2");
            return view;
        }

        Dictionary<string, object> RestrictView()
        {
            var seconds = Math.Max(0, (int)Math.Ceiling(lockedUntil - Time.realtimeSinceStartup));
            var view = Base("popup_restrict");
            view["content"] = Text("Too many wrong passwords. ", Part("Access is restricted for a while.", "red"));
            view["time_guide"] = new Dictionary<string, object>
            {
                ["text"] = new List<object> { Part("Try again in ") }, ["min"] = seconds / 60, ["min_label"] = "m", ["sec"] = seconds % 60, ["sec_label"] = "s",
            };
            view["confirm"] = Button("OK", "restrict_access");
            return view;
        }

        // Keypad layouts: key[i] is the digit shown on touch panel i (i = 0..8, then 9 = the panel below 8).
        List<object> Keypads(int count)
        {
            Directory.CreateDirectory(keypadFolder);
            foreach (var old in Directory.GetFiles(keypadFolder)) File.Delete(old);
            var keypads = new List<object>();
            for (var i = 0; i < count; i++)
            {
                var path = Path.Combine(keypadFolder, Guid.NewGuid().ToString("N") + ".png");
                File.WriteAllBytes(path, new byte[0]);
                var key = new string("0123456789".OrderBy(_ => random.Next()).ToArray());
                keypads.Add(new Dictionary<string, object> { ["path"] = path, ["key"] = key });
            }
            return keypads;
        }

        static Dictionary<string, object> KeypadLimit(string action) =>
            new Dictionary<string, object> { ["time"] = KeypadLimitMinutes, ["action"] = action };

        static Dictionary<string, object> Base(string type) => new Dictionary<string, object> { ["type"] = type, ["lang"] = Lang };

        static Dictionary<string, object> Guide(string titleBar, string content, string subContent, Dictionary<string, object> cancel, Dictionary<string, object> confirm)
        {
            var view = Base("guide_center");
            view["title_bar"] = Text(titleBar);
            view["exit"] = Exit(cancel["action"].ToString());
            view["content"] = Text(content);
            view["sub_content"] = Text(subContent);
            view["cancel"] = cancel;
            view["confirm"] = confirm;
            return view;
        }

        static Dictionary<string, object> Form(string type, string titleBar, string title, string content, string input,
            Dictionary<string, object> cancel, Dictionary<string, object> confirm)
        {
            var view = Base(type);
            view["title_bar"] = Text(titleBar);
            view["exit"] = Exit(cancel["action"].ToString());
            view["title"] = Text(title);
            view["content"] = Text(content);
            view["input"] = Text(input);
            view["cancel"] = cancel;
            view["confirm"] = confirm;
            return view;
        }

        static Dictionary<string, object> Popup(string content, string confirmAction)
        {
            var view = Base("popup");
            view["content"] = Text(content);
            view["confirm"] = Button("OK", confirmAction);
            return view;
        }

        static Dictionary<string, object> Part(string text, params string[] style) =>
            new Dictionary<string, object> { ["text"] = text, ["style"] = style.Length == 0 ? new[] { "normal" } : style };

        static Dictionary<string, object> Text(params object[] parts) =>
            new Dictionary<string, object> { ["text"] = parts.Select(p => p is string s ? Part(s) : p).ToList() };

        static Dictionary<string, object> Button(string text, string action)
        {
            var button = Text(text);
            button["action"] = action;
            return button;
        }

        static Dictionary<string, object> Exit(string action) => new Dictionary<string, object> { ["action"] = action };
    }
}
