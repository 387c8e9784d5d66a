/*
 * The game's SDK settings, shared by the SDK and its desktop implementation: the JSON text asset "KGSharedData" in a
 * Resources folder of the game, {"configuration": {appId, appSecret, appVersion, market, serverType, debugLevel, ...},
 * "editorSDKConfiguration": {useObnenixEditorLogin, javascriptKey, useCustomDeviceKey, deviceKey}}. Loading hands the
 * text to Midavex.Impl (KGPlatform.SharedData), whose configuration is built from it.
 */
using System.Collections.Generic;
using Midavex.Base;
using Midavex.Impl.Internal;
using UnityEngine;

namespace Midavex.SDK.Editor
{
    public sealed class KGSharedData
    {
        private static readonly string resourceName = "KGSharedData";

        public static KGSharedData instance { get; private set; }

        /// <summary>The "configuration" object of the settings.</summary>
        public KGConfiguration configuration { get; private set; }

        /// <summary>Loads the settings; when they are loaded already, only a reload reads them again.</summary>
        public static void LoadSharedData(bool reload)
        {
            if (instance != null && !reload) return;

            var asset = Resources.Load<TextAsset>(resourceName);
            if (asset == null)
            {
                KGDebug.Error("KGSharedData::LoadSharedData - no " + resourceName + " in Resources");
                return;
            }
            var data = KGJson.JsonToObject<Dictionary<string, object>>(asset.text);
            var configuration = data.ContainsKey("configuration") ? data["configuration"] as Dictionary<string, object> : null;
            KGPlatform.SharedData = asset.text;
            instance = new KGSharedData { configuration = new KGConfiguration(configuration ?? new Dictionary<string, object>()) };
        }
    }
}
