/*
 * Wraps a dictionary so values can be read by key with a typed fallback. KGObject holds the
 * dictionary and forwards lookups. The KGObjectExt extensions convert a stored object to the
 * requested type, returning the supplied default and writing a Debug log when the key is missing
 * or the conversion fails. Enum types are matched by name without regard to case.
 */
using System;
using System.Collections.Generic;

namespace Midavex.Base
{
	public class KGObject<TKey, TValue>
	{
		IDictionary<TKey, TValue> _dictionary;
		public KGObject(){
			_dictionary = new Dictionary<TKey, TValue>();
		}
		public KGObject(IDictionary<TKey, TValue> dictionary){
			if(dictionary == null) KGDebug.Warning("KGObject::ctor - dictionary -> null");
			_dictionary = dictionary;
		}
		internal void Update(Dictionary<TKey, TValue> dictionary){
			if(dictionary == null) KGDebug.Warning("KGObject::Update - dictionary -> null");
			_dictionary = dictionary;
		}
		/// <summary>
		/// The indexer casts both key and value, so a key or value of the wrong type throws
		/// InvalidCastException.
		/// </summary>
		public object this[object key] {
			get{
				return _dictionary[(TKey)key];
			}
			set{
				_dictionary[(TKey)key] = (TValue)value;
			}
		}
		public bool TryGetValue(TKey key, out TValue value) {
			return _dictionary.TryGetValue(key, out value);
		}
		public bool ContainsKey(TKey key) {
			return _dictionary.ContainsKey(key);
		}
		public Dictionary<TKey, TValue> AsDictionary(){
			return (Dictionary<TKey, TValue>)_dictionary;
		}
		public virtual string AsJson(bool detailed = true){
			return KGJson.ObjectToJson(AsDictionary());
		}
	}

	public static class KGObjectExt
	{
		public static TReturn GetValueOrDefault<TKey, TReturn>(this KGObject<TKey, object> dictionary, TKey key, TReturn defaultValue)
		{
			if(typeof(TReturn).IsEnum) return GetEnumValueOrDefault<TKey,TReturn>(dictionary, key, defaultValue);

	        object result;
	        if (dictionary.TryGetValue(key, out result)) {
	        	try {
					// Int64 goes through Convert.ToInt64, so a boxed int 5 becomes 5L. Every other
					// type is cast directly, so a boxed int read as double throws and the default
					// is returned.
					return typeof(TReturn) == typeof(Int64) ? (TReturn)(object)Convert.ToInt64(result) : (TReturn)result;
				} catch (Exception) {
					KGDebug.Debug("InvalidCasting : " + key.ToString() + " / " + result + " / " + (result == null ? "null" : result.GetType().Name) +" -> "+typeof(TReturn).Name);
					return defaultValue;
				}
	        }
	        KGDebug.Debug("KeyNotFound : " + key.ToString());
	        return defaultValue;
	    }

		public static TReturn GetEnumValueOrDefault<TKey, TReturn>(this KGObject<TKey, object> dictionary, TKey key, TReturn defaultValue)
	    {
	    	// Reads the raw value as a string (empty when missing) and compares it
	    	// case-insensitively with each enum name, so "error" matches a member named Error.
	    	string value = GetValueOrDefault(dictionary, key, string.Empty) ?? string.Empty;
	        foreach(TReturn reVal in Enum.GetValues(typeof(TReturn))){
	        	if(reVal.ToString().ToLower() == value.ToLower()) return reVal;
	        }
	        return defaultValue;
	    }
	}
}
