/*
 * Exposes device and locale values read from LocaleManager, both as static properties and as
 * synchronous interface-broker handlers. Initialize registers one handler per value; each handler
 * wraps the current property value under InterfaceBroker's result key in a success SdkResult and
 * converts it to the tube protocol for the incoming request. Because the handlers call the
 * properties when a request arrives, every reply carries the LocaleManager value at that moment,
 * not a value captured at registration.
 */
using System.Collections.Generic;
using MidaVex.Editor.Core;
using MidaVex.Editor.Core.Unity.InterfaceBroker;
using MidaVex.Editor.Core.Util;

namespace MidaVex.Editor.SDK.API
{
    internal static class TALVORIXSystem
    {
        /// <summary>
        /// Type name used both as the log tag and as the source of the scheme prefix in Initialize.
        /// </summary>
        public static readonly string TAG = typeof(TALVORIXSystem).Name;

        //-------------------------------------------------------------------------------------------------------------
        static void Initialize()
        {
            // TAG is "TALVORIXSystem", so Substring(8) drops the first eight characters and leaves
            // "System", which ToTubeScheme combines with the value name to form the key this
            // handler is registered under.
            InterfaceBrokerManager.Instance.RegisterSyncDelegate(TAG.Substring(8).ToTubeScheme("DeviceId"), (interfaceRequest) =>
            {
                // The dictionary holds a single entry under the broker's result key, and the same
                // shape is used by every handler below.
                var resultDict = new Dictionary<string, object> {
                    { InterfaceBrokerManager.KeyResult, DeviceId }
                };
                var result = SdkResult<Dictionary<string, object>>.MakeSuccessResult(resultDict);
                return result?.ToTubeProtocol(interfaceRequest);
            });

            InterfaceBrokerManager.Instance.RegisterSyncDelegate(TAG.Substring(8).ToTubeScheme("NetworkType"), (interfaceRequest) =>
            {
                var resultDict = new Dictionary<string, object> {
                    { InterfaceBrokerManager.KeyResult, NetworkType }
                };
                var result = SdkResult<Dictionary<string, object>>.MakeSuccessResult(resultDict);
                return result?.ToTubeProtocol(interfaceRequest);
            });

            // IsNetworkConnected is a bool, so unlike the other handlers this one boxes a bool
            // into the result dictionary rather than a string.
            InterfaceBrokerManager.Instance.RegisterSyncDelegate(TAG.Substring(8).ToTubeScheme("IsNetworkConnected"), (interfaceRequest) =>
            {
                var resultDict = new Dictionary<string, object> {
                    { InterfaceBrokerManager.KeyResult, IsNetworkConnected }
                };
                var result = SdkResult<Dictionary<string, object>>.MakeSuccessResult(resultDict);
                return result?.ToTubeProtocol(interfaceRequest);
            });

            InterfaceBrokerManager.Instance.RegisterSyncDelegate(TAG.Substring(8).ToTubeScheme("CountryCode"), (interfaceRequest) =>
            {
                var resultDict = new Dictionary<string, object> {
                    { InterfaceBrokerManager.KeyResult, CountryCode }
                };
                var result = SdkResult<Dictionary<string, object>>.MakeSuccessResult(resultDict);
                return result?.ToTubeProtocol(interfaceRequest);
            });

            InterfaceBrokerManager.Instance.RegisterSyncDelegate(TAG.Substring(8).ToTubeScheme("LanguageCode"), (interfaceRequest) =>
            {
                var resultDict = new Dictionary<string, object> {
                    { InterfaceBrokerManager.KeyResult, LanguageCode }
                };
                var result = SdkResult<Dictionary<string, object>>.MakeSuccessResult(resultDict);
                return result?.ToTubeProtocol(interfaceRequest);
            });

            InterfaceBrokerManager.Instance.RegisterSyncDelegate(TAG.Substring(8).ToTubeScheme("DeviceModel"), (interfaceRequest) =>
            {
                var resultDict = new Dictionary<string, object> {
                    { InterfaceBrokerManager.KeyResult, DeviceModel }
                };
                var result = SdkResult<Dictionary<string, object>>.MakeSuccessResult(resultDict);
                return result?.ToTubeProtocol(interfaceRequest);
            });

            InterfaceBrokerManager.Instance.RegisterSyncDelegate(TAG.Substring(8).ToTubeScheme("OsName"), (interfaceRequest) =>
            {
                var resultDict = new Dictionary<string, object> {
                    { InterfaceBrokerManager.KeyResult, OsName }
                };
                var result = SdkResult<Dictionary<string, object>>.MakeSuccessResult(resultDict);
                return result?.ToTubeProtocol(interfaceRequest);
            });

            InterfaceBrokerManager.Instance.RegisterSyncDelegate(TAG.Substring(8).ToTubeScheme("GeoCountryCode"), (interfaceRequest) =>
            {
                var resultDict = new Dictionary<string, object> {
                    { InterfaceBrokerManager.KeyResult, GeoCountryCode }
                };
                var result = SdkResult<Dictionary<string, object>>.MakeSuccessResult(resultDict);
                return result?.ToTubeProtocol(interfaceRequest);
            });
        }

        /// <summary>
        /// Each property forwards to the LocaleManager singleton on every access; nothing is cached
        /// in this class, so changes such as UpdateCountryCode show up on the next read.
        /// </summary>
        public static string DeviceId => LazySingleton<LocaleManager>.Instance.DeviceId;
        public static string NetworkType => LazySingleton<LocaleManager>.Instance.NetworkType;
        public static bool IsNetworkConnected => LazySingleton<LocaleManager>.Instance.IsNetworkConnected;
        public static string CountryCode => LazySingleton<LocaleManager>.Instance.CountryCode;
        public static string LanguageCode => LazySingleton<LocaleManager>.Instance.LanguageCode;
        public static string DeviceModel => LazySingleton<LocaleManager>.Instance.DeviceModel;
        /// <summary>
        /// OsName is the one property whose name differs from the LocaleManager member it reads,
        /// which is Os.
        /// </summary>
        public static string OsName => LazySingleton<LocaleManager>.Instance.Os;
        public static string GeoCountryCode => LazySingleton<LocaleManager>.Instance.GeoCountryCode;
    }
}
