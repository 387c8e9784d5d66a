/*
 * Holds the SDK's app settings as a string-keyed dictionary and derives the infodesk, session and
 * open API addresses from the chosen server environment (or takes them from its "serverInfo" entry, when that
 * names them). Values are kept as strings and read back
 * through typed properties that parse them; unrecognized environments fall back to Real and
 * unrecognized debug levels to None. It can be built from explicit arguments, from the platform's
 * shared JSON data or from an existing dictionary, and can later be overridden key by key. Every
 * path except the dictionary constructor rewrites the three address entries so they match
 * serverType, and building from arguments or shared data also sets KGDebug's global log level.
 */
using System.Collections.Generic;
using Midavex.Base;
using Midavex.Impl.Common;
using Midavex.Impl.Internal;

namespace Midavex.Impl
{
    [System.Serializable]
    public sealed class KGConfiguration : NZObject<string, object>
    {
        /// <summary>
        /// These are the dictionary keys; the shared JSON configuration and any override dictionary
        /// must use the same names to be picked up.
        /// </summary>
        private static readonly string keyAppId = "appId";
        private static readonly string keyAppSecret = "appSecret";
        private static readonly string keyAppVersion = "appVersion";
        private static readonly string keyMarket = "market";
        private static readonly string keyDebugLevel = "debugLevel";
        private static readonly string keyServerType = "serverType";

        private static readonly string keyInfodeskUrl = "infodeskUrl";
        private static readonly string keySessionUrl = "sessionUrl";
        private static readonly string keyOpenApiUrl = "openApiUrl";
        private static readonly string keyServerInfo = "serverInfo";

        public string appId
        {
            get { return this.GetValueOrDefault<string, string>(keyAppId, null); }
        }

        public string appSecret
        {
            get { return this.GetValueOrDefault<string, string>(keyAppSecret, null); }
        }

        public string appVersion
        {
            get { return this.GetValueOrDefault<string, string>(keyAppVersion, null); }
        }

        public string market
        {
            get
            {
                // An absent or empty market reads as googlePlay, and the first letter is always
                // lowercased, so a stored "GooglePlay" reads as "googlePlay".
                var market = this.GetValueOrDefault<string, string>(keyMarket, null);
                if (string.IsNullOrEmpty(market)) market = "googlePlay";
                return market.Substring(0, 1).ToLower() + market.Substring(1);
            }
        }

        /// <summary>
        /// Each server environment selects one set of three service addresses below.
        /// </summary>
        public enum KGServerType
        {
            Alpha,
            Sandbox,
            QA,
            Real
        }

        private static readonly string infodeskUrlAlpha = "https://alpha-infodesk.gameplatform.example/v2/app";
        private static readonly string sessionUrlAlpha = "wss://alpha-session.gameplatform.example/session";
        private static readonly string openApiUrlAlpha = "https://alpha-openapi.gameplatform.example";

        private static readonly string infodeskUrlSandbox = "https://sb-infodesk.gameplatform.example/v2/app";
        private static readonly string sessionUrlSandbox = "wss://sb-session.gameplatform.example/session";
        private static readonly string openApiUrlSandbox = "https://sb-openapi.gameplatform.example";

        private static readonly string infodeskUrlQA = "https://qa-infodesk.gameplatform.example/v2/app";
        private static readonly string sessionUrlQA = "wss://qa-session.gameplatform.example/session";
        private static readonly string openApiUrlQA = "https://qa-openapi.gameplatform.example";

        private static readonly string infodeskUrlReal = "https://infodesk.gameplatform.example/v2/app";
        private static readonly string sessionUrlReal = "wss://session.gameplatform.example/session";
        private static readonly string openApiUrlReal = "https://openapi.gameplatform.example";

        /// <summary>
        /// An address the "serverInfo" entry (a dictionary of infodeskUrl, sessionUrl and openApiUrl) names stands
        /// before the server type's own, so a game's settings can point the SDK at another server, such as one on this
        /// machine.
        /// </summary>
        string ServerInfoUrl(string key)
        {
            var serverInfo = this.GetValueOrDefault<string, Dictionary<string, object>>(keyServerInfo, null);
            return serverInfo != null && serverInfo.ContainsKey(key) ? serverInfo[key] as string : null;
        }

        /// <summary>
        /// The address of an outside service (a sign-in service's host): the "serverInfo" entry of that key, when the
        /// game's settings name one, or the service's own.
        /// </summary>
        internal string ServiceUrl(string key, string fixedUrl)
        {
            return ServerInfoUrl(key) ?? fixedUrl;
        }

        /// <summary>
        /// The trailing Real return covers values outside the four members, such as an out-of-range
        /// cast integer; SessionUrl and OpenApiUrl fall back the same way.
        /// </summary>
        string InfodeskUrl(KGServerType serverType)
        {
            if (ServerInfoUrl(keyInfodeskUrl) != null) return ServerInfoUrl(keyInfodeskUrl);
            if (serverType == KGServerType.Real) return infodeskUrlReal;
            if (serverType == KGServerType.QA) return infodeskUrlQA;
            if (serverType == KGServerType.Sandbox) return infodeskUrlSandbox;
            if (serverType == KGServerType.Alpha) return infodeskUrlAlpha;

            return infodeskUrlReal;
        }

        string SessionUrl(KGServerType serverType)
        {
            if (ServerInfoUrl(keySessionUrl) != null) return ServerInfoUrl(keySessionUrl);
            if (serverType == KGServerType.Real) return sessionUrlReal;
            if (serverType == KGServerType.QA) return sessionUrlQA;
            if (serverType == KGServerType.Sandbox) return sessionUrlSandbox;
            if (serverType == KGServerType.Alpha) return sessionUrlAlpha;

            return sessionUrlReal;
        }

        string OpenApiUrl(KGServerType serverType)
        {
            if (ServerInfoUrl(keyOpenApiUrl) != null) return ServerInfoUrl(keyOpenApiUrl);
            if (serverType == KGServerType.Real) return openApiUrlReal;
            if (serverType == KGServerType.QA) return openApiUrlQA;
            if (serverType == KGServerType.Sandbox) return openApiUrlSandbox;
            if (serverType == KGServerType.Alpha) return openApiUrlAlpha;

            return openApiUrlReal;
        }

        /// <summary>
        /// Parsed from the stored string on every read, so an override of the serverType key takes
        /// effect at once. The stored value must be non-null, because parsing calls Equals on it.
        /// </summary>
        public KGServerType serverType
        {
            get
            {
                var serverTypeStr = this.GetValueOrDefault<string, string>(keyServerType, null);
                return GetServerTypeFromString(serverTypeStr);
            }
        }

        public enum KGDebugLevel
        {
            Verbose,
            Debug,
            Error,
            None
        }

        /// <summary>
        /// Parsed on every read like serverType. Changing the stored value does not by itself
        /// change KGDebug.logLevel, which only the constructors set.
        /// </summary>
        public KGDebugLevel debugLevel
        {
            get
            {
                var debugLevelStr = this.GetValueOrDefault<string, string>(keyDebugLevel, null);
                return GetDebugLevelFromString(debugLevelStr);
            }
        }

        /// <summary>
        /// These are held outside the dictionary, so Override and dictionary reads never see or
        /// replace them; only the parameterless constructor fills them from shared data.
        /// </summary>
        private bool _useObnenixEditorLogin;
        private string _javascriptKey;

        public bool useObnenixEditorLogin
        {
            get { return _useObnenixEditorLogin; }
            private set { _useObnenixEditorLogin = value; }
        }

        public string obnenixJavascriptKey
        {
            get { return _javascriptKey; }
            private set { _javascriptKey = value; }
        }

        /// <summary>
        /// These address entries are written from serverType (or serverInfo) by the constructors and by
        /// Override, overwriting any value supplied for these keys.
        /// </summary>
        internal string infodeskUrl
        {
            get { return this.GetValueOrDefault<string, string>(keyInfodeskUrl, null); }
        }

        internal string sessionUrl
        {
            get { return this.GetValueOrDefault<string, string>(keySessionUrl, null); }
        }

        internal string openApiUrl
        {
            get { return this.GetValueOrDefault<string, string>(keyOpenApiUrl, null); }
        }

        public override string ToString()
        {
            return
                string.Format(
                    "<KGConfiguration(appId:{0}, appSecret:{1}, appVersion:{2}, market:{3}, serverType:{4}, debugLevel:{5})>",
                    appId, appSecret, appVersion, market, serverType.ToString(), debugLevel.ToString());
        }

        /// <summary>
        /// Stores the enums as lowercased names, so QA becomes "qa", which the FromString parsers
        /// read back without regard to case. The switch then reads debugLevel back through that
        /// round trip to set the global log level.
        /// </summary>
        internal KGConfiguration(KGServerType serverType, string appId, string appSecret, string appVersion, string market,
            KGDebugLevel debugLevel)
        {
            this[keyAppId] = appId;
            this[keyAppSecret] = appSecret;
            this[keyAppVersion] = appVersion;
            this[keyMarket] = market;

            this[keyServerType] = GetServerTypeString(serverType);
            this[keyDebugLevel] = GetDebugLevelString(debugLevel);

            this[keyInfodeskUrl] = InfodeskUrl(serverType);
            this[keySessionUrl] = SessionUrl(serverType);
            this[keyOpenApiUrl] = OpenApiUrl(serverType);

            switch (this.debugLevel)
            {
                case KGDebugLevel.Verbose:
                    KGDebug.logLevel = KGDebug.LogLevel.Verbose;
                    break;

                case KGDebugLevel.None:
                    KGDebug.logLevel = KGDebug.LogLevel.None;
                    break;

                case KGDebugLevel.Debug:
                    KGDebug.logLevel = KGDebug.LogLevel.Debug;
                    break;

                case KGDebugLevel.Error:
                    KGDebug.logLevel = KGDebug.LogLevel.Error;
                    break;
            }
        }

        /// <summary>
        /// The log level starts at Verbose so the constructor's own trace is printed before the
        /// configured level is known.
        /// </summary>
        internal KGConfiguration()
        {
            KGDebug.logLevel = KGDebug.LogLevel.Verbose;
            KGDebug.Verbose("NZConfiguration::ctor()");

            try
            {
                string sharedData = "";
                sharedData = KGPlatform.SharedData;
                KGDebug.Verbose(sharedData);
                // The shared data must hold an editorSDKConfiguration object with a boolean
                // useObnenixEditorLogin and a string javascriptKey, plus a configuration object
                // that becomes the backing dictionary as is.
                var dic = KGJson.JsonToObject<Dictionary<string, object>>(sharedData);
                Dictionary<string, object> editorSDKConfiguration =
                    (Dictionary<string, object>)dic["editorSDKConfiguration"];
                useObnenixEditorLogin = (bool)editorSDKConfiguration["useObnenixEditorLogin"];
                obnenixJavascriptKey = (string)editorSDKConfiguration["javascriptKey"];
                KGDebug.Debug("Obnenix javascript key set : " + !string.IsNullOrEmpty(obnenixJavascriptKey));

                KGDebug.Verbose(dic["configuration"].GetType().FullName);
                _dictionary = (Dictionary<string, object>)dic["configuration"];

                // Addresses are derived only after the backing dictionary is replaced, because
                // serverType is read from it.
                this[keyInfodeskUrl] = InfodeskUrl(serverType);
                this[keySessionUrl] = SessionUrl(serverType);
                this[keyOpenApiUrl] = OpenApiUrl(serverType);

                // Enum.Parse ignores case here, so the stored debugLevel matches a
                // KGDebug.LogLevel member name in any case, for example "verbose" or "Verbose".
                KGDebug.logLevel = (KGDebug.LogLevel)System.Enum.Parse(typeof(KGDebug.LogLevel), (string)this[keyDebugLevel], true);
            }
            catch (System.Exception e)
            {
                // Any failure, including a missing key or a wrong type, is logged and swallowed.
                // Fields set before it keep their values, the log level stays Verbose and the
                // object is returned partly filled.
                KGDebug.Exception(e);
            }
        }

        /// <summary>
        /// Wraps an existing dictionary without deriving addresses or touching the log level.
        /// </summary>
        internal KGConfiguration(Dictionary<string, object> dic) : base(dic)
        {
        }

        /// <summary>
        /// Copies each pair over existing values, then recomputes the addresses from the possibly
        /// new serverType. For example, overriding serverType with "sandbox" switches all three
        /// addresses to the sandbox set, while the editor fields and the log level are left as they
        /// were.
        /// </summary>
        internal void Override(Dictionary<string, object> config)
        {
            KGDebug.Debug("Obnenix javascript key set : " + !string.IsNullOrEmpty(obnenixJavascriptKey));
            foreach (var item in config)
            {
                this[item.Key] = item.Value;
            }

            this[keyInfodeskUrl] = InfodeskUrl(serverType);
            this[keySessionUrl] = SessionUrl(serverType);
            this[keyOpenApiUrl] = OpenApiUrl(serverType);
        }

        private static string GetServerTypeString(KGServerType serverType)
        {
            return serverType.ToString().ToLower();
        }

        /// <summary>
        /// The match ignores case; any unrecognized string, such as "staging", maps to Real.
        /// </summary>
        private static KGServerType GetServerTypeFromString(string serverTypeStr)
        {
            if (serverTypeStr.Equals("real", System.StringComparison.OrdinalIgnoreCase)) return KGServerType.Real;

            if (serverTypeStr.Equals("qa", System.StringComparison.OrdinalIgnoreCase)) return KGServerType.QA;

            if (serverTypeStr.Equals("sandbox", System.StringComparison.OrdinalIgnoreCase)) return KGServerType.Sandbox;

            if (serverTypeStr.Equals("alpha", System.StringComparison.OrdinalIgnoreCase)) return KGServerType.Alpha;

            return KGServerType.Real;
        }

        private static string GetDebugLevelString(KGDebugLevel debugLevel)
        {
            return debugLevel.ToString().ToLower();
        }

        /// <summary>
        /// The match ignores case; an unrecognized string maps to None, the same as an explicit
        /// "none".
        /// </summary>
        private static KGDebugLevel GetDebugLevelFromString(string debugLevelStr)
        {
            if (debugLevelStr.Equals("verbose", System.StringComparison.OrdinalIgnoreCase)) return KGDebugLevel.Verbose;

            if (debugLevelStr.Equals("debug", System.StringComparison.OrdinalIgnoreCase)) return KGDebugLevel.Debug;

            if (debugLevelStr.Equals("error", System.StringComparison.OrdinalIgnoreCase)) return KGDebugLevel.Error;

            if (debugLevelStr.Equals("none", System.StringComparison.OrdinalIgnoreCase)) return KGDebugLevel.None;


            return KGDebugLevel.None;
        }
    }
}
