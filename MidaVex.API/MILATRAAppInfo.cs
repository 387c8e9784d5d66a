/*
 * Wraps app configuration held in a dictionary. Fixed keys give the app id, the display name and a
 * service flag, while OptionValue looks up free-form options inside a nested dataMap dictionary.
 */
using System.Collections.Generic;

namespace MidaVex.API
{
    public sealed class MILATRAAppInfo : MILATRAObject
    {
        private static readonly string keyAppId = "appId";
        private static readonly string keyDisplayName = "displayName";
        private static readonly string keyIsServiceAvailable = "isServiceAvailable";
        private static readonly string keyDataMap = "dataMap";

        internal MILATRAAppInfo(IDictionary<string, object> dictionary) : base(dictionary)
        {
        }

        public string AppId { get => GetValueOrDefault(keyAppId, string.Empty); }

        public string DisplayName { get => GetValueOrDefault(keyDisplayName, string.Empty); }

        public bool IsServiceAvailable { get => GetValueOrDefault(keyIsServiceAvailable, false); }


        // 옵션 정보 참조
        public string OptionValue(string key)
        {
            var dataMap = GetValueOrDefault<Dictionary<string, object>>(keyDataMap, null);
            // The result stays null when there is no dataMap or the key is absent, so a caller can
            // tell a missing option from an empty one.
            string value = null;
            if (dataMap != null)
            {
                if (dataMap.ContainsKey(key))
                {
                    // Any stored type is turned into text, so a stored 3 gives "3"; a stored null
                    // gives an empty string.
                    value = System.Convert.ToString(dataMap[key]);
                }
            }
            return value;
        }

        public override string ToString() => $"<MILATRAAppInfo(appId:{AppId}, displayName:{DisplayName}, isServiceAvailable:{IsServiceAvailable})>";
    }
}
