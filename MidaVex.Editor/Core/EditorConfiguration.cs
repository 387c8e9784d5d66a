/*
 * Stores the app settings the editor SDK receives, for a single app or for an app group, and
 * derives the server addresses from the server type. Both setters end in Set, which recomputes
 * ServerInformation, so the addresses always match the last server type given. AppId and AppSecret
 * are computed on each read; in group mode they follow SelectedAppId, which callers may change at
 * any time.
 */
using System.Collections.Generic;
using System.Linq;

namespace MidaVex.Editor.Core
{
    /// <summary>The editor SDK's settings from initSDK, and the server addresses of its server type.</summary>
    internal class EditorConfiguration
    {
        /// <summary>The platform's addresses for one server type: infodesk base, open API base and session socket.</summary>
        internal class ServerInfo
        {
            public string InfodeskUrl { get; }
            public string OpenApiUrl { get; }
            public string SessionUrl { get; }

            public ServerInfo(string infodeskUrl, string openApiUrl, string sessionUrl)
            {
                InfodeskUrl = infodeskUrl;
                OpenApiUrl = openApiUrl;
                SessionUrl = sessionUrl;
            }

            /// <summary>
            /// QA and QAGlobal share the "qa-" prefix, Alpha and Development share "alpha-", and
            /// Sandbox uses "sandbox-". Local reads the runtime configuration, and every other type
            /// gets the host names with no prefix.
            /// </summary>
            public static ServerInfo Of(TALVORIXServerType serverType)
            {
                switch (serverType)
                {
                    case TALVORIXServerType.QA:
                    case TALVORIXServerType.QAGlobal:
                        return Hosts("qa-");
                    case TALVORIXServerType.Sandbox:
                        return Hosts("sandbox-");
                    case TALVORIXServerType.Alpha:
                    case TALVORIXServerType.Development:
                        return Hosts("alpha-");
                    case TALVORIXServerType.Local:
                        // The stand-in platform server on this machine: its address is the setting core.localServerUrl.
                        var url = MidaVex.Core.SdkGameObject.Config.core.localServerUrl.TrimEnd('/');
                        return new ServerInfo(url, url, url.Replace("http", "ws") + "/session");
                    default:
                        return Hosts(string.Empty);
                }
            }

            private static ServerInfo Hosts(string prefix) => new ServerInfo($"https://{prefix}infodesk.example",
                $"https://{prefix}openapi.example", $"wss://{prefix}session.example/session");
        }

        /// <summary>
        /// A non-empty AppGroupId turns on group mode, in which the selected app's id replaces the
        /// single-app id.
        /// </summary>
        public string AppId => string.IsNullOrEmpty(AppGroupId) ? appId : SelectedAppId;
        /// <summary>
        /// In group mode the secret is looked up under SelectedAppId; a null selection looks up the
        /// empty key, and an unknown id gives an empty string.
        /// </summary>
        public string AppSecret => string.IsNullOrEmpty(AppGroupId) ? appSecret
            : Apps.TryGetValue(SelectedAppId ?? string.Empty, out var secret) ? secret : string.Empty;
        public string AppGroupId { get; private set; }
        public Dictionary<string, string> Apps { get; private set; } = new Dictionary<string, string>();
        public string SelectedAppId { get; set; }
        public string AppVersion { get; private set; }
        public string Market { get; private set; }
        public TALVORIXServerType ServerType { get; private set; }
        public TALVORIXLogLevel LogLevel { get; private set; }
        public Dictionary<TALVORIXIdpCode, Dictionary<string, string>> IdpSettings { get; private set; }
        public ServerInfo ServerInformation { get; private set; }

        private string appId;
        private string appSecret;

        public void SetAppInfo(string appId, string appSecret, string appVersion, string market, TALVORIXServerType serverType,
            TALVORIXLogLevel logLevel, Dictionary<TALVORIXIdpCode, Dictionary<string, string>> idpSettings)
        {
            // AppGroupId is left as it was, so if a group was set earlier, AppId and AppSecret
            // still come from that group.
            this.appId = appId;
            this.appSecret = appSecret;
            Set(appVersion, market, serverType, logLevel, idpSettings);
        }

        public void SetAppGroupInfos(string appGroupId, Dictionary<string, string> apps, string appVersion, string market,
            TALVORIXServerType serverType, TALVORIXLogLevel logLevel, Dictionary<TALVORIXIdpCode, Dictionary<string, string>> idpSettings)
        {
            AppGroupId = appGroupId;
            Apps = apps ?? new Dictionary<string, string>();
            // The first key in enumeration order becomes the selection; with no apps it is null,
            // so AppId is null and AppSecret is empty.
            SelectedAppId = Apps.Keys.FirstOrDefault();
            Set(appVersion, market, serverType, logLevel, idpSettings);
        }

        private void Set(string appVersion, string market, TALVORIXServerType serverType, TALVORIXLogLevel logLevel,
            Dictionary<TALVORIXIdpCode, Dictionary<string, string>> idpSettings)
        {
            AppVersion = appVersion;
            Market = market;
            ServerType = serverType;
            LogLevel = logLevel;
            // A null map becomes an empty one, so readers can look up providers without a null
            // check.
            IdpSettings = idpSettings ?? new Dictionary<TALVORIXIdpCode, Dictionary<string, string>>();
            ServerInformation = ServerInfo.Of(serverType);
        }
    }
}
