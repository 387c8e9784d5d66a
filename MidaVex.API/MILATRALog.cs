using System.Collections.Generic;
using MidaVex.Core;
using static MidaVex.Core.RawResult;
using MidaVex.Core.Unity.InterfaceBroker;

#pragma warning disable CS1591

namespace MidaVex.API
{
    /**
     * 로그 관련 기능
     * @since 2014. 09. 15.
     */
    public sealed class MILATRALog
    {
        public static void Send(MILATRALogType type, Dictionary<string, object> body, MILATRAResultCallback callback)
        {
            BrokerManager.RequestAsync(
                "Tube://Log.send",
                () =>
                {
                    // The log type is sent as its lowercase name, and the caller's body dictionary
                    // is placed under "body".
                    return new Dictionary<string, object>
                    {
                        {"type", type.ToLowerString()}, 
                        {"body", body}
                    };
                },
                apiResult =>
                {
                    MILATRAResult result = new MILATRAResult(apiResult);
                    callback?.Invoke(result);
                });
        }
    }
}
