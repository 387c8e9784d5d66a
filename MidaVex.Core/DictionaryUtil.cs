/*
 * Reads typed values out of string-keyed object dictionaries and merges two such dictionaries.
 * GetValueOrDefault sends enum types to GetEnumValueOrDefault, which calls GetValueOrDefault again
 * with a string type to fetch the stored text and then matches it against the enum's names. Every
 * other type is converted or cast. A missing key or a failed conversion is logged through GameLog
 * and answered with the caller's default.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace MidaVex.Core
{
    internal static class DictionaryUtil
    {
        private static readonly string TAG = "DictionaryUtil";

        /**
         * 주어진 key 에 해당하는 값을 타입에 맞게 리턴함.
         * - AniDict은 object를 전달하며, int 값은 long으로 리턴되기 때문에 타입을 예상해서 변환해주어야 함.
         */
        public static T GetValueOrDefault<T>(this IDictionary<string, object> dict, string key, T defaultValue = default)
        {
            if (typeof(T).IsEnum)
            {
                return GetEnumValueOrDefault<T>(dict, key, defaultValue);
            }
            else
            {
                if (dict.TryGetValue(key, out var obj))
                {
                    try
                    {
                        T value;
                        // Numeric types go through Convert, so a boxed long such as 5L can be read
                        // as the int 5. A value that does not fit, such as 3000000000L read as
                        // int, raises OverflowException and falls to the default. Any other type
                        // must match the stored object's type exactly.
                        if (typeof(T) == typeof(long)) value = (T)(object)Convert.ToInt64(obj);
                        else if (typeof(T) == typeof(int)) value = (T)(object)Convert.ToInt32(obj);
                        else if (typeof(T) == typeof(float)) value = (T)(object)Convert.ToSingle(obj);
                        else if (typeof(T) == typeof(double)) value = (T)(object)Convert.ToDouble(obj);
                        else value = (T)obj;

                        return value;
                    }
                    catch (Exception e) when (e is InvalidCastException || e is FormatException || e is OverflowException)
                    {
                        GameLog.Warning(TAG, $"GetValueOrDefault - {typeof(T)}");
                        GameLog.Exception(e);
                        return defaultValue;
                    }
                }
                else
                {
                    GameLog.Warning(TAG, "GetValueOrDefault - KeyNotFound : " + key);
                    return defaultValue;
                }
            }
        }

        private static T GetEnumValueOrDefault<T>(this IDictionary<string, object> dict, string key, T defaultValue)
        {
            var enumString = dict.GetValueOrDefault(key, string.Empty);
            // Names are compared in lower case, so stored "warning" or "WARNING" both select a
            // member named Warning. Text that matches no name yields defaultValue.
            foreach (T value in Enum.GetValues(typeof(T)))
            {
                if (value.ToString().ToLower() == enumString.ToLower())
                    return value;
            }
            return defaultValue;
        }

        public static Dictionary<string, object> Merge(this IDictionary<string, object> dict1, IDictionary<string, object> dict2)
        {
            // Later pairs win: dict1 {a:1, b:2} merged with dict2 {b:3} gives {a:1, b:3}. Grouping
            // keeps dict1's pair before dict2's, and Last() takes dict2's value. Neither input is
            // changed.
            var mergedDictioanry = dict1.Concat(dict2)
                .GroupBy(pair => pair.Key)
                .ToDictionary(kvp => kvp.Key, kvp => kvp.Last().Value);
            return mergedDictioanry;
        }
    }
}
