/*
 * Reads and writes agreement flags through synchronous broker requests, initializing the SDK game
 * object before each call. Reading turns every returned value into a bool. Any exception in either
 * direction is swallowed, so callers get an empty dictionary or nothing at all.
 */
using System;
using System.Collections.Generic;
using MidaVex.Core.Unity.InterfaceBroker;

namespace MidaVex.API
{
    public sealed class MILATRAAgreement
    {
        public static Dictionary<string, bool> GetAgreement()
        {
            try
            {
                Core.SdkGameObject.Initialize();
                var apiResult = BrokerManager.RequestSync("Tube://Agreement.getAgreement", () => new Dictionary<string, object>
                {
                });
                // The `as` cast yields null when the result is not a string-keyed dictionary; the
                // loop then throws, and the catch returns an empty dictionary.
                var dicts = apiResult.ResultValue as Dictionary<string, object>;
                var bools = new Dictionary<string, bool>();
                foreach (var kvp in dicts)
                {
                    string k = kvp.Key;
                    // Convert.ToBoolean accepts bools, the strings "true"/"false" in any case, and
                    // numbers, where any non-zero value is true.
                    bool v = Convert.ToBoolean(kvp.Value);
                    bools[k] = v;
                }
                return bools;
            }
            catch (Exception)
            {
                return new Dictionary<string, bool>();
            }
        }

        public static void SetAgreement(Dictionary<string, bool> agreementDic)
        {
            try
            {
                Core.SdkGameObject.Initialize();
                var apiResult = BrokerManager.RequestSync("Tube://Agreement.setAgreement", () => new Dictionary<string, object>
                {
                    { "agreementDic", agreementDic }
                });
            }
            catch (Exception)
            {
                // Suppressing exception
            }
        }
    }
}
