/*
 * Holds the game's SDK settings as one ScriptableObject asset, grouped into serializable sections:
 * the core app, app groups, each platform, the editor, each sign-in provider, optional features
 * and native SDK dependencies. SdkGameObject.Config loads the asset from Resources and falls back
 * to a fresh instance with these field defaults when it is missing. SdkGameObject reads
 * core.logLevel, SdkRuntimePlatform reads editor.useWindowsSdk and EditorConfiguration reads
 * core.localServerUrl.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace MidaVex.Core.Unity
{
    /// <summary>The game's SDK settings, kept in the asset Resources/Configuration.</summary>
    public class Configuration : ScriptableObject
    {
        /// <summary>
        /// Unity stores enum fields as their numbers, so inserting or reordering members changes
        /// what saved assets mean; new members belong at the end.
        /// </summary>
        public enum ServerType { Stage, Runtime, StageQA, RuntimeQA, Sandbox, Alpha, Local }
        /// <summary>
        /// SdkGameObject.Awake converts this to GameLog.LogLevel by name, so each member needs a
        /// GameLog level with the same name.
        /// </summary>
        public enum LogLevel { Verbose, Debug, Error, None }
        public enum Theme { Light, Dark }

        /// <summary>
        /// [Serializable] lets Unity save these nested sections inside the asset; without it their
        /// values are not stored.
        /// </summary>
        [Serializable]
        public class CoreSettings
        {
            /// <summary>
            /// Empty strings rather than null, so a fresh instance gives readers empty values.
            /// </summary>
            public string appId = "";
            public string appSecret = "";
            public string appVersion = "";
            public string market = "";
            public string androidMarket = "";
            public string iOSMarket = "";
            public string windowsMarket = "";
            public ServerType serverType = ServerType.Stage;
            public string localServerUrl = ""; // the platform server's address for ServerType.Local
            public LogLevel logLevel = LogLevel.Debug;
            public Theme theme = Theme.Light;
        }

        [Serializable]
        public class AppGroupInfo
        {
            public string appId = "";
            public string appSecret = "";
        }

        [Serializable]
        public class AppGroupSettings
        {
            public string appGroupId = "";
            /// <summary>
            /// Initialized so a new instance starts with an empty list rather than null.
            /// </summary>
            public List<AppGroupInfo> appGroupInfos = new List<AppGroupInfo>();
        }

        [Serializable]
        public class AndroidSettings
        {
            public bool usePush;
            public bool disableAutoGenerate;
        }

        [Serializable]
        public class IOSSettings
        {
            [Serializable]
            public class RuntimePermission
            {
                public string permissionString = "";
                public string description = "";
            }

            public bool useObnenixMultiAppLogin;
            public bool showAdidUsagePopup;
            public List<RuntimePermission> permissions = new List<RuntimePermission>();
        }

        [Serializable]
        public class WindowsSettings
        {
            public string installedVersion = "";
        }

        [Serializable]
        public class EditorSettings
        {
            /// <summary>
            /// When this is true in the Editor, SdkRuntimePlatform.UseWindowsSdk returns true and
            /// BrokerManager uses WindowsBroker instead of EditorBroker; a Windows player uses
            /// WindowsBroker whatever this flag says.
            /// </summary>
            public bool useWindowsSdk;
        }

        [Serializable]
        public class IDPObnenixSettings
        {
            public string jsKey = "";
            public string signInUrl = ""; // the Obnenix sign-in and API address in the Editor (empty: the service's own)
        }

        [Serializable]
        public class IDPGoogleSettings
        {
            public bool usePGS;
            public string urlScheme = "";
            public string clientId = "";
            public string webappClientId = "";
            public string webappClientSecret = "";
            public List<string> permissions = new List<string>();
        }

        [Serializable]
        public class IDPFacebookSettings
        {
            public string appId = "";
            public string appTitle = "";
            public string clientToken = "";
            public List<string> permissions = new List<string>();
            public string signInUrl = ""; // the Facebook sign-in and Graph API address in the Editor (empty: the service's own)
        }

        [Serializable]
        public class IDPSigninWithAppleSettings
        {
            public string clientId = "";
        }

        [Serializable]
        public class IDPTwitterSettings
        {
            public string consumerKey = "";
            public string consumerSecret = "";
            public string urlScheme = "";
        }

        [Serializable]
        public class AvailableOptions
        {
            public bool useAutoUpdate;
            public bool useObnenix;
            public bool useGoogle;
            public bool useFacebook;
            public bool useSigninWithApple;
            public bool useTwitter;
        }

        [Serializable]
        public class NativeSdkDependencies
        {
            /// <summary>
            /// Version strings and repository addresses for the native SDKs, empty by default.
            /// </summary>
            public string androidVersion = "";
            public string iOSVersion = "";
            public string windowsVersion = "";
            public string obnenixRepo = "";
            public string sdkRepo = "";
            public string firebaseRepo = "";
        }

        /// <summary>
        /// Every section is created up front, so code such as Config.core.logLevel works even on
        /// the fallback instance that has no asset behind it.
        /// </summary>
        public CoreSettings core = new CoreSettings();
        public AppGroupSettings appGroup = new AppGroupSettings();
        public AndroidSettings android = new AndroidSettings();
        public IOSSettings iOS = new IOSSettings();
        public WindowsSettings windows = new WindowsSettings();
        public EditorSettings editor = new EditorSettings();
        public IDPObnenixSettings obnenix = new IDPObnenixSettings();
        public IDPGoogleSettings google = new IDPGoogleSettings();
        public IDPFacebookSettings facebook = new IDPFacebookSettings();
        public IDPSigninWithAppleSettings signinWithApple = new IDPSigninWithAppleSettings();
        public IDPTwitterSettings twitter = new IDPTwitterSettings();
        public AvailableOptions options = new AvailableOptions();
        public NativeSdkDependencies nativeSdkDependencies = new NativeSdkDependencies();
    }
}
