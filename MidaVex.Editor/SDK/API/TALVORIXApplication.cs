/*
 * Exposes the SDK's application-level operations as static members, and Initialize registers them
 * with InterfaceBrokerManager so callers can reach them by tube scheme names. The read-only
 * properties read live values from the Infodesk held by the SdkManager singleton on every access;
 * nothing is cached here. InitSDK passes an EditorConfiguration to SdkManager.Initialize, and
 * StartAsync and AppGroupInfosAsync refuse to run while SdkManager's Configuration is null. Each
 * broker handler unpacks the request parameters, calls the matching method and wraps the outcome
 * in an SdkResult converted to the tube protocol. Sync handlers return that result directly and
 * async handlers pass it to a callback.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MidaVex.Core;
using MidaVex.Editor.Core;
using MidaVex.Editor.Core.Server;
using MidaVex.Editor.Core.Unity.InterfaceBroker;
using MidaVex.Editor.Core.Util;
using MidaVex.Editor.SDK.Infodesk;
using UnityEngine;

namespace MidaVex.Editor.SDK.API
{
    static class TALVORIXApplication
    {
        /// <summary>
        /// Used as the log tag and, through TAG.Substring(8), as the scheme prefix: dropping the
        /// first eight characters of TALVORIXApplication leaves Application.
        /// </summary>
        public static readonly string TAG = typeof(TALVORIXApplication).Name;

        #region Public Property

        /// <summary>
        /// True only when the Infodesk service status equals evaluation, ignoring case; a null
        /// status gives false.
        /// </summary>
        public static bool IsEvaluationState { get { return string.Equals("evaluation", LazySingleton<SdkManager>.Instance.Infodesk.AppServiceSvcStatus, System.StringComparison.OrdinalIgnoreCase); } }

        public static string GameServerAddress { get { return LazySingleton<SdkManager>.Instance.Infodesk.GameServerAddr; } }

        public static string CdnAddress { get { return LazySingleton<SdkManager>.Instance.Infodesk.CdnAddr; } }

        public static string MarketUrl { get { return LazySingleton<SdkManager>.Instance.Infodesk.MarketUrl; } }

        /// <summary>
        /// Casts the Infodesk's raw update status straight to the enum, so a number with no named
        /// member passes through as an unnamed enum value.
        /// </summary>
        public static TALVORIXAppUpdateStatus AppUpdateStatus { get { return (TALVORIXAppUpdateStatus)LazySingleton<SdkManager>.Instance.Infodesk.AppUpdateStatus; } }
        #endregion

        #region Registerd Interface

        /// <summary>
        /// Each registration binds one scheme name to a handler. Sync handlers return the protocol
        /// result, and async handlers deliver it through the callback once the awaited call
        /// finishes.
        /// </summary>
        private static void Initialize()
        {
            InterfaceBrokerManager.Instance.RegisterSyncDelegate(
                InterfaceBrokerExt.ToTubeScheme(TAG.Substring(8), "InitSDK"),
                (interfaceRequest) =>
                {
                    var parameters = interfaceRequest.Parameters;

                    var config = new EditorConfiguration();
                    // Every config field falls back to a default when absent: an empty string for
                    // the ids, version and market, Development for the server type and Debug for
                    // the log level.
                    var configDictionary = parameters.GetValueOrDefault("config", new Dictionary<string, object>());

                    string appId = configDictionary.GetValueOrDefault("appId", string.Empty);
                    string appSecret = configDictionary.GetValueOrDefault("appSecret", string.Empty);
                    string appGroupId = configDictionary.GetValueOrDefault("appGroupId", string.Empty);
                    string appVersion = configDictionary.GetValueOrDefault("appVersion", string.Empty);
                    string market = configDictionary.GetValueOrDefault("market", string.Empty);
                    TALVORIXServerType serverType = configDictionary.GetValueOrDefault("serverType", TALVORIXServerType.Development);
                    TALVORIXLogLevel logLevel = configDictionary.GetValueOrDefault("logLevel", TALVORIXLogLevel.Debug);
                    var idpSettingsDic = configDictionary.GetValueOrDefault("idpSettings", new Dictionary<string, object>());

                    // Each idpSettings key is parsed case-insensitively into TALVORIXIdpCode, so a
                    // key that names no enum member makes Enum.Parse throw. Each value is a nested
                    // map whose entries are converted to strings.
                    var idpSettings = idpSettingsDic.ToDictionary(
                        idpSetting => (TALVORIXIdpCode)System.Enum.Parse(typeof(TALVORIXIdpCode), idpSetting.Key, true),
                        idpSetting => idpSettingsDic.GetValueOrDefault(idpSetting.Key, new Dictionary<string, object>()).ToDictionary(kvp => kvp.Key, kvp => System.Convert.ToString(kvp.Value))
                    );

                    // A non-empty appGroupId selects group mode, built from the apps map with
                    // every value converted to a string, and appId and appSecret are not used.
                    // Otherwise the single appId and appSecret are configured.
                    if (!string.IsNullOrEmpty(appGroupId))
                    {
                        var appKeys = configDictionary.GetValueOrDefault("apps", new Dictionary<string, object>());
                        var appInfoPairs = appKeys.ToDictionary(kvp => kvp.Key, kvp => System.Convert.ToString(kvp.Value));

                        config.SetAppGroupInfos(appGroupId, appInfoPairs, appVersion, market, serverType, logLevel, idpSettings);
                    }
                    else
                    {
                        config.SetAppInfo(appId, appSecret, appVersion, market, serverType, logLevel, idpSettings);
                    }
                    // Success with no content is reported as soon as InitSDK returns.
                    InitSDK(config);

                    var result = SdkResult<Nothing>.MakeSuccessResult(null);
                    return result?.ToTubeProtocol(interfaceRequest);
                }
            );
            InterfaceBrokerManager.Instance.RegisterAsyncDelegate(
                InterfaceBrokerExt.ToTubeScheme(TAG.Substring(8), "AppGroupInfos"),
                async (interfaceRequest, callback) =>
                {
                    // Awaits the same AppGroupInfosAsync that code callers use, so its
                    // not-initialized and load failures come back here as error results.
                    SdkResult<List<TALVORIXAppInfo>> appGroupInfosResult = await AppGroupInfosAsync();
                    if (appGroupInfosResult.IsSuccess)
                    {
                        // On success the result holds, under KeyResult, a list of each app info's
                        // underlying dictionary, so the caller receives plain key-value maps
                        // rather than objects.
                        var content = new Dictionary<string, object>
                        {
                            { InterfaceBrokerManager.KeyResult, appGroupInfosResult.Content.Select(appGroupInfo => (IDictionary<string, object>)appGroupInfo.InternalDictionary).ToList() }
                        };
                        var result = SdkResult<Dictionary<string, object>>.MakeSuccessResult(content);
                        callback(result?.ToTubeProtocol(interfaceRequest));
                    }
                    else
                    {
                        // ConvertType re-types the failed result so its error reaches the caller
                        // through the same protocol.
                        var errorResult = appGroupInfosResult.ConvertType<Dictionary<string, object>>();
                        callback(errorResult?.ToTubeProtocol(interfaceRequest));
                    }
                }
            );
            InterfaceBrokerManager.Instance.RegisterAsyncDelegate(
                InterfaceBrokerExt.ToTubeScheme(TAG.Substring(8), "Start"),
                async (interfaceRequest, callback) =>
                {
                    var parameters = interfaceRequest.Parameters;

                    // A missing appId arrives as an empty string, which StartAsync treats like
                    // null and so leaves the configured selection unchanged.
                    string appId = parameters.GetValueOrDefault("appId", string.Empty);
                    var result = await StartAsync(appId);
                    callback(result?.ToTubeProtocol(interfaceRequest));
                }
            );

            InterfaceBrokerManager.Instance.RegisterSyncDelegate(
                InterfaceBrokerExt.ToTubeScheme(TAG.Substring(8), "IsEvaluationState"),
                (interfaceRequest) =>
                {
                    var content = new Dictionary<string, object>
                    {
                        { InterfaceBrokerManager.KeyResult, IsEvaluationState }
                    };
                    var result = SdkResult<Dictionary<string, object>>.MakeSuccessResult(content);
                    return result?.ToTubeProtocol(interfaceRequest);
                }
            );
            InterfaceBrokerManager.Instance.RegisterSyncDelegate(
                InterfaceBrokerExt.ToTubeScheme(TAG.Substring(8), "GameServerAddress"),
                (interfaceRequest) =>
                {
                    var content = new Dictionary<string, object>
                    {
                        { InterfaceBrokerManager.KeyResult, GameServerAddress }
                    };
                    var result = SdkResult<Dictionary<string, object>>.MakeSuccessResult(content);
                    return result?.ToTubeProtocol(interfaceRequest);
                }
            );
            InterfaceBrokerManager.Instance.RegisterSyncDelegate(
                InterfaceBrokerExt.ToTubeScheme(TAG.Substring(8), "CdnAddress"),
                (interfaceRequest) =>
                {
                    var content = new Dictionary<string, object>
                    {
                        { InterfaceBrokerManager.KeyResult, CdnAddress }
                    };
                    var result = SdkResult<Dictionary<string, object>>.MakeSuccessResult(content);
                    return result?.ToTubeProtocol(interfaceRequest);
                }
            );
            InterfaceBrokerManager.Instance.RegisterSyncDelegate(
                InterfaceBrokerExt.ToTubeScheme(TAG.Substring(8), "AppUpdateStatus"),
                (interfaceRequest) =>
                {
                    var content = new Dictionary<string, object>
                    {
                        { InterfaceBrokerManager.KeyResult, AppUpdateStatus.ToLowerString() }
                    };
                    var result = SdkResult<Dictionary<string, object>>.MakeSuccessResult(content);
                    return result?.ToTubeProtocol(interfaceRequest);
                }
            );
            InterfaceBrokerManager.Instance.RegisterSyncDelegate(
                InterfaceBrokerExt.ToTubeScheme(TAG.Substring(8), "MarketUrl"),
                (interfaceRequest) =>
                {
                    var content = new Dictionary<string, object>
                    {
                        { InterfaceBrokerManager.KeyResult, MarketUrl }
                    };
                    var result = SdkResult<Dictionary<string, object>>.MakeSuccessResult(content);
                    return result?.ToTubeProtocol(interfaceRequest);
                }
            );
            // This handler answers synchronously from the Infodesk. The CustomOptionValue handler
            // below instead awaits an InfodeskManager call and reports that call's failure in
            // place of a value.
            InterfaceBrokerManager.Instance.RegisterSyncDelegate(
                InterfaceBrokerExt.ToTubeScheme(TAG.Substring(8), "OptionValue"),
                (interfaceRequest) =>
                {
                    var parameters = interfaceRequest.Parameters;
                    string key = parameters.GetValueOrDefault("key", string.Empty);
                    var content = new Dictionary<string, object>
                    {
                        { InterfaceBrokerManager.KeyResult, OptionValue(key) }
                    };
                    var result = SdkResult<Dictionary<string, object>>.MakeSuccessResult(content);
                    return result?.ToTubeProtocol(interfaceRequest);
                }
            );
            InterfaceBrokerManager.Instance.RegisterAsyncDelegate(
                InterfaceBrokerExt.ToTubeScheme(TAG.Substring(8), "CustomOptionValue"),
                async (interfaceRequest, callback) =>
                {
                    var parameters = interfaceRequest.Parameters;
                    string key = parameters.GetValueOrDefault("key", string.Empty);
                    var customOptionValueResult = await CustomOptionValue(key);

                    if (customOptionValueResult.IsSuccess)
                    {
                        var content = new Dictionary<string, object>
                        {
                            { InterfaceBrokerManager.KeyResult, customOptionValueResult.Content }
                        };
                        var result = SdkResult<Dictionary<string, object>>.MakeSuccessResult(content);
                        callback(result?.ToTubeProtocol(interfaceRequest));
                    }
                    else
                    {
                        var errorResult = customOptionValueResult.ConvertType<Dictionary<string, object>>();
                        callback(errorResult?.ToTubeProtocol(interfaceRequest));
                    }
                }
            );
        }

        /// <summary>
        /// Starts the InfodeskManager lookup through Task.Run, so it begins on a thread-pool
        /// thread, and returns its SdkResult unchanged.
        /// </summary>
        public static async Task<SdkResult<string>> CustomOptionValue(string key)
        {
            return await Task.Run(async () =>
            {
                return await LazySingleton<InfodeskManager>.Instance.GetCustomOptionValue(key);
            });
        }

        public static string OptionValue(string key)
        {
            return LazySingleton<SdkManager>.Instance.Infodesk.OptionValue(key);
        }

        /// <summary>
        /// Only hands the configuration to SdkManager.Initialize. StartAsync and AppGroupInfosAsync
        /// decide whether setup has happened by checking SdkManager.Configuration for null.
        /// </summary>
        public static void InitSDK(EditorConfiguration configuration)
        {
            LazySingleton<SdkManager>.Instance.Initialize(configuration);
        }

        /// <summary>
        /// Fails with NotInitialized before doing anything else when SdkManager has no
        /// configuration. A non-empty appId first becomes the selected app, and the updated
        /// configuration is pushed to ServerManager so the start below uses that app. A null or
        /// empty appId keeps the current selection.
        /// </summary>
        public static async Task<SdkResult<Nothing>> StartAsync(string appId = null)
        {
            if (LazySingleton<SdkManager>.Instance.Configuration == null)
            {
                GameLog.Error(TAG, "Start - Not initialized");
                return new SdkResult<Nothing>(ResultCode.NotInitialized, "", null);
            }

            if (!string.IsNullOrEmpty(appId))
            {
                LazySingleton<SdkManager>.Instance.Configuration.SelectedAppId = appId;
                LazySingleton<ServerManager>.Instance.UpdateConfiguration(LazySingleton<SdkManager>.Instance.Configuration);
            }

            // The start itself runs through Task.Run, and its result is returned as is.
            return await Task.Run(async () =>
            {
                return await LazySingleton<SdkManager>.Instance.StartAsync();
            });
        }

        /// <summary>
        /// Builds the list of apps in the configured group. With no configuration it returns
        /// ClientException with the message Not Initialized, and a failed load is passed on
        /// re-typed. Otherwise each loaded app becomes a TALVORIXAppInfo, in the same order.
        /// </summary>
        public static async Task<SdkResult<List<TALVORIXAppInfo>>> AppGroupInfosAsync()
        {
            var configuration = LazySingleton<SdkManager>.Instance.Configuration;
            if (configuration == null)
                return new SdkResult<List<TALVORIXAppInfo>>(ResultCode.ClientException, "Not Initialized", null);

            var loadAppInfoListResult = await LazySingleton<InfodeskManager>.Instance.LoadAppInfoListAsnyc();
            if (!loadAppInfoListResult.IsSuccess)
            {
                return loadAppInfoListResult.ConvertType<List<TALVORIXAppInfo>>();
            }

            var apps = loadAppInfoListResult.Content.Apps;
            var appInfoList = apps
                .Select(app => new TALVORIXAppInfo(app))
                .ToList()
                ;

			return SdkResult<List<TALVORIXAppInfo>>.MakeSuccessResult(appInfoList);
        }
        #endregion
    }
}
