/*
 * Serializes and deserializes JSON with Json.NET, using shared settings that write enums as names
 * and turn untyped JSON into plain collections. Both entry points log exceptions through GameLog
 * and return default or null instead of throwing, so callers must check for that.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Collections.Generic;

namespace MidaVex.Core
{
    internal static class JsonUtil
    {
        static JsonSerializerSettings settings;

        static JsonUtil()
        {
            settings = new JsonSerializerSettings();
            settings.Converters.Add(new StringEnumConverter());
            settings.Converters.Add(new DictionaryConverter());
        }

        /// <summary>
        /// CanConvert also accepts object, so every untyped value goes through ReadJson. JSON
        /// objects become Dictionary&lt;string, object&gt;, arrays become List&lt;object&gt;, and
        /// scalars fall to the serializer's default reading, where Json.NET reads integers as long.
        /// TubeResult depends on exactly these types when it casts the parsed parts.
        /// </summary>
        private class DictionaryConverter : CustomCreationConverter<IDictionary<string, object>>
        {
            public override IDictionary<string, object> Create(Type objectType)
            {
                return new Dictionary<string, object>();
            }

            public override bool CanConvert(Type objectType)
            {
                return objectType == typeof(object) || base.CanConvert(objectType);
            }

            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                if (reader.TokenType == JsonToken.StartObject || reader.TokenType == JsonToken.Null)
                    return base.ReadJson(reader, objectType, existingValue, serializer);
                else if (reader.TokenType == JsonToken.StartArray)
                {
                    // Deserializing into List<object> sends each element back through this
                    // converter, so objects inside arrays also become dictionaries.
                    return serializer.Deserialize(reader, typeof(List<object>));
                }
                return serializer.Deserialize(reader);
            }
        }

        public static Type JsonToObject<Type>(string json)
        {
            try
            {
                return JsonConvert.DeserializeObject<Type>(json, settings);
            }
            catch (Exception e)
            {
                GameLog.Exception(e);
                return default(Type);
            }
        }

        public static string ObjectToJson(object obj)
        {
            return ObjectToJson(obj, false);
        }

        public static string ObjectToJson(object obj, bool pp)
        {
            try
            {
                // Only the indented path passes settings; the compact path uses Json.NET defaults.
                // As a result, an enum is written as its name when indented and as its number when
                // compact.
                if (pp)
                {
                    var formatting = Formatting.Indented;
                    // pretty printing.
                    return JsonConvert.SerializeObject(obj, formatting, settings);
                }
                else
                {
                    // 밖에서 들여쓰기 체크하는 경우가 있기떄문에 밑에 코드 실행.
                    var formatting = Formatting.None;
                    return JsonConvert.SerializeObject(obj, formatting);
                }
            }
            catch (Exception e)
            {
                GameLog.Exception(e);
                return null;
            }
        }
    }

}
