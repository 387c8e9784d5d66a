/*
 * Provides typed reads and merges over NZObject dictionaries whose values are untyped objects,
 * such as parsed JSON. Reads fall back to a caller-given default when the key is missing or the
 * value cannot be cast. Enum reads match the stored string against the enum's member names without
 * regard to case.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Midavex.Base;
using Midavex.Impl.Common;

namespace Midavex.Impl
{
    public static class SKObjectExt
    {
        public static TReturn GetValueOrDefault<TKey, TReturn>(this NZObject<TKey, object> dictionary, TKey key,
            TReturn defaultValue)
        {
            if (typeof(TReturn).IsEnum)
            {
                return dictionary.GetEnumValueOrDefault(key, defaultValue);
            }

            object value;

            if (dictionary.TryGetValue(key, out value))
            {
                try
                {
                    TReturn result;

                    // long, int and float go through Convert rather than an unboxing cast, so a boxed
                    // double 3.0 read as int gives 3, a JSON integer read as float keeps its value, and
                    // a stored null gives 0 rather than the default. An InvalidCastException, or a
                    // FormatException or OverflowException from Convert, falls back to the default.
                    if (typeof(TReturn) == typeof(long))
                        result = (TReturn) (object) Convert.ToInt64(value);
                    else if (typeof(TReturn) == typeof(int))
                        result = (TReturn) (object) Convert.ToInt32(value);
                    else if (typeof(TReturn) == typeof(float))
                        result = (TReturn) (object) Convert.ToSingle(value);
                    else if (value == null && default(TReturn) != null)
                        result = defaultValue;
                    else
                        result = (TReturn) value;

                    return result;
                }
                catch (Exception e) when (e is InvalidCastException || e is FormatException || e is OverflowException)
                {
                    KGDebug.Debug("InvalidCasting : " + key.ToString() + " / " + value.ToString() + " / "
                                  + value.GetType().Name + " -> " + typeof(TReturn).Name);
                    return defaultValue;
                }
            }
            else
            {
                KGDebug.Debug("KeyNotFound : " + key.ToString());
                return defaultValue;
            }
        }

        /// <summary>
        /// Copies every pair from collection, replacing the values of keys already present; a null
        /// collection leaves the dictionary unchanged.
        /// </summary>
        public static void AddRange<TKey>(this NZObject<TKey, object> dictionary, NZObject<TKey, object> collection)
        {
            if (collection == null)
            {
                return;
            }

            foreach (var item in collection)
            {
                if (!dictionary.ContainsKey(item.Key))
                {
                    dictionary.Add(item.Key, item.Value);
                }
                else
                {
                    dictionary[item.Key] = item.Value; // Override
                }
            }
        }

        public static TReturn GetEnumValueOrDefault<TKey, TReturn>(this NZObject<TKey, object> dictionary, TKey key,
            TReturn defaultValue)
        {
            // A missing key yields an empty string, which matches no member name, so defaultValue
            // is returned. For example, a stored "SANDBOX" matches a member named Sandbox.
            var valueStr = dictionary.GetValueOrDefault(key, string.Empty) ?? string.Empty;
            foreach (TReturn entry in Enum.GetValues(typeof(TReturn)))
            {
                if (entry.ToString().ToLower() == valueStr.ToLower()) return entry;
            }

            return defaultValue;
        }

    }
}
