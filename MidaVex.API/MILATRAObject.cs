/*
 * A base type that keeps every field of a derived result or profile object in one string-keyed
 * dictionary and gives internal, dictionary-style access to it. Derived types read typed values
 * through GetValueOrDefault with their own fallbacks. ToJson and ToObject move the whole
 * dictionary to and from JSON text.
 */
using MidaVex.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace MidaVex.API
{
	/// <summary>
	/// 카카오게임 Third Party 클래스들의 부모 클래스.
	/// </summary>
	public abstract class MILATRAObject
	{
		// Dictionary
		internal IDictionary<string, object> InternalDictionary { get; private set; }

		internal MILATRAObject()
		{
			InternalDictionary = new Dictionary<string, object>();
		}

		internal MILATRAObject(IDictionary<string, object> dictionary)
		{
			// A null argument becomes an empty dictionary, so later lookups never run on null. A
			// non-null dictionary is kept by reference, so the caller's later changes to it show
			// through this object.
			InternalDictionary = dictionary ?? new Dictionary<string, object>();
		}

		internal object this[string key]
		{
			// Unlike GetValueOrDefault, a missing key makes this getter throw
			// KeyNotFoundException.
			get => InternalDictionary[key];
			set => InternalDictionary[key] = value;
		}

		internal ICollection<string> Keys => InternalDictionary.Keys;

		internal ICollection<object> Values => InternalDictionary.Values;

		internal int Count => InternalDictionary.Count;

		internal bool IsReadOnly => InternalDictionary.IsReadOnly;

		internal void Add(string key, object value)
		{
			InternalDictionary.Add(key, value);
		}

		internal void Add(KeyValuePair<string, object> item)
		{
			InternalDictionary.Add(item);
		}

		internal void Clear()
		{
			InternalDictionary.Clear();
		}

		internal bool Contains(KeyValuePair<string, object> item)
		{
			return InternalDictionary.Contains(item);
		}

		internal bool ContainsKey(string key)
		{
			return InternalDictionary.ContainsKey(key);
		}

		internal void CopyTo(KeyValuePair<string, object>[] array, int arrayIndex)
		{
			InternalDictionary.CopyTo(array, arrayIndex);
		}

		internal IEnumerator<KeyValuePair<string, object>> GetEnumerator()
		{
			return InternalDictionary.GetEnumerator();
		}

		internal bool Remove(string key)
		{
			return InternalDictionary.Remove(key);
		}

		internal bool Remove(KeyValuePair<string, object> item)
		{
			return InternalDictionary.Remove(item);
		}

		internal bool TryGetValue(string key, out object value)
		{
			return InternalDictionary.TryGetValue(key, out value);
		}

		internal T GetValueOrDefault<T>(string key, T defaultValue)
		{
			return InternalDictionary.GetValueOrDefault<T>(key, defaultValue);
		}

		/// <summary>
		/// 객체의 처리 결과를 바탕으로 JSON 문자열로 전환합니다.
		/// </summary>
		/// <param name="pp">JSON 문자열 개행여부</param>
		/// <returns>
		/// 객체의 JSON 문자열
		/// </returns>
		internal string ToJson(bool pp = false)
		{
			// pp chooses indented output.
			return JsonUtil.ObjectToJson(InternalDictionary, pp);
		}

		/// <summary>
		/// 객체의 처리 결과를 바탕으로 JSON 문자열을 지정된 객체 타입으로 전환합니다.
		/// </summary>
		/// <param name="json">JSON 문자열</param>
		/// <returns>
		/// JSON 문자열의 KGObject.
		/// </returns>
		internal static T ToObject<T>(string json) where T : MILATRAObject
		{
			// The JSON text is read as a flat string-to-object map and handed whole to the new
			// instance.
			Dictionary<string, object> dictionary = JsonUtil.JsonToObject<Dictionary<string, object>>(json);

			// NonPublic is included because derived constructors are internal. The single
			// dictionary argument selects a constructor taking that map, and a type without one
			// throws MissingMethodException.
			T result = (T)Activator.CreateInstance(typeof(T), BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new object[] { dictionary }, null);

			return result;
		}
	}
}
