/*
 * Wraps the JsonFx reader, writer and type coercion. MapObject turns an already parsed dictionary
 * into a typed object, JsonToObject parses text, and ObjectToJson serializes. The parse and
 * serialize paths log any exception through KGDebug.Exception and return default or null instead
 * of throwing.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Midavex.Base.Pathfinding.Serialization.JsonFx;

namespace Midavex.Base
{
	public class KGJson
	{
		public static Type MapObject<Type>(Dictionary<string, object> data)
		{
			TypeCoercionUtility typeCorce = new TypeCoercionUtility();
			return (Type)typeCorce.CoerceType(typeof(Type), data);
		}

		public static Type JsonToObject<Type>(string json)
		{
			try
			{
				JsonReader reader = new JsonReader(json);
				// For List<object>, the text is read as an object[] and copied element by element
				// into a new list.
				if(typeof(Type) == typeof(List<object>))
				{
					object[] objectArry = JsonReader.Deserialize<object[]>(json);
					List<object> objectList = new List<object>();
					foreach(object obj in objectArry)
					{
						objectList.Add(obj);
					}
					return (Type)(object)objectList;
				}
				return JsonReader.Deserialize<Type>(json);
			}
			catch(Exception e)
			{
				KGDebug.Exception(e);
			}
			return default(Type);
		}

		public static string ObjectToJson(object obj)
		{
			return ObjectToJson(obj, false);
		}

		public static string ObjectToJson(object obj, bool pp)
		{
			try
			{
				var sb = new StringBuilder();
				var settings = new JsonWriterSettings();
				settings.PrettyPrint = pp;
				var writer = new JsonWriter(sb, settings);
				writer.Write(obj);
				var json = sb.ToString();
				return json;
			}
			catch(Exception e)
			{
				KGDebug.Exception(e);
			}
			return null;
		}
	}
}
