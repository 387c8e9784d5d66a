using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using MidaVex.Core.Unity.InterfaceBroker;
using MidaVex.Core;
using MidaVex.Core.Unity;

namespace MidaVex.API
{
    public sealed class MILATRAApplication
    {
        /// <summary>
        /// Holds the listener that the registered notification handler calls; it is written only
        /// through the setter below.
        /// </summary>
        private static Action<Dictionary<string, object>> onlineNotificationListener = null;
        public static Action<Dictionary<string, object>> OnlineNotificationListener
        {
            set
            {
                onlineNotificationListener = value;
                // Assigning null removes the broker handler, so online push messages are dropped
                // until a new listener is set.
                if (value == null)
                {
                    BrokerManager.UnregisterNotiHandler("Noti://Application.notifyOnlinePushMessage");
                }
                else
                {
                    // The handler reads the static field at call time rather than capturing the
                    // value, so it calls whichever listener was assigned last.
                    BrokerManager.RegisterNotiHandler("Noti://Application.notifyOnlinePushMessage", (apiResult) =>
                    {
                        // A direct cast: a null result value is passed on as null, and any other
                        // non-dictionary value throws InvalidCastException.
                        var onlinePushMessageDic = (Dictionary<string, object>)apiResult.ResultValue;
                        onlineNotificationListener(onlinePushMessageDic);
                    });
                }
            }
        }
        public static bool UseAutoLogin
        {
            set
            {
                // Setting auto-login initializes the SDK game object first, then sends the flag
                // synchronously; the returned result is ignored.
                Core.SdkGameObject.Initialize();
                var apiResult = BrokerManager.RequestSync("Tube://Application.setUseAutoLogin", () => new Dictionary<string, object>
                {
                    { "useAutoLogin", value }
                });
            }
        }
        public static bool IsEvaluationState
        {
            get
            {
                var apiResult = BrokerManager.RequestSync("Tube://Application.isEvaluationState", () => new Dictionary<string, object>
                {
                });
                var content = apiResult.ResultValue;
                // Convert.ToBoolean returns false when the result value is null.
                return Convert.ToBoolean(content);
            }
        }
        public static string GameServerAddress
        {
            get
            {
                var apiResult = BrokerManager.RequestSync("Tube://Application.gameServerAddress", () => new Dictionary<string, object>
                {
                });
                var content = apiResult.ResultValue;
                // Convert.ToString turns a null result value into an empty string, so a missing
                // address reads as "" rather than null.
                return Convert.ToString(content);
            }
        }
        public static string CdnAddress
        {
            get
            {
                var apiResult = BrokerManager.RequestSync("Tube://Application.cdnAddress", () => new Dictionary<string, object>
                {
                });
                var content = apiResult.ResultValue;
                return Convert.ToString(content);
            }
        }
        public static MILATRAAppUpdateStatus AppUpdateStatus
        {
            get
            {
                try
                {
                    var apiResult = BrokerManager.RequestSync("Tube://Application.appUpdateStatus", () => new Dictionary<string, object>
                    {
                    });
                    var content = apiResult.ResultValue;
                    // The parse ignores case, so a value such as "noneedtoupdate" maps to
                    // NoNeedToUpdate; an empty or unknown string throws and falls through to the
                    // catch.
                    return (MILATRAAppUpdateStatus)System.Enum.Parse(typeof(MILATRAAppUpdateStatus), Convert.ToString(content), true);
                }
                catch (Exception)
                {
                    // Any failure, including a broker exception or an unparseable value, is
                    // reported as NoNeedToUpdate.
                    return MILATRAAppUpdateStatus.NoNeedToUpdate;
                }
            }
        }
        public static string MarketUrl
        {
            get
            {
                var apiResult = BrokerManager.RequestSync("Tube://Application.marketUrl", () => new Dictionary<string, object>
                {
                });
                var content = apiResult.ResultValue;
                return Convert.ToString(content);
            }
        }
        /// <summary>
        /// Builds the init request from the Inspector-backed SdkGameObject.Config inside the
        /// request factory, so the configuration is read when the broker asks for the payload.
        /// </summary>
        public static void InitSDK()
        {
            Core.SdkGameObject.Initialize();
            BrokerManager.RequestSync("Tube://Application.initSDK", () =>
            {
                var config = new MILATRAConfig();
                // If any app group entries exist, the group id and an appId-to-appSecret map are
                // sent instead of the single app id and secret. The appIds must be distinct,
                // because ToDictionary throws on a repeated key.
                if (Core.SdkGameObject.Config.appGroup.appGroupInfos.Count > 0)
                {
                    config.SetAppGroupInfos(Core.SdkGameObject.Config.appGroup.appGroupId,
                        Core.SdkGameObject.Config.appGroup.appGroupInfos.ToDictionary(
                            m => m.appId,
                            m => m.appSecret),
                        Core.SdkGameObject.Config.core.appVersion,
                        Core.SdkGameObject.Config.core.market,
                        Core.SdkGameObject.Config.core.serverType.ToMILATRAServerType(),
                        Core.SdkGameObject.Config.core.logLevel.ToMILATRALogLevel(),
                        Core.SdkGameObject.Config.core.theme.ToMILATRATheme());
                }
                else
                {
                    config.SetAppInfo(Core.SdkGameObject.Config.core.appId,
                        Core.SdkGameObject.Config.core.appSecret,
                        Core.SdkGameObject.Config.core.appVersion,
                        Core.SdkGameObject.Config.core.market,
                        Core.SdkGameObject.Config.core.serverType.ToMILATRAServerType(),
                        Core.SdkGameObject.Config.core.logLevel.ToMILATRALogLevel(),
                        Core.SdkGameObject.Config.core.theme.ToMILATRATheme());
                }

                // IdP settings are attached only when one of the Windows or editor checks passes;
                // on other platforms the config carries no idpSettings entry.
                if (SdkRuntimePlatform.IsWindowsEnviroment(Core.SdkGameObject.Config.editor.useWindowsSdk) ||
                    SdkRuntimePlatform.IsEditorEnvironment(Core.SdkGameObject.Config.editor.useWindowsSdk))
                {
                    var idpSettings = new Dictionary<MILATRAIdpCode, Dictionary<string, string>>();
                    if (Core.SdkGameObject.Config.options.useObnenix == true)
                    {
                        idpSettings.Add(MILATRAIdpCode.Obnenix, new Dictionary<string, string>
                        {
                            {"jsKey", Core.SdkGameObject.Config.obnenix.jsKey},
                        });
                    }
                    if (Core.SdkGameObject.Config.options.useFacebook == true)
                    {
                        var facebook = new Dictionary<string, string>
                        {
                            {"clientId", Core.SdkGameObject.Config.facebook.appId},
                        };
                        // Aggregate throws on an empty sequence, hence the Any guard. For example,
                        // permissions ["email", "public_profile"] join to "email, public_profile".
                        if (Core.SdkGameObject.Config.facebook.permissions.Any() == true)
                        {
                            facebook["clientScope"] = Core.SdkGameObject.Config.facebook.permissions.Aggregate((x, y) => x + ", " + y);
                        }
                        idpSettings.Add(MILATRAIdpCode.Facebook, facebook);
                    }
                    if (Core.SdkGameObject.Config.options.useGoogle == true)
                    {
                        var google = new Dictionary<string, string>
                        {
                            {"clientId", Core.SdkGameObject.Config.google.webappClientId},
                            {"clientSecret", Core.SdkGameObject.Config.google.webappClientSecret},
                        };
                        if (Core.SdkGameObject.Config.google.permissions.Any() == true)
                        {
                            // Google scopes are joined with a single space instead, for example
                            // ["openid", "email"] becomes "openid email".
                            google["clientScope"] = Core.SdkGameObject.Config.google.permissions.Aggregate((x, y) => x + " " + y);
                        }
                        idpSettings.Add(MILATRAIdpCode.Google, google);
                    }
                    if (Core.SdkGameObject.Config.options.useSigninWithApple == true)
                    {
                        idpSettings.Add(MILATRAIdpCode.SigninWithApple, new Dictionary<string, string>
                        {
                            {"clientId", Core.SdkGameObject.Config.signinWithApple.clientId},
                        });
                    }
                    if (Core.SdkGameObject.Config.options.useTwitter == true)
                    {
                        idpSettings.Add(MILATRAIdpCode.Twitter, new Dictionary<string, string>
                        {
                            {"consumerKey", Core.SdkGameObject.Config.twitter.consumerKey},
                            {"consumerSecret", Core.SdkGameObject.Config.twitter.consumerSecret},
                        });
                    }
                    // Each enabled provider has one entry keyed by its IdP code; SetIdpSettings
                    // stores those keys as lower-cased strings.
                    config.SetIdpSettings(idpSettings);
                }

                // The broker receives the config as its raw dictionary under the "config" key.
                return new Dictionary<string, object>
                {
                    { "config", config.InternalDictionary }
                };
            });
        }
        /// <summary>
        /// Sends the caller's config unchanged; nothing is read from SdkGameObject.Config, so no
        /// app-group or IdP defaults are added.
        /// </summary>
        public static void InitSDK(MILATRAConfig config)
        {
            Core.SdkGameObject.Initialize();
            BrokerManager.RequestSync("Tube://Application.initSDK", () => new Dictionary<string, object>
            {
                { "config", config.InternalDictionary }
            });
        }
        /// <summary>
        /// On success the content is always a list: empty when the rows are null or empty,
        /// otherwise one MILATRAAppInfo per row. On failure the content is left unset.
        /// </summary>
        public static void AppGroupInfos(MILATRAResultCallback<List<MILATRAAppInfo>> callback)
        {
            BrokerManager.RequestAsync("Tube://Application.appGroupInfos", () => new Dictionary<string, object>
            {
            }, (apiResult) =>
            {
                var result = new MILATRAResult<List<MILATRAAppInfo>>(apiResult);
                if (result.IsSuccess == true)
                {
                    var list = new List<MILATRAAppInfo>();
                    // Each row must be a string-keyed dictionary, or the cast inside the loop
                    // throws.
                    var rows = (List<object>)apiResult.ResultValue;
                    if (rows != null && rows.Count > 0)
                    {
                        foreach (var row in rows)
                        {
                            var dic = (Dictionary<string, object>)row;
                            list.Add(new MILATRAAppInfo(dic));
                        }
                    }
                    result.Content = list;
                }
                callback?.Invoke(result);
            });
        }
        public static void Start(MILATRAResultCallback callback)
        {
            // An empty appId makes StartWith send an empty payload with no "appId" key at all.
            StartWith(string.Empty, callback);
        }
        public static void Start(string appId, MILATRAResultCallback callback)
        {
            StartWith(appId, callback);
        }
        static void StartWith(string appId, MILATRAResultCallback callback)
        {
            BrokerManager.RequestAsync("Tube://Application.start", () => 
            {
                if (String.IsNullOrEmpty(appId)) return new Dictionary<string, object> { };
                return new Dictionary<string, object>
                {
                    { "appId", appId },
                };
            }, (apiResult) =>
            {
                MILATRAResult result = new MILATRAResult(apiResult);
                if (result.IsSuccess == true)
                {
                    var content = result.RawContent;
                    // Test mode is applied only when the response carries "isTestMode" and it
                    // converts to true; otherwise the current logging level is kept.
                    if (content.TryGetValue("isTestMode", out object isTestMode))
                    {
                        var hasTestMode = System.Convert.ToBoolean(isTestMode);
                        if (hasTestMode == true)
                        {
                            Type type = typeof(MidaVex.Core.GameLog);
                            // The lookup includes non-public static members; if GameLog has no
                            // such property, the step is silently skipped.
                            PropertyInfo property = type.GetProperty("LoggingLevel", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static);
                            if (property != null) property.SetValue(null, MidaVex.Core.GameLog.LogLevel.Debug);
                        }
                    }

                    // After a successful start with a logged-in player, that player's id is passed
                    // to the Crashlytics service.
                    if (MILATRAPlayer.IsLoggedIn) Core.FirebaseCrashlyticsService.PlayerId = MILATRAPlayer.CurrentPlayer.PlayerId;
                }
                callback?.Invoke(result);
            });
        }
        public static void Pause(MILATRAResultCallback callback)
        {
            // Under the Windows SDK environment, pause is answered at once with a not-supported
            // result, and no broker request is made.
            if (SdkRuntimePlatform.IsWindowsEnviroment(MidaVex.Core.SdkGameObject.Config.editor.useWindowsSdk) == true)
            {
                callback?.Invoke(MILATRAResult.CreateNotSupportedResult());
                return;
            }

            BrokerManager.RequestAsync("Tube://Application.pause", () => new Dictionary<string, object>
            {
            }, (apiResult) =>
            {
                MILATRAResult result = new MILATRAResult(apiResult);
                callback?.Invoke(result);
            });
        }
        public static void Resume(MILATRAResultCallback callback)
        {
            // Resume follows the same rule as Pause: on the Windows environment the callback gets
            // a not-supported result right away.
            if (SdkRuntimePlatform.IsWindowsEnviroment(MidaVex.Core.SdkGameObject.Config.editor.useWindowsSdk) == true)
            {
                callback?.Invoke(MILATRAResult.CreateNotSupportedResult());
                return;
            }

            BrokerManager.RequestAsync("Tube://Application.resume", () => new Dictionary<string, object>
            {
            }, (apiResult) =>
            {
                MILATRAResult result = new MILATRAResult(apiResult);
                callback?.Invoke(result);
            });
        }
        public static string OptionValue(string key)
        {
            var apiResult = BrokerManager.RequestSync("Tube://Application.optionValue", () => new Dictionary<string, object>
            {
                { "key", key }
            });
            var content = apiResult.ResultValue;
            // Blocks until the broker answers; a missing option comes back as an empty string,
            // because Convert.ToString maps null to "".
            return Convert.ToString(content);
        }
        public static void CustomOptionValue(string key, MILATRAResultCallback<string> callback)
        {
            BrokerManager.RequestAsync("Tube://Application.customOptionValue", () => new Dictionary<string, object>
            {
                { "key", key },
            }, (apiResult) =>
            {
                var result = new MILATRAResult<string>(apiResult);
                if (result.IsSuccess == true)
                {
                    // The content is set only on success; on failure the callback receives a
                    // result whose content is unset.
                    result.Content = Convert.ToString(apiResult.ResultValue);
                }
                callback?.Invoke(result);
            });
        }
        public static void RequestMarketReviewPopup()
        {
            // Fire-and-forget: a null callback is passed, so the caller learns nothing about the
            // outcome.
            BrokerManager.RequestAsync("Tube://Application.requestMarketReviewPopup", () => new Dictionary<string, object>
            {
            }, null);
        }
    }
}
