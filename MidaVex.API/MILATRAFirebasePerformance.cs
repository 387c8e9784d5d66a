using System;
using System.Collections.Generic;
using MidaVex.Core;
using static MidaVex.Core.RawResult;
using MidaVex.Core.Unity.InterfaceBroker;

#pragma warning disable CS1591

namespace MidaVex.API
{
    public sealed class MILATRAFirebasePerformance
    {
        /**
         * Firebase의 Custom Trace 을 start 시킵니다.
         *
         * @param name trace의 이름.
         * @param attribute trace에 부여할 정보. stopTrace를 호출할 때 추가할 수도 있습니다.
         * @return traceId stopTrace 호출 시 이 값을 전달합니다.
         */
        public static int StartTrace(string name, Dictionary<string, string> attribute)
        {
            var result = BrokerManager.RequestSync(
                "Tube://FirebasePerformance.startTrace",
                () =>
                {
                    return new Dictionary<string, object>
                    {
                        {"name", name}, 
                        {"attribute", attribute},
                    };
                });

            var value = result.ResultValue;
            return Convert.ToInt32(value);
        }

        /**
         * Firebase의 Custom Trace를 Stop시킵니다.
         *
         * @param traceId startTrace로 얻은 traceId의 값.
         * @param attribute Trace에 부여할 정보. stopTrace를 호출할 때 추가한다.
         */
        public static void StopTrace(int traceId, Dictionary<string, string> attribute)
        {
            BrokerManager.RequestSync(
                "Tube://FirebasePerformance.stopTrace",
                () =>
                {
                    return new Dictionary<string, object>
                    {
                        {"traceId", traceId}, 
                        {"attribute", attribute},
                    };
                });
        }
    }
}
