// Stand-in for JsonFx v1 (JsonFx.Json), which the older generation carries re-namespaced as
// Midavex.Base.Pathfinding.Serialization.JsonFx; only its interfaces are in Midavex.Base. Only the members the project calls:
// JsonReader (ctor, static Deserialize<T>), JsonWriter (ctor, Write), JsonWriterSettings.PrettyPrint and
// TypeCoercionUtility.CoerceType. Parsing and writing are handed to Newtonsoft.Json; the untyped results keep the types
// JsonFx gives and the code relies on: objects as Dictionary<string,object>, integers as Int32 (Int64 when large),
// other numbers as Double, arrays as typed arrays when every element shares a type (object[] otherwise).
// Compiled into the Midavex.Base assembly (see build/Midavex.Base).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using NJ = Newtonsoft.Json;

namespace Midavex.Base.Pathfinding.Serialization.JsonFx
{
	public class JsonReader
	{
		readonly string input;

		public JsonReader(string input)
		{
			this.input = input;
		}

		public object Deserialize(Type type)
		{
			return Deserialize(input, type);
		}

		public static T Deserialize<T>(string value)
		{
			return (T)Deserialize(value, typeof(T));
		}

		internal static object Deserialize(string value, Type type)
		{
			if (string.IsNullOrWhiteSpace(value)) return Default(type);
			using (var reader = new NJ.JsonTextReader(new System.IO.StringReader(value)) { DateParseHandling = NJ.DateParseHandling.None })
				return Convert(JToken.ReadFrom(reader), type);
		}

		internal static object Default(Type type)
		{
			return type.IsValueType ? Activator.CreateInstance(type) : null;
		}

		// The value as JsonFx reads it without a type hint.
		internal static object Untyped(JToken token)
		{
			switch (token.Type)
			{
				case JTokenType.Object:
					var dic = new Dictionary<string, object>();
					foreach (var p in (JObject)token) dic[p.Key] = Untyped(p.Value);
					return dic;
				case JTokenType.Array:
					var items = token.Select(Untyped).ToList();
					return TypedArray(items, CommonType(items));
				case JTokenType.Integer:
					var v = ((JValue)token).Value;
					if (v is System.Numerics.BigInteger) return (double)(System.Numerics.BigInteger)v;
					var l = System.Convert.ToInt64(v);
					return l >= int.MinValue && l <= int.MaxValue ? (object)(int)l : l;
				case JTokenType.Float: return System.Convert.ToDouble(((JValue)token).Value);
				case JTokenType.Null:
				case JTokenType.Undefined: return null;
				default: return ((JValue)token).Value;
			}
		}

		static Type CommonType(List<object> items)
		{
			Type common = null;
			foreach (var item in items)
			{
				var t = item == null ? typeof(object) : item.GetType();
				if (common == null) common = t;
				else if (common != t) return typeof(object);
			}
			return common ?? typeof(object);
		}

		static Array TypedArray(IList items, Type elementType)
		{
			var array = Array.CreateInstance(elementType, items.Count);
			for (int i = 0; i < items.Count; i++) array.SetValue(items[i], i);
			return array;
		}

		// The value read into the type the caller asked for.
		internal static object Convert(JToken token, Type type)
		{
			if (token.Type == JTokenType.Null || token.Type == JTokenType.Undefined) return Default(type);
			var untyped = Untyped(token);
			if (type.IsInstanceOfType(untyped)) return untyped;
			if (token is JObject obj && type.IsGenericType && typeof(IDictionary).IsAssignableFrom(type) && type.GetGenericArguments()[0] == typeof(string))
			{
				var dic = (IDictionary)Activator.CreateInstance(type);
				foreach (var p in obj) dic[p.Key] = Convert(p.Value, type.GetGenericArguments()[1]);
				return dic;
			}
			if (token is JArray array)
			{
				if (type.IsArray)
					return TypedArray(array.Select(t => Convert(t, type.GetElementType())).ToList(), type.GetElementType());
				if (type.IsGenericType && typeof(IList).IsAssignableFrom(type))
				{
					var list = (IList)Activator.CreateInstance(type);
					foreach (var t in array) list.Add(Convert(t, type.GetGenericArguments()[0]));
					return list;
				}
			}
			return token.ToObject(type, JsonWriter.Serializer(false));
		}
	}

	public class JsonWriterSettings
	{
		public bool PrettyPrint { get; set; }
	}

	public class JsonWriter
	{
		readonly StringBuilder output;
		readonly JsonWriterSettings settings;

		public JsonWriter(StringBuilder output, JsonWriterSettings settings)
		{
			this.output = output;
			this.settings = settings ?? new JsonWriterSettings();
		}

		// Enums are written by name, as JsonFx does.
		internal static NJ.JsonSerializer Serializer(bool prettyPrint)
		{
			var serializer = new NJ.JsonSerializer
			{
				Formatting = prettyPrint ? NJ.Formatting.Indented : NJ.Formatting.None,
				ReferenceLoopHandling = NJ.ReferenceLoopHandling.Ignore,
				DateParseHandling = NJ.DateParseHandling.None,
			};
			serializer.Converters.Add(new StringEnumConverter());
			serializer.Converters.Add(new SerializableConverter());
			return serializer;
		}

		// A type that writes its own JSON (IJsonSerializable) is written by its WriteJson, as JsonFx does.
		sealed class SerializableConverter : NJ.JsonConverter
		{
			public override bool CanRead => false;

			public override bool CanConvert(Type objectType) => typeof(IJsonSerializable).IsAssignableFrom(objectType);

			public override void WriteJson(NJ.JsonWriter writer, object value, NJ.JsonSerializer serializer)
			{
				var own = new StringBuilder();
				((IJsonSerializable)value).WriteJson(new JsonWriter(own, new JsonWriterSettings()));
				writer.WriteRawValue(own.ToString());
			}

			public override object ReadJson(NJ.JsonReader reader, Type objectType, object existingValue, NJ.JsonSerializer serializer) =>
				throw new NotSupportedException();
		}

		public void Write(object value)
		{
			using (var writer = new System.IO.StringWriter(output))
				Serializer(settings.PrettyPrint).Serialize(writer, value);
		}
	}

	public class TypeCoercionUtility
	{
		public object CoerceType(Type targetType, object value)
		{
			if (value == null) return JsonReader.Default(targetType);
			if (targetType.IsInstanceOfType(value)) return value;
			return JsonReader.Convert(JToken.FromObject(value, JsonWriter.Serializer(false)), targetType);
		}
	}
}
