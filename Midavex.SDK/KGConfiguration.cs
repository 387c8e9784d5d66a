using System.Collections.Generic;
using Midavex.Base;

namespace Midavex.SDK
{
    /**
     * MidaVex.SDK.KGConfiguration
     * MidaVex.SDK initialize configuration
     */
    [System.Serializable]
    public sealed class KGConfiguration : KGObject<string, object>
    {
        /**
         * Server type
         * MidaVex.SDK provides each server environment for live,qa and alpha build. You can set server type as you wish.
         */
        public enum KGServerType
        {
            Alpha = 0,
            Sandbox = 1,
            QA,
            Real,
        }
        
        /**
         * Debug level
         * MidaVex.SDK provides debug level to show information log.
         */
        public enum KGDebugLevel
        {
            None = 0,
            Verbose = 1,
            Debug,
            Error,
        }

        /**
         * Application ID
         */
        static readonly string keyAppId = "appId";
        public   string appId => this.GetValueOrDefault(keyAppId, (string)null);
        
        /**
         * Application Secret
         */
        static readonly string keyAppSecret = "appSecret";
        public   string        appSecret => this.GetValueOrDefault(keyAppSecret, (string)null);
        
        /**
         * Application version
         */
        static readonly string keyAppVersion = "appVersion";
        public   string        appVersion => this.GetValueOrDefault(keyAppVersion, (string)null);
        
        /**
         * Game market
         * (like Google play, One Store, APP Store, etc.)
         */
        static readonly string keyMarket = "market";
        public   string        market => this.GetValueOrDefault(keyMarket, (string)null);
        
        /**
         * MidaVex server type
         */
        static readonly string keyServerType = "serverType";
        public   KGServerType  serverType => this.GetValueOrDefault(keyServerType, KGServerType.Real);
        
        /**
         * MidaVex sdk debuging level
         */
        static readonly string keyDebugLevel = "debugLevel";
        public   KGDebugLevel  debugLevel => this.GetValueOrDefault(keyDebugLevel, KGDebugLevel.Verbose);

        /// <summary>
        /// Use MidaVex's Launcher or Zinny Hub (like Zinny Game Care, Zinny Cafe, etc.)
        /// </summary>
        static readonly string keyUseGameFramework = "useGameFramework";
        public   bool          useGameFramework => this.GetValueOrDefault(keyUseGameFramework, false);

        internal KGConfiguration()
        {
        }

        internal KGConfiguration(Dictionary<string, object> dic) : base(dic)
        {
        }
        
        /**
         * Open API url
         * If server type is not supported, it returns live open api
         */
        internal string openAPIUrl
        {
            get
            {
                if (this.serverType == KGServerType.Alpha)
                    return "https://alpha-openapi.gameservice.example/service";
                else if (this.serverType == KGServerType.Sandbox)
                    return "https://sb-openapi.gameservice.example/service";
                else if (this.serverType == KGServerType.QA)
                    return "https://qa-openapi.gameservice.example/service";
                else if (this.serverType == KGServerType.Real)
                    return "https://openapi.gameservice.example/service";
                return "https://openapi.gameservice.example/service";
            }
        }
    }
}
