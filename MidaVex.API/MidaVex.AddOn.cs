/*
 * Exposes three static add-on operations that each send one named request through
 * BrokerManager.RequestAsync and pass a MILATRAResult to the caller's callback. Each request
 * builds its parameters in a lambda. Its response handler wraps the ResponseBody in a result and
 * fills Content with MILATRAService objects only when the result reports success. StartService and
 * LoadIncompleteServices return service records whose KeyId and Code properties use the same field
 * names that FinishService sends.
 */
using System.Collections.Generic;
using MidaVex.Core;
using static MidaVex.Core.RawResult;
using MidaVex.Core.Unity;
using MidaVex.Core.Unity.InterfaceBroker;

namespace MidaVex.API
{
    public sealed class MILATRAAddOn
    {
        public static void StartService(string subId,
            Dictionary<string, object> dp,
            MILATRAResultCallback<MILATRAService> callback)
        {
            // Outside a Windows environment, judged with the editor's useWindowsSdk setting, no
            // request is sent and the callback gets a not-supported result at once.
            if (!SdkRuntimePlatform.IsWindowsEnviroment(SdkGameObject.Config.editor.useWindowsSdk))
            {
                callback?.Invoke(MILATRAResult<MILATRAService>.CreateNotSupportedResult());
                return;
            }

            BrokerManager.RequestAsync(
                "Tube://AddOn.startService",
                () => new Dictionary<string, object>
                {
                    { "subId", subId },
                    { "dp", dp },
                },
                (ResponseBody apiResult) =>
                {
                    MILATRAResult<MILATRAService> result = new MILATRAResult<MILATRAService>(apiResult);
                    if (result.IsSuccess)
                    {
                        // ResultValue is cast to a dictionary, so a successful response must carry
                        // an object of that shape.
                        result.Content = new MILATRAService((Dictionary<string, object>) apiResult.ResultValue);
                    }
                    callback?.Invoke(result);
                });
        }

        public static void LoadIncompleteServices(MILATRAResultCallback<List<MILATRAService>> callback)
        {
            BrokerManager.RequestAsync(
                "Tube://AddOn.loadIncompleteServices",
                () => new Dictionary<string, object>
                {
                },
                (ResponseBody apiResult) =>
                {
                    MILATRAResult<List<MILATRAService>> result = new MILATRAResult<List<MILATRAService>>(apiResult);
                    if (result.IsSuccess)
                    {
                        List<MILATRAService> array = new List<MILATRAService>();
                        List<object> dicts = (List<object>) apiResult.ResultValue;
                        // A null result list still yields an empty, non-null Content list on
                        // success.
                        if (dicts != null)
                        {
                            // The foreach casts every element to a dictionary, and each one
                            // becomes one MILATRAService.
                            foreach (Dictionary<string, object> dict in dicts)
                            {
                                array.Add(new MILATRAService(dict));
                            }
                        }
                        result.Content = array;
                    }
                    callback?.Invoke(result);
                });
        }

        public static void FinishService(string keyId, string code, MILATRAResultCallback callback)
        {
            BrokerManager.RequestAsync(
                "Tube://AddOn.finishService",
                () => new Dictionary<string, object>
                {
                    { "keyId", keyId },
                    { "code", code },
                },
                (ResponseBody apiResult) =>
                {
                    // Only the status is passed on, and this result carries no Content.
                    MILATRAResult result = new MILATRAResult(apiResult);
                    callback?.Invoke(result);
                });
        }
    }
}
