/*
 * Wraps a dictionary of app status and settings fetched through InterfaceBroker and exposes typed
 * read-only views over its keys. The static currentInfodesk getter requests the dictionary and
 * builds an instance, and the constructor then wraps the nested option map as appOption. The
 * status getters turn raw values into the nested enums, each with a fixed fallback. Whitelist
 * registration is a separate static request, offered as a blocking call or with a callback.
 */
using Midavex.Base;
using Midavex.Base.Unity;
using Midavex.Impl;
using Midavex.Internal;
using Midavex.SDK.Internal;
using System;
using System.Collections.Generic;
using UnityEngine;

using Logger = Midavex.Internal.Logger;
using NZException = Midavex.Impl.NZException;
using NZResult = Midavex.Impl.NZResult;

namespace Midavex.SDK
{
    [Serializable]
    internal sealed class KGInfodesk : KGObject<string, object>
    {

        private static readonly string keyAppUpdateStatus  = "appVerStatus";
        private static readonly string keyAppLatestVersion = "verRecent";
        private static readonly string keyAppServiceStatus = "svcStatus";
        private static readonly string keyMarketUrl        = "marketUrl";
        private static readonly string keyNotices          = "notices";
        private static readonly string keyAppOption        = "appOption";

        public enum KGInfodeskAppServiceStatus : int
        {
            None  = 0,
            Ready = 1,
            Open  = 2,
            Close = 3
        }

        public enum KGInfodeskAppUpdateStatus : int
        {
            None              = 0,
            Latest            = 1,
            UpdateRecommended = 2,
            UpdateRequired    = 3
        }

        public static KGInfodesk currentInfodesk
        {
            get
            {
                // Each read sends a new request and builds a new instance; a null reply yields
                // null rather than an empty object.
                Dictionary<string, object> dict = InterfaceBroker.RequestGet<Dictionary<string, object>>("Zinny://Internal.getCurrentInfodesk");
                if (dict == null)
                    return null;
                return new KGInfodesk(dict);
            }
        }

        public KGInfodeskAppUpdateStatus appUpdateStatus
        {
            get
            {
                string status = this.GetValueOrDefault(keyAppUpdateStatus, string.Empty);
                switch (status)
                {
                    case "noNeedToUpdate":
                        return KGInfodeskAppUpdateStatus.Latest;
                    case "updateRecommended":
                        return KGInfodeskAppUpdateStatus.UpdateRecommended;
                    case "updateRequired":
                        return KGInfodeskAppUpdateStatus.UpdateRequired;
                    // Unrecognised or missing values map to Latest, so this getter never returns
                    // None; for example "" or "unknown" both give Latest, while "updateRequired"
                    // gives UpdateRequired.
                    default:
                        return KGInfodeskAppUpdateStatus.Latest;
                }
            }
        }

        public KGInfodeskAppServiceStatus appServiceStatus
        {
            get
            {
                // Open is passed as the default, so a missing entry reports the service as open.
                return this.GetValueOrDefault(keyAppServiceStatus, KGInfodeskAppServiceStatus.Open);
            }
        }

        public string appLatestVersion
        {
            get
            {
                // "0.0.0" is passed as the default version string.
                return this.GetValueOrDefault(keyAppLatestVersion, "0.0.0");
            }
        }

        public string marketUrl
        {
            get
            {
                return this.GetValueOrDefault(keyMarketUrl, (string)null);
            }
        }

        public KGObject<string, object> appOption { get; internal set; }

        /// <summary>
        /// Does not call BuildSubitems, so appOption stays null until it is assigned.
        /// </summary>
        internal KGInfodesk()
        {

        }

        internal KGInfodesk(Dictionary<string, object> dic) : base(dic)
        {
            // Runs after the base constructor has taken dic, since BuildSubitems reads from it.
            BuildSubitems();
        }

        private void BuildSubitems()
        {
            // An empty dictionary is passed as the default, which gives appOption an object even
            // when the key is absent.
            this.appOption = new KGObject<string, object>(this.GetValueOrDefault(keyAppOption, new Dictionary<string, object>()));
        }

        public static KGResult RegisterWhitelist(string deviceNickname)
        {
            using(new Logger())
            {
                // The lambda builds a single-entry parameter map, and Acquire yields the KGResult
                // returned here, inside the Logger scope.
                return InterfaceBroker.Request("Zinny://Infodesk.registerWhitelist", () => {
                    Dictionary<string, object> dic = new Dictionary<string, object>();
                    dic.Add("deviceNickname", deviceNickname);
                    return dic;
                }, null).Acquire();
            }
        }

        public static void RegisterWhitelist(string deviceNickname, Action<KGResult> callback)
        {
            // Runs the blocking overload through Async.RunAsync and passes its KGResult to
            // callback.
            Async.RunAsync(() => {
                return RegisterWhitelist(deviceNickname);
            }, callback);
        }

    }
}
