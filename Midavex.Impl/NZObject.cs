/*
 * A view over the caller's dictionary (never a copy): the older implementation's models keep their state in it under the
 * keys the server sends, and SKObjectExt reads typed values from it. Unlike Midavex.Base.KGObject it can be enumerated,
 * and subclasses may assign _dictionary themselves. The one-type-argument GetValueOrDefault reads from string keys.
 * JSON writes it as its dictionary (IJsonSerializable); AsDictionary gives a copy in which a nested model is its
 * dictionary, as the public SDK's models read them (a player's idpProfile).
 */
using System.Collections;
using System.Collections.Generic;
using Midavex.Base;
using Midavex.Base.Pathfinding.Serialization.JsonFx;

namespace Midavex.Impl
{
    public class NZObject<TKey, TValue> : IEnumerable<KeyValuePair<TKey, TValue>>, IJsonSerializable
    {
        protected Dictionary<TKey, TValue> _dictionary;

        public NZObject()
        {
            _dictionary = new Dictionary<TKey, TValue>();
        }

        public NZObject(Dictionary<TKey, TValue> dictionary)
        {
            if (dictionary == null) KGDebug.Warning("NZObject::ctor - dictionary -> null");
            _dictionary = dictionary;
        }

        /// <summary>Casts both key and value, so a key or value of the wrong type throws InvalidCastException.</summary>
        public object this[object key]
        {
            get { return _dictionary[(TKey)key]; }
            set { _dictionary[(TKey)key] = (TValue)value; }
        }

        public bool TryGetValue(TKey key, out TValue value)
        {
            return _dictionary.TryGetValue(key, out value);
        }

        public bool ContainsKey(TKey key)
        {
            return _dictionary.ContainsKey(key);
        }

        public void Add(TKey key, TValue value)
        {
            _dictionary.Add(key, value);
        }

        public Dictionary<TKey, TValue> GetDictionary()
        {
            return _dictionary;
        }

        public Dictionary<TKey, TValue> AsDictionary()
        {
            if (_dictionary == null) return null;
            var dictionary = new Dictionary<TKey, TValue>(_dictionary);
            foreach (var pair in _dictionary)
                if (pair.Value is NZObject<string, object> model) dictionary[pair.Key] = (TValue)(object)model.AsDictionary();
            return dictionary;
        }

        /// <summary>The dictionary as JSON (the public SDK parses it back into its own models).</summary>
        public virtual string AsJson(bool detailed = true)
        {
            return KGJson.ObjectToJson(_dictionary);
        }

        /// <summary>Written as its dictionary (a nested model, such as a player's idpProfile, is a JSON object).</summary>
        public void WriteJson(JsonWriter writer)
        {
            writer.Write(_dictionary);
        }

        public void ReadJson(JsonReader reader)
        {
            _dictionary = (Dictionary<TKey, TValue>)reader.Deserialize(typeof(Dictionary<TKey, TValue>));
        }

        public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator()
        {
            return _dictionary.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public static class NZObjectExt
    {
        public static TReturn GetValueOrDefault<TReturn>(this NZObject<string, object> dictionary, string key, TReturn defaultValue)
        {
            return SKObjectExt.GetValueOrDefault<string, TReturn>(dictionary, key, defaultValue);
        }
    }
}
