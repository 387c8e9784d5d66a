/*
 * Static entry points into SDK internals: pushing configuration overrides, reading the current
 * infodesk and the access token's expiry, and clearing the stored promotion-shown history.
 */
using System.Collections.Generic;
using Midavex.Base;
using Midavex.Impl.Common;
using Midavex.Impl.Internal;

namespace Midavex.Impl
{
    public class KGInternal
    {
        public static void SetConfiguration(Dictionary<string, object> configuration)
        {
            KGDebug.Verbose("SetConfiguration");
            KGDebug.Verbose(KGJson.ObjectToJson(configuration));

            // Override also recomputes the three service addresses from the resulting serverType.
            NZCore.instance.configuration.Override(configuration);
        }

        public static NZInfodesk currentInfodesk
        {
            get { return NZInfodesk.currentInfodesk; }
        }


        public static long accessTokenExpiryTime
        {
            get
            {
                // Reads 0 while no auth data is held.
                long expiryTime = 0;
                if (NZCore.instance.authData != null) expiryTime = NZCore.instance.authData.expiryTime;
                return expiryTime;
            }
        }
        
        private static readonly string keyPromotionShown = "promotionShownHistory";
        
        public static void DeletePromotionSkipData()
        {
            PlayerPrefs.RemoveKey(keyPromotionShown);
        }
    }
}
