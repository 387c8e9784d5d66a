using System;
using System.Collections.Generic;
using MidaVex.Core.Unity.InterfaceBroker;

namespace MidaVex.API
{
    internal sealed class MILATRAInternal
    {
        public static bool IsGPGPayment
        {
            get
            {
                return BrokerManager.RequestSyncAndGetResult<bool> ("Tube://Internal.isGPGPayment");
            }
        }

        /// <summary>
        /// The dictionary is returned straight from the broker with no checks here, so callers must
        /// handle its keys and a possible null themselves.
        /// </summary>
        public static Dictionary<string, System.Object> WaitPaymentForEngineUI()
        {
            return BrokerManager.RequestSyncAndGetResult<Dictionary<string, System.Object>> ("Tube://Internal.waitPaymentForEngineUI");
        }

        public static void EndPaymentProcess()
        {
            BrokerManager.RequestSync ("Tube://Internal.endPaymentProcess");
        }

        public static string Theme
        {
            get
            {
                return BrokerManager.RequestSyncAndGetResult<string> ("Tube://Internal.getTheme");
            }
        }
    }
}
