/*
 * Holds SDK initialization settings as key-value entries in the MILATRAObject base dictionary,
 * which InitSDK sends to the broker as InternalDictionary. The public properties read entries back
 * with fallback defaults, and their private setters are reached only through SetAppInfo,
 * SetAppGroupInfos and SetIdpSettings. Enum values and IdP codes are stored as strings via
 * StringUtil.ToLowerString.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MidaVex.Core;

namespace MidaVex.API
{
    public sealed class MILATRAConfig : MILATRAObject
    {
        /// <summary>
        /// These strings are the wire keys of the config dictionary; renaming one changes what the
        /// receiver sees.
        /// </summary>
        private static readonly string keyAppId = "appId";
        private static readonly string keyAppSecret = "appSecret";
        private static readonly string keyAppVersion = "appVersion";
        private static readonly string keyMarket = "market";
        private static readonly string keyServerType = "serverType";
        private static readonly string keyLogLevel = "logLevel";
        private static readonly string keyTheme = "theme";
        private static readonly string keyIdpSettings = "idpSettings";
        private static readonly string keyAppGroupId = "appGroupId";
        private static readonly string keyApps = "apps";
        /**
         * 게임의 app 을 특정하는 id 입니다.
         */
        public string AppId
        {
            get { return GetValueOrDefault(keyAppId, string.Empty); }
            private set { this[keyAppId] = value; }
        }
        /**
         * 게임의 app 을 특정하는 secret 입니다.
         */
        public string AppSecret
        {
            get { return GetValueOrDefault(keyAppSecret, string.Empty); }
            private set { this[keyAppSecret] = value; }
        }
        /**
         * 게임의 app 에 대한 version 입니다.
         * 게임의 app 에 대한 version 은 응용프로그램의 아이디 i.e. application identifier 로서
         * 예를 들면 "3.0.1" 과 같은 값을 의미합니다.
         */
        public string AppVersion
        {
            get { return GetValueOrDefault(keyAppVersion, string.Empty); }
            private set { this[keyAppVersion] = value; }
        }
        /**
         * 게임이 배포된 마켓을 구분하기 위한 문자열입니다. 마켓이 다른 경우에 국가별, 이벤트별 상품정보 테이블 등이 달라야만 하는 경우에 사용하게 됩니다.
         * 예를 들면 마켓을 'android' 와 'ios' 로 처리하여 마켓별로 결제할 수 있는 상품정보를 별도로 구성할 수 있습니다.
         */
        public string Market
        {
            get { return GetValueOrDefault(keyMarket, string.Empty); }
            private set { this[keyMarket] = value; }
        }
        /**
         * 게임의 통신 서버에 대한 type 입니다.
         */
        public MILATRAServerType ServerType
        {
            get { return GetValueOrDefault(keyServerType, MILATRAServerType.Live); }
            // The enum is stored as a string, while the getter asks GetValueOrDefault for the enum
            // with Live as the fallback.
            private set { this[keyServerType] = StringUtil.ToLowerString(value); }
        }
        /**
         * 게임의 로그 출력에 대한 단계입니다.
         */
        public MILATRALogLevel LogLevel
        {
            get { return GetValueOrDefault(keyLogLevel, MILATRALogLevel.None); }
            private set { this[keyLogLevel] = StringUtil.ToLowerString(value); }
        }
        /**
         * 접근 권한 인젝션(ex. 카카오톡) 화면의 테마 구분 값입니다.
         */
        public MILATRATheme Theme
        {
            get { return GetValueOrDefault(keyTheme, MILATRATheme.Dark); }
            private set { this[keyTheme] = StringUtil.ToLowerString(value); }
        }
        /**
         *  idp 별 설정 정보입니다.
         */
        public Dictionary<MILATRAIdpCode, Dictionary<string, string>> IdpSettings
        {
            // Rebuilds enum-keyed settings from the stored string keys. A missing entry yields an
            // empty dictionary, but any key that does not parse is logged and makes the getter
            // return null.
            get
            {
                try
                {
                    var innerDic = GetValueOrDefault(keyIdpSettings, new Dictionary<string, Dictionary<string, string>>());
                    // Enum.Parse ignores case here, so a stored key such as "facebook" maps back
                    // to MILATRAIdpCode.Facebook.
                    var outterDic = innerDic?.ToDictionary(
                        kvp => (MILATRAIdpCode)System.Enum.Parse(typeof(MILATRAIdpCode), kvp.Key, true),
                        kvp => kvp.Value);
                    return outterDic;
                }
                catch (Exception e)
                {
                    GameLog.Exception(e);
                    return null;
                }
            }
            private set
            {
                if (value == null)
                {
                    this[keyIdpSettings] = value;
                }
                else
                {
                    // Stores a new string-keyed copy, while each inner dictionary is kept by
                    // reference, not copied.
                    var innerDic = new Dictionary<string, Dictionary<string, string>>();
                    foreach (var kvp in value)
                    {
                        innerDic.Add(StringUtil.ToLowerString(kvp.Key), kvp.Value);
                    }
                    this[keyIdpSettings] = innerDic;
                }
            }
        }
        /**
         * 게임의 앱 그룹 아이디 입니다.
         */
        public string AppGroupId
        {
            get { return GetValueOrDefault(keyAppGroupId, string.Empty); }
            private set { this[keyAppGroupId] = value; }
        }
        /**
         * 게임의 앱 목록 입니다.
         */
        public Dictionary<string, string> Apps
        {
            // Unlike the string properties, Apps falls back to null rather than an empty value
            // when the entry is absent.
            get { return GetValueOrDefault(keyApps, default(Dictionary<string, string>)); }
            private set { this[keyApps] = value; }
        }

        /**
         * 인스펙터에 설정된 앱그룹 정보를 가져옵니다.
         */
        public static void TryAppGroupInfosFromInspector(out string appGroupId, out Dictionary<string, string> apps)
        {
            // Outputs an empty id and an empty map when the Inspector lists no group entries, so
            // callers can test apps.Count. As in InitSDK, a repeated appId makes ToDictionary
            // throw.
            Core.SdkGameObject.Initialize();
            appGroupId = string.Empty;
            apps = new Dictionary<string, string>();
            if (Core.SdkGameObject.Config.appGroup.appGroupInfos.Count > 0)
            {
                appGroupId = Core.SdkGameObject.Config.appGroup.appGroupId;
                apps = Core.SdkGameObject.Config.appGroup.appGroupInfos.ToDictionary(
                    m => m.appId,
                    m => m.appSecret);
            }
        }
        /**
         * 게임 구성에 필요한 정보를 설정합니다.
         */
        public void SetAppInfo(string appId, string appSecret, string appVersion, string market, MILATRAServerType serverType, MILATRALogLevel logLevel, MILATRATheme theme, Dictionary<MILATRAIdpCode, Dictionary<string, string>> idpSettings = null)
        {
            // Overwrites every basic field; a null idpSettings leaves any earlier IdP entry in
            // place. AppGroupId and Apps are not cleared, so calling both setup methods on one
            // instance keeps the keys from both.
            AppId = appId;
            AppSecret = appSecret;
            AppVersion = appVersion;
            Market = market;
            ServerType = serverType;
            LogLevel = logLevel;
            Theme = theme;
            if (idpSettings != null) IdpSettings = idpSettings;
        }

        /**
         * 게임 구성에 필요한 정보를 앱그룹으로 설정합니다.
         */
        public void SetAppGroupInfos(string appGroupId, Dictionary<string, string> apps, string appVersion, string market, MILATRAServerType serverType, MILATRALogLevel logLevel, MILATRATheme theme, Dictionary<MILATRAIdpCode, Dictionary<string, string>> idpSettings = null)
        {
            // AppId and AppSecret are not written here, so a group config built on a fresh
            // instance has no single-app credentials.
            AppGroupId = appGroupId;
            Apps = apps;
            AppVersion = appVersion;
            Market = market;
            ServerType = serverType;
            LogLevel = logLevel;
            Theme = theme;
            if (idpSettings != null) IdpSettings = idpSettings;
        }

        /**
         * IdpSettings 값을 변경합니다.
         */
        public void SetIdpSettings(Dictionary<MILATRAIdpCode, Dictionary<string, string>> idpSettings)
        {
            // A null argument is ignored, so this method cannot remove settings that were already
            // stored.
            if (idpSettings != null) IdpSettings = idpSettings;
        }
    }
}
