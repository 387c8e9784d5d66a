/*
 * Reads app-level settings from the current infodesk snapshot: review status, game server and CDN
 * addresses, and arbitrary keyed values. Each member looks up NZInfodesk.currentInfodesk at call
 * time, so its values follow whichever infodesk is current.
 */
using Midavex.Impl.Internal;

namespace Midavex.Impl
{
    public sealed class KGAppOption
    {
        public static bool isInReview
        {
            get
            {
                var configuration = NZCore.instance.configuration;
                var infodesk = NZInfodesk.currentInfodesk;
                var appVerSvcStatus = infodesk.appVerSvcStatus;
                // The comparison ignores case, so "Review" or "REVIEW" also count; a null status
                // yields false instead of throwing.
                return (appVerSvcStatus != null && string.Compare(appVerSvcStatus, "review", true) == 0);
            }
        }

        public static string gameServerAddress
        {
            get
            {
                var configuration = NZCore.instance.configuration;
                var infodesk = NZInfodesk.currentInfodesk;
                var str = infodesk.gameServerAddr;
                return str;
            }
        }


        public static string cdnAddress
        {
            get
            {
                var configuration = NZCore.instance.configuration;
                var infodesk = NZInfodesk.currentInfodesk;
                var str = infodesk.cdnAddr;
                return str;
            }
        }

        public static string GetValue(string key)
        {
            var configuration = NZCore.instance.configuration;
            var infodesk = NZInfodesk.currentInfodesk;
            var value = infodesk.GetValueOrDefault(key, (string)null);
            // An empty string is folded into null, so callers test one value for "not set".
            if (string.IsNullOrEmpty(value))
                return null;

            return value;
        }
    }
}
