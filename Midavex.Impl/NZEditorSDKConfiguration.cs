/*
 * Keeps a lazily created singleton with the editor-only SDK settings, read from the
 * editorSDKConfiguration object of the platform's shared JSON data. It offers typed reads for
 * whether a custom device key is used and what that key is. If the data cannot be read, it falls
 * back to settings in which no custom key is used.
 */
using System.Collections.Generic;
using Midavex.Base;
using Midavex.Impl.Common;
using Midavex.Impl.Internal;

namespace Midavex.Impl
{
    [System.Serializable]
    internal class NZEditorSDKConfiguration : NZObject<string, object>
    {
        private static readonly string keyDeviceKey = "deviceKey";
        private static readonly string keyUseCustomDeviceKey = "useCustomDeviceKey";

        private static NZEditorSDKConfiguration _instance;

        internal static NZEditorSDKConfiguration instance
        {
            get
            {
                if (_instance == null) _instance = new NZEditorSDKConfiguration();
                return _instance;
            }
            // The setter lets another instance, such as one built from a dictionary, replace the
            // lazily created one.
            set { _instance = value; }
        }

        internal bool useCustomDeviceKey
        {
            // Type arguments are inferred from the defaults, so a non-bool stored value falls back
            // to false and a missing deviceKey reads as an empty string.
            get { return this.GetValueOrDefault(keyUseCustomDeviceKey, false); }
        }

        internal string deviceKey
        {
            get { return this.GetValueOrDefault(keyDeviceKey, ""); }
        }

        internal NZEditorSDKConfiguration()
        {
            try
            {
                string sharedData = "";
                sharedData = KGPlatform.SharedData;
                KGDebug.Verbose(sharedData);
                var dic = KGJson.JsonToObject<Dictionary<string, object>>(sharedData);
                this._dictionary = (Dictionary<string, object>)dic["editorSDKConfiguration"];
            }
            catch (System.Exception e)
            {
                KGDebug.Exception(e);
                this._dictionary = new Dictionary<string, object> { { keyUseCustomDeviceKey, false } };
            }
        }

        internal NZEditorSDKConfiguration(Dictionary<string, object> dic) : base(dic)
        {
            KGConfiguration.KGServerType serverType = KGSession.configuration.serverType;
        }
    }
}
