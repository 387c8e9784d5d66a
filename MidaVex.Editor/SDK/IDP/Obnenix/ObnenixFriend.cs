/*
 * Holds one friend entry of the Obnenix provider, mapped to snake_case JSON names with Newtonsoft
 * attributes. Create and ToDictionary convert between this type and a plain dictionary by going
 * through a JSON string, so the JsonProperty names apply in both directions.
 */
using System.Collections.Generic;
using MidaVex.Core;
using Newtonsoft.Json;

namespace MidaVex.Editor.SDK.IDP.Obnenix
{
    internal class ObnenixFriend
    {
        [JsonProperty("id")]
        public long Id { get; set; }

        [JsonProperty("uuid")]
        public string Uuid { get; set; }

        [JsonProperty("favorite")]
        public bool Favorite { get; set; }

        [JsonProperty("profile_nickname")]
        public string Nickname { get; set; }

        [JsonProperty("profile_thumbnail_image")]
        public string Thumnail { get; set; }

        public static ObnenixFriend Create(Dictionary<string, object> dictioanry)
        {
            var jsonString = JsonUtil.ObjectToJson(dictioanry);
            return JsonUtil.JsonToObject<ObnenixFriend>(jsonString);
        }

        /// <summary>
        /// Keys in the result are the JSON names, such as profile_nickname, not the property names.
        /// </summary>
        public static Dictionary<string, object> ToDictionary(ObnenixFriend friend)
        {
            var jsonString = JsonUtil.ObjectToJson(friend);
            return JsonUtil.JsonToObject<Dictionary<string, object>>(jsonString);
        }
    }
}
