using System.Collections.Generic;

using Midavex.SDK.Internal;

namespace Midavex.Internal
{
    public class KGInterfaceBroker
    {
        /// <summary>
        /// Type.Name gives the simple class name of the active bridge, without its namespace.
        /// </summary>
        public static string currentImplementation
        {
            get
            {
                return InterfaceBroker.impl.GetType().Name;
            }
        }
        
        /// <summary>
        /// Passes straight through to the active bridge implementation.
        /// </summary>
        public static bool isAsyncSupported
        {
            get
            {
                return InterfaceBroker.impl.isAsyncSupported;
            }
        }

        public static string protocolVersion
        {
            get
            {
                return InterfaceBroker.impl.protocolVersion;
            }
        }
    }
}
namespace Midavex.Internal
{
    using UnityEngine;

    using System;
    using Midavex.SDK;
    using Midavex.Base;
    using Midavex.Impl;
    using Midavex.SDK.Internal;

    public class KGInternalApplication
    {
        public static void Initialize()
        {
            KGApplication.CreateSdkObject();
        }

        public static void SetConfiguration (NZInternalConfiguration internalConfig)
        {
            KGApplication.CreateSdkObject();
            
            // Any platform other than Android or iOS, such as the editor, skips the native request
            // and applies the configuration directly.
            if(Application.platform != RuntimePlatform.Android && Application.platform != RuntimePlatform.IPhonePlayer)
            {
                KGDebug.Verbose("Call SetConfigiration!");
                KGInternal.SetConfiguration (internalConfig.AsDictionary());
            }
            else
            {
                // The whole configuration dictionary is nested under the single key
                // "configuration".
                InterfaceBroker.Request("Zinny://Internal.setConfiguration", () => {
                    // The dictionary is built inside a delegate, so the work happens only when
                    // Request invokes it.
                    Dictionary<string, object> param = new Dictionary<string, object>();
                    param.Add("configuration", internalConfig.AsDictionary ());
                    return param;
                });
            }
        }

        public static void ChangeAppId (string appSecret)
        {
            KGApplication.CreateSdkObject();

            InterfaceBroker.Request("Zinny://Internal.changeAppId", () => {
                Dictionary<string, object> param = new Dictionary<string, object>();
                param.Add("appSecret", appSecret);
                return param;
            });
        }

        public static void ChangeServerType (string serverType)
        {
            KGApplication.CreateSdkObject();

            InterfaceBroker.Request("Zinny://Internal.changeServerType", () => {
                Dictionary<string, object> param = new Dictionary<string, object>();
                param.Add("serverType", serverType);
                return param;
            });
        }

        public static string pluginVersion
        {
            get
            {
                // Every read logs this warning and returns the fixed string "1.0.0".
                KGDebug.Warning("PluginVersion Not Overrided");
                return "1.0.0";
            }
        }
    }

    /// <summary>
    /// Each property is write-only and stores its value under a key spelled like the property name,
    /// so values are read back only through the indexer or AsDictionary.
    /// </summary>
    public class NZInternalConfiguration : KGObject<string, object>
    {
        public string useGameFramework { set { this [ "useGameFramework" ] = value; } }
        public string appId { set { this [ "appId" ] = value; } }
        public string appVersion { set { this [ "appVersion" ] = value; } }
        public string appSecret { set { this [ "appSecret" ] = value; } }
        public string serverType { set { this [ "serverType" ] = value; } }
        public string market { set { this [ "market" ] = value; } }
        public string debugLevel { set { this [ "debugLevel" ] = value; } }
        public Dictionary<string, object> serverInfo { set { this [ "serverInfo" ] = value; } }
        public string ageAuthFailProcessKill { set { this [ "ageAuthFailProcessKill" ] = value; } }
        public string ageAuthOnLogin { set { this [ "ageAuthOnLogin" ] = value; } }
    }
}
namespace Midavex.Internal
{
    using Midavex.Base;

    public class KGJson
    {
        public static string ObjectToJson(System.Object obj)
        {
            // The full qualification is needed because this class is also named KGJson, so an
            // unqualified call would resolve to itself and recurse.
            return Midavex.Base.KGJson.ObjectToJson(obj);
        }
    }
}
