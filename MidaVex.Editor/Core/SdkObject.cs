/*
 * Wraps a string-keyed dictionary that derived data classes read and write through an indexer, and
 * converts it to and from JSON through JsonUtil. ToObject parses JSON into a dictionary and hands
 * it to the derived type's one-dictionary constructor.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using MidaVex.Core;

namespace MidaVex.Editor.Core
{
    /// <summary>The parent of the editor SDK's data classes: a view on a dictionary it keeps by reference.</summary>
    internal abstract class SdkObject
    {
        public IDictionary<string, object> InternalDictionary { get; private set; }

        protected SdkObject()
        {
            InternalDictionary = new Dictionary<string, object>();
        }

        protected SdkObject(IDictionary<string, object> dictionary)
        {
            // A null argument becomes an empty dictionary, so the members below never see a null
            // InternalDictionary.
            InternalDictionary = dictionary ?? new Dictionary<string, object>();
        }

        public object this[string key]
        {
            get => InternalDictionary[key];
            set => InternalDictionary[key] = value;
        }

        public T GetValueOrDefault<T>(string key, T defaultValue = default)
        {
            return InternalDictionary.GetValueOrDefault(key, defaultValue);
        }

        public string ToJson(bool pretty = false)
        {
            return JsonUtil.ObjectToJson(InternalDictionary, pretty);
        }

        public static T ToObject<T>(string json) where T : SdkObject
        {
            var dictionary = JsonUtil.JsonToObject<Dictionary<string, object>>(json);
            // NonPublic is in the flags so that a protected constructor is found; T needs a
            // constructor taking one dictionary, or Activator throws.
            return (T)Activator.CreateInstance(typeof(T), BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic,
                null, new object[] { dictionary }, null);
        }

        public override string ToString() => $"<{GetType().Name}({ToJson()})>";
    }
}
