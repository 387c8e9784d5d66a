// Stand-in for the native Windows SDK: the library MidaVexWin/MidaVex.dll and its managed wrapper
// MidaVex.Windows.WindowsBrokerExt, which WindowsBroker (MidaVex.Core.Unity.InterfaceBroker) calls by reflection. It answers in the Tube reply format
// [uri, {txNo}, {code, message, content: {result}}] only what the project's own screens need: the theme, option values,
// Protection.* and the engine-UI protocol of MidaVex.Security (SecurityService), and the GPG payment path of MidaVex.Payment and Payment.*.
// Billing can't be had, so payments always end unpaid. Everything else answers NotSupported (5001).
// Asynchronous answers go to the GameObject "SdkGameObject" through SendMessage("OnResponse", json), as the native side
// does with UnitySendMessage.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace MidaVex.Windows
{
    public static class WindowsBrokerExt
    {
        const string TAG = "[MidaVex.Windows]";
        const int Success = 200, NotSupported = 5001, MarketDisconnected = 6201, UserCanceled = 9001;
        static readonly object gate = new object();
        static readonly SecurityService security = new SecurityService();
        // Payments waiting for the Google Play Games payment window; they end when the game ends the payment process.
        static readonly List<(string uri, JToken txNo)> waitingPayments = new List<(string, JToken)>();
        static string libraryPath;
        static string theme = "light";
        static string market = "";

        public static void Initialize() => Debug.Log($"{TAG} Initialize");

        // The stand-in has no game window of its own.
        public static IntPtr GetActiveWindow() => IntPtr.Zero;

        public static bool LoadDLL(string path)
        {
            if (!File.Exists(path)) return false;
            libraryPath = path;
            return true;
        }

        public static bool UnloadDLL()
        {
            var wasLoaded = libraryPath != null;
            libraryPath = null;
            return wasLoaded;
        }

        public static string RequestSync(string json)
        {
            var (uri, txNo, body) = Parse(json);
            lock (gate)
            {
                var answer = Handle(uri, txNo, body) ?? (NotSupported, $"Not supported: {uri}", null);
                return Reply(uri, txNo, answer.code, answer.message, answer.result);
            }
        }

        public static void RequestAsync(string json)
        {
            var (uri, txNo, body) = Parse(json);
            (int code, string message, object result)? answer;
            lock (gate) answer = Handle(uri, txNo, body);
            if (answer is { } a) Send(Reply(uri, txNo, a.code, a.message, a.result));
        }

        static (string, JToken, JObject) Parse(string json)
        {
            if (libraryPath == null) throw new DllNotFoundException("MidaVex.dll is not loaded");
            var request = JArray.Parse(json);
            return ((string)request[0], request[1]["txNo"], request[2] as JObject ?? new JObject());
        }

        // The answer (code, message, content.result), or null while the answer waits.
        static (int code, string message, object result)? Handle(string uri, JToken txNo, JObject body)
        {
            switch (uri.Replace("Tube://", ""))
            {
                case "Application.initSDK":
                    theme = (string)body["config"]?["theme"] ?? theme;
                    market = (string)body["config"]?["market"] ?? market;
                    return (Success, "", null);
                case "Application.optionValue": return (Success, "", ""); // no option is set for the app
                case "Internal.getTheme": return (Success, "", theme);
                case "Protection.isEnableDeviceSecurity":
                case "Protection.isEnable2ndPassword": return (Success, "", true);
                case "Protection.isRegisteredDeviceSecurity": return (Success, "", security.DeviceRegistered);
                case "Protection.isCertificatedDevice": return (Success, "", security.Certificated);
                case "Protection.isRegistered2ndPassword": return (Success, "", security.HasPassword);
                case "Protection.showDeviceRegistrationView": return security.RegisterDevice();
                case "Internal.register2ndPasswordOnEngine": return security.Start(false);
                case "Internal.isAllowedAccessOnEngine": return security.Start(true);
                case "Internal.actionForEngineUI": return security.Act((string)body["action"], (string)body["content"]);
                case "Internal.isGPGPayment": return (Success, "", IsGPGPayment);
                case "Internal.waitPaymentForEngineUI":
                    return (Success, "", new Dictionary<string, object>
                    {
                        ["title"] = "Payment in progress",
                        ["content"] = "Finish the payment in the Google Play Games window.",
                        ["button"] = "End payment",
                    });
                case "Internal.endPaymentProcess":
                    foreach (var (waitingUri, waitingTxNo) in waitingPayments)
                        Send(Reply(waitingUri, waitingTxNo, UserCanceled, "The payment was not completed.", null));
                    waitingPayments.Clear();
                    return (Success, "", null);
                case "Payment.startPayment":
                case "Payment.startProductPayment":
                case "Payment.showRefundProducts":
                    if (!IsGPGPayment) return (MarketDisconnected, "Billing is not available.", null);
                    Debug.Log($"{TAG} {uri} waits for the Google Play Games payment window, which the stand-in doesn't have");
                    waitingPayments.Add((uri, txNo));
                    return null;
            }
            if (uri.StartsWith("Tube://Payment.")) return (MarketDisconnected, "Billing is not available.", null);
            return (NotSupported, $"Not supported: {uri}", null);
        }

        static bool IsGPGPayment => market.StartsWith("google", StringComparison.OrdinalIgnoreCase);

        static string Reply(string uri, JToken txNo, int code, string message, object result)
        {
            var content = new JObject();
            if (result != null) content["result"] = JToken.FromObject(result);
            return new JArray(uri, new JObject { ["txNo"] = txNo },
                new JObject { ["code"] = code, ["message"] = message, ["content"] = content }).ToString(Formatting.None);
        }

        static void Send(string json)
        {
            var sdk = GameObject.Find("SdkGameObject");
            if (sdk == null)
                Debug.LogWarning($"{TAG} SdkGameObject not found, answer dropped: {json}");
            else
                sdk.SendMessage("OnResponse", json);
        }
    }
}
