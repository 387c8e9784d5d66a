/*
 * Runs the flow of security screens (guides, code, phone, email and password inputs, popups) whose
 * content arrives as JSON from broker requests. RequestIsAllowedAccess or
 * RequestRegister2ndPassword starts a flow, and each response goes through HandleResult. On
 * success, HandleResult hands the JSON to ShowUI, which picks a screen by its "type" field. Each
 * screen reports user actions back through RequestActionForEngineUI, whose response again reaches
 * HandleResult, so the flow loops until a "Result" type or a failure closes the screens and
 * answers the pending callback once. managedUIs is the shared list of open screens, and its last
 * entry is the top one.
 */
namespace MidaVex.Security {
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using UnityEngine;
    using UnityEngine.UI;
    using MidaVex.API;
    using MidaVex.Core;
    using MidaVex.Core.Unity;
    using MidaVex.Security.Data;
    using MidaVex.Security.Data.Type;
    using MidaVex.Security.UI;

    internal sealed class SecurityUIManager
    {
        private static readonly string TAG = "SecurityUIManager";

        /// <summary>
        /// Created when the type is first used; every caller shares this instance, its managedUIs
        /// and its callbacks.
        /// </summary>
        private static readonly SecurityUIManager _instance = new SecurityUIManager();

        public static SecurityUIManager Instance
        {
            get { return _instance; }
        }

        private string theme = null;
        public string Theme
        {
            get
            {
                // The first read blocks on a synchronous broker request with an empty parameter
                // map. Convert.ToString turns a null ResultValue into an empty string, so even an
                // empty answer is cached and not requested again.
                if (theme == null)
                {
                    var responseBody = Core.Unity.InterfaceBroker.BrokerManager.RequestSync(
                        "Tube://Internal.getTheme",
                        () => new Dictionary<string, object>());

                    var themeTemp = responseBody.ResultValue;
                    theme = Convert.ToString(themeTemp);
                }

                return theme;
            }
        }
        /// <summary>
        /// Compares case-insensitively with the lowercase name of the dark theme. An empty or
        /// unknown theme gives false, so screens load the light prefab. The first call may block on
        /// the theme request.
        /// </summary>
        public bool IsDarkTheme { get => Theme.Equals(MILATRATheme.Dark.ToLowerString(), StringComparison.OrdinalIgnoreCase); }
        /// <summary>
        /// Answered when a flow ends, with success from ReturnSuccess or the failure result from
        /// HandleResult, then cleared. It takes precedence over IsAllowedAccessCallback when both
        /// are set.
        /// </summary>
        public MILATRAResultCallback Register2ndPasswordCallback { get; set; } = null;
        /// <summary>
        /// Answered at the end of an access check with the accessKey from the result JSON, or with
        /// an empty string on failure, then cleared.
        /// </summary>
        public MILATRAResultCallback<string> IsAllowedAccessCallback { get; set; } = null;

        /// <summary>
        /// Open screens in the order they were shown; the last entry is the top screen that
        /// actions, popups and digit-code resets act on. Full screens replace the closed entries,
        /// while popups are appended on top.
        /// </summary>
        private List<BaseUI> managedUIs = new List<BaseUI>();

        /// <summary>
        /// Reads only the "type" field and passes the untouched JSON on, so each handler
        /// deserializes it again into its own data class. WrongType is ignored and leaves the
        /// current screens as they are.
        /// </summary>
        private void ShowUI(string json)
        {
            var jsonValue = JsonUtil.JsonToObject<Dictionary<string, object>>(json);
            var typeValue = (string)jsonValue["type"];

            switch (typeValue.ToViewType())
            {
                case ViewType.GuideCenter: ShowGuideCenterUI(json); break;
                case ViewType.Guide2Line: ShowGuide2LineUI(json); break;
                case ViewType.InputCode: ShowInputCodeUI(json); break;
                case ViewType.InputPhone: ShowInputPhoneUI(json); break;
                case ViewType.InputEmail: ShowInputEmailUI(json); break;
                case ViewType.SetPassword: ShowSetPasswordUI(json); break;
                case ViewType.InputPassword: ShowInputPasswordUI(json); break;
                case ViewType.Popup: ShowPopup(json); break;
                case ViewType.PopupRestrict: ShowPopupRestrict(json); break;
                case ViewType.ResetDigitCode: ResetDigitCode(json); break;
                case ViewType.Result: ReturnSuccess(json); break;
                case ViewType.WrongType: break;
            }
        }

        /// <summary>
        /// Ends a successful flow: only the first non-null callback is answered and then cleared,
        /// so a later result cannot answer it twice. The screens are closed on the main thread even
        /// when neither callback is set.
        /// </summary>
        private void ReturnSuccess(string json)
        {
            if (Register2ndPasswordCallback != null)
            {
                Register2ndPasswordCallback(new MILATRAResult(MILATRAResultCode.Success, "Success"));
                Register2ndPasswordCallback = null;
            }
            else if (IsAllowedAccessCallback != null)
            {
                Dictionary<string, object> jsonValue = JsonUtil.JsonToObject<Dictionary<string, object>>(json);
                string accKey = string.Empty;
                // A missing accessKey is passed on as an empty string.
                if (jsonValue.ContainsKey("accessKey")) accKey = Convert.ToString(jsonValue["accessKey"]);

                IsAllowedAccessCallback(new MILATRAResult<string>(MILATRAResultCode.Success, "Success", accKey));
                IsAllowedAccessCallback = null;
            }

            AsyncManager.Instance.QueueOnMainThread(() =>
            {
                managedUIs.RemoveAll(ui => ui.CloseUI());
            });
        }

        /// <summary>
        /// Every full-screen handler follows this pattern. The data is parsed where the result
        /// arrives, and the Unity work is queued on the main thread: each open screen whose CloseUI
        /// reports true is closed and dropped, then the prefab is built, wired to
        /// RequestActionForEngineUI and pushed as the new top.
        /// </summary>
        private void ShowGuideCenterUI(string json)
        {
            var data = JsonUtility.FromJson<GuideCenterData>(json);

            AsyncManager.Instance.QueueOnMainThread(() =>
            {
                managedUIs.RemoveAll(ui => ui.CloseUI());

                var go = GuideCenterUI.InstantiateUI();
                var ui = go.AddComponent<GuideCenterUI>();
                ui.InitializeUI(data, RequestActionForEngineUI);
                managedUIs.Add(ui);
            });
        }

        private void ShowGuide2LineUI(string json)
        {
            var data = JsonUtility.FromJson<Guide2LineData>(json);

            AsyncManager.Instance.QueueOnMainThread(() =>
            {
                managedUIs.RemoveAll(ui => ui.CloseUI());

                var go = Guide2LineUI.InstantiateUI();
                var ui = go.AddComponent<Guide2LineUI>();
                ui.InitializeUI(data, RequestActionForEngineUI);
                managedUIs.Add(ui);
            });
        }

        private void ShowInputCodeUI(string json)
        {
            var data = JsonUtility.FromJson<InputCodeData>(json);

            AsyncManager.Instance.QueueOnMainThread(() =>
            {
                managedUIs.RemoveAll(ui => ui.CloseUI());

                var go = InputCodeUI.InstantiateUI();
                var ui = go.AddComponent<InputCodeUI>();
                ui.InitializeUI(data, RequestActionForEngineUI);
                managedUIs.Add(ui);
            });
        }
        private void ShowInputPhoneUI(string json)
        {
            var data = JsonUtility.FromJson<InputPhoneData>(json);

            AsyncManager.Instance.QueueOnMainThread(() =>
            {
                managedUIs.RemoveAll(ui => ui.CloseUI());

                var go = InputPhoneUI.InstantiateUI();
                var ui = go.AddComponent<InputPhoneUI>();
                ui.InitializeUI(data, RequestActionForEngineUI);
                managedUIs.Add(ui);
            });
        }
        private void ShowInputEmailUI(string json)
        {
            var data = JsonUtility.FromJson<InputEmailData>(json);

            AsyncManager.Instance.QueueOnMainThread(() =>
            {
                managedUIs.RemoveAll(ui => ui.CloseUI());

                var go = InputEmailUI.InstantiateUI();
                var ui = go.AddComponent<InputEmailUI>();
                ui.InitializeUI(data, RequestActionForEngineUI);
                managedUIs.Add(ui);
            });
        }

        private void ShowInputPasswordUI(string json)
        {
            var data = JsonUtility.FromJson<InputPasswordData>(json);

            AsyncManager.Instance.QueueOnMainThread(() =>
            {
                managedUIs.RemoveAll(ui => ui.CloseUI());

                var go = InputPasswordUI.InstantiateUI();
                var ui = go.AddComponent<InputPasswordUI>();
                ui.InitializeUI(data, RequestActionForEngineUI);
                managedUIs.Add(ui);
            });
        }
        private void ShowSetPasswordUI(string json)
        {
            var data = JsonUtility.FromJson<SetPasswordData>(json);

            AsyncManager.Instance.QueueOnMainThread(() =>
            {
                managedUIs.RemoveAll(ui => ui.CloseUI());

                var go = SetPasswordUI.InstantiateUI();
                var ui = go.AddComponent<SetPasswordUI>();
                ui.InitializeUI(data, RequestActionForEngineUI);
                managedUIs.Add(ui);
            });
        }

        /// <summary>
        /// A popup keeps what is open. When a screen exists, its GameObject is passed to
        /// InstantiateUI, and the popup is appended so it becomes the top entry that ClosePopup and
        /// ResetDigitCode act on. With no open screen, the popup is built on its own.
        /// </summary>
        private void ShowPopup(string json)
        {
            var data = JsonUtility.FromJson<PopupData>(json);

            AsyncManager.Instance.QueueOnMainThread(() =>
            {
                var currentUI = managedUIs.LastOrDefault();
                if (currentUI != null)
                {
                    var go = PopupUI.InstantiateUI(currentUI.gameObject);
                    var ui = go.AddComponent<PopupUI>();
                    ui.InitializeUI(data, RequestActionForEngineUI);
                    managedUIs.Add(ui);
                }
                else
                {
                    var go = PopupUI.InstantiateUI();
                    var ui = go.AddComponent<PopupUI>();
                    ui.InitializeUI(data, RequestActionForEngineUI);
                    managedUIs.Add(ui);
                }
            });
        }

        /// <summary>
        /// Layered the same way as ShowPopup, using the restrict popup prefab and data.
        /// </summary>
        private void ShowPopupRestrict(string json)
        {
            var data = JsonUtility.FromJson<PopupRestrictData>(json);

            AsyncManager.Instance.QueueOnMainThread(() =>
            {
                var currentUI = managedUIs.LastOrDefault();
                if (currentUI != null)
                {
                    var go = PopupRestrictUI.InstantiateUI(currentUI.gameObject);
                    var ui = go.AddComponent<PopupRestrictUI>();
                    ui.InitializeUI(data, RequestActionForEngineUI);
                    managedUIs.Add(ui);
                }
                else
                {
                    var go = PopupRestrictUI.InstantiateUI();
                    var ui = go.AddComponent<PopupRestrictUI>();
                    ui.InitializeUI(data, RequestActionForEngineUI);
                    managedUIs.Add(ui);
                }
            });
        }

        /// <summary>
        /// Applies a digit-code reset to the screen under a popup: a PopupUI on top is closed and
        /// removed first, then the new top receives the data. If the popup was the only entry, the
        /// ?. call does nothing; an empty list is only logged.
        /// </summary>
        private void ResetDigitCode(string json)
        {
            var data = JsonUtility.FromJson<ResetDigitCodeData>(json);

            AsyncManager.Instance.QueueOnMainThread(() =>
            {
                var currentUI = managedUIs.LastOrDefault();
                if (currentUI != null)
                {
                    if (currentUI is PopupUI)
                    {
                        currentUI.CloseUI();
                        managedUIs.Remove(currentUI);
                        currentUI = managedUIs.LastOrDefault();
                    }

                    currentUI?.ResetDigitCode(data);
                }
                else
                {
                    GameLog.Error(TAG, "ResetDigitCode - currentUI is null");
                }
            });
        }

        #region 엔진에서 api 요청하는 함수
        /// <summary>
        /// Starts an access check with an empty parameter map. The callback re-serializes
        /// ResultValue to JSON for ShowUI. A null value leaves json empty, so a success without a
        /// screen changes nothing, while a failure still closes the screens and answers the
        /// callback.
        /// </summary>
        internal void RequestIsAllowedAccess()
        {
            Core.Unity.InterfaceBroker.BrokerManager.RequestAsync("Tube://Internal.isAllowedAccessOnEngine",
                () => new Dictionary<string, object>(),
                (responseBody) =>
                {
                    MILATRAResult result = new MILATRAResult(responseBody);
                    string json = string.Empty;
                    if (responseBody.ResultValue != null)
                    {
                        json = JsonUtil.ObjectToJson(responseBody.ResultValue);
                        GameLog.Verbose(TAG, $"RequestIsAllowedAccess - json : {json}");
                    }
                    HandleResult(result, json);
                });
        }

        /// <summary>
        /// Starts the register-password flow the same way as RequestIsAllowedAccess, using its own
        /// request name.
        /// </summary>
        internal void RequestRegister2ndPassword()
        {
            Core.Unity.InterfaceBroker.BrokerManager.RequestAsync("Tube://Internal.register2ndPasswordOnEngine",
                () => new Dictionary<string, object>(),
                (responseBody) =>
                {
                    MILATRAResult result = new MILATRAResult(responseBody);
                    string json = string.Empty;
                    if (responseBody.ResultValue != null)
                    {
                        json = JsonUtil.ObjectToJson(responseBody.ResultValue);
                        GameLog.Verbose(TAG, $"RequestRegister2ndPassword - json : {json}");
                    }
                    HandleResult(result, json);
                });
        }

        /// <summary>
        /// Toggles the enabled flag of the top screen only and returns that screen, or null when
        /// nothing is open.
        /// </summary>
        private BaseUI SetUIEnable(bool enable)
        {
            var currentUI = managedUIs.LastOrDefault();
            if (currentUI != null)
            {
                currentUI.enabled = enable;
            }

            return currentUI;
        }

        /// <summary>
        /// Action delegate given to every screen. The top screen is disabled and its busy flag is
        /// set before the request, so further taps while a request is pending return early. The
        /// flag is cleared when the response arrives.
        /// </summary>
        private void RequestActionForEngineUI(ActionType action, string contentForAction)
        {
            BaseUI currentUI = SetUIEnable(false);
            if (currentUI != null)
            {
                if (currentUI.ThreadSafeActionFlag)
                {
                    return;
                }
                currentUI.ThreadSafeActionFlag = true;
            }

            // ClosePopup is handled locally with no request: the top entry is closed and removed.
            // The disabled state and busy flag were set on that entry, so the screen beneath keeps
            // its own state.
            if (action == ActionType.ClosePopup)
            {
                var popupUI = managedUIs.LastOrDefault();
                if (popupUI != null)
                {
                    popupUI.CloseUI();
                    managedUIs.Remove(popupUI);
                }
            }
            else
            {
                _RequestActionForEngineUI(action, contentForAction);
            }
        }

        private void _RequestActionForEngineUI(ActionType action, string contentForAction)
        {
            // Sends the action's string form and adds "content" only when contentForAction is
            // non-null, so buttons that pass null send just the action.
            Core.Unity.InterfaceBroker.BrokerManager.RequestAsync("Tube://Internal.actionForEngineUI",
                () => {
                    if (contentForAction == null)
                    {
                        return new Dictionary<string, object>
                        {
                            { "action", action.ToCustomString() },
                        };
                    }
                    else
                    {
                        return new Dictionary<string, object>
                        {
                            { "action", action.ToCustomString() },
                            { "content", contentForAction }
                        };
                    }
                },
                (responseBody) =>
                {
                    MILATRAResult result = new MILATRAResult(responseBody);
                    string json = string.Empty;
                    if (responseBody.ResultValue != null)
                    {
                        json = JsonUtil.ObjectToJson(responseBody.ResultValue);
                        GameLog.Verbose(TAG, $"RequestActionForEngineUI - json : {json}");
                    }

                    // The top screen is re-enabled and unlocked before HandleResult, so it stays
                    // usable when the response brings no new screen.
                    var currentUI = SetUIEnable(true);
                    if (currentUI != null)
                    {
                        currentUI.ThreadSafeActionFlag = false;
                    }

                    HandleResult(result, json);
                });
        }

        /// <summary>
        /// Success with JSON shows the next screen; success with empty JSON does nothing. Failure
        /// closes the screens directly and answers the pending callback with the result's code and
        /// message, and the access callback gets an empty string as its value.
        /// </summary>
        public void HandleResult(MILATRAResult result, string json)
        {
            if (result.IsSuccess)
            {
                if (!string.IsNullOrEmpty(json))
                {
                    ShowUI(json);
                }
            }
            else
            {
                managedUIs.RemoveAll(ui => ui.CloseUI());
                
                if (Register2ndPasswordCallback != null)
                {
                    Register2ndPasswordCallback(result);
                    Register2ndPasswordCallback = null;
                }
                else if (IsAllowedAccessCallback != null)
                {
                    IsAllowedAccessCallback(new MILATRAResult<string>(result.Code, result.Message, string.Empty));
                    IsAllowedAccessCallback = null;
                }
            }
        }
        #endregion
    }
}
