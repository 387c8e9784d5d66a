/*
 * Keeps push-notification on/off flags per option in a static in-memory dictionary and answers
 * queries from it, calling callbacks synchronously with status 200.
 */
using System;
using System.Collections.Generic;
using Midavex.Base;
using Midavex.Impl.Common;
using Midavex.Impl.Obnenix;
using Midavex.Impl.Internal;

namespace Midavex.Impl
{
    public class KGPush
    {
        [ResponseId("enable")]
        public static void IsEnablePush(KGPushOption pushOption, Action<NZResult, bool> callback)
        {
            // Options that were never set read as false, both here and in the bool overload.
            if(false == states.ContainsKey(pushOption))
            {
                callback(new NZResult(200), false);
                return;
            }

            callback(new NZResult(200), states[pushOption]);
        }

        public static bool IsEnablePush(KGPushOption pushOption)
        {
            if(false == states.ContainsKey(pushOption))
            {
                return false;
            }

            return states[pushOption];
        }

        public static void EnablePush(KGPushOption pushOption, bool enable, Action<NZResult> callback)
        {
            // Overwrites any earlier value; the callback is optional and may be null.
            states[pushOption] = enable;
            
            if(null != callback)
                callback(new NZResult(200));
        }

        /// <summary>
        /// Shared by all callers for the life of the process.
        /// </summary>
        static Dictionary<KGPushOption, bool> states = new Dictionary<KGPushOption, bool>();
    }
}
